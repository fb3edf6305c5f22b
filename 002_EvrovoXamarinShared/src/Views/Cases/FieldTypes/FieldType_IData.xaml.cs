/*
 * Shows one case form field by binding its compiled XAML layout to a view model built from the two
 * element descriptions passed in.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.Controls.Cases;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldType_IData : FieldTypeBase
    {
        public FieldType_IData(MobileFormElement element, FormElement formElement)
        {
            InitializeComponent();
            // Set after InitializeComponent, so the controls built from XAML inherit this view
            // model.
            BindingContext = new FieldType_IDataViewModel(element, formElement);
            RequiredSnackBarOffset = 75;
        }
    }
}
