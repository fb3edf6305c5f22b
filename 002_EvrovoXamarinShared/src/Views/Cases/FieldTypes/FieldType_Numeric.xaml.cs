/*
 * Shows a numeric field on a case form by building the compiled XAML view and binding it to a view
 * model made from the two form element objects it receives.
 */
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;
using Evrovo.Xamarin.Shared.Views.Cases.FieldTypes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldType_Numeric : FieldTypeBase
    {
        public FieldType_Numeric(MobileFormElement element, FormElement formElement)
        {
            InitializeComponent();
            // The view model gets both elements unchanged, so the XAML bindings read their data
            // from it.
            BindingContext = new FieldType_NumericViewModel(element, formElement);
        }
    }
}
