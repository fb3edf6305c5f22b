/*
 * Creates a form field view whose XAML bindings resolve against a FieldType_DateViewModel built
 * from the given MobileFormElement and FormElement.
 */
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldType_Date
    {
        public FieldType_Date(MobileFormElement element, FormElement formElement)
        {
            InitializeComponent();
            // Set after InitializeComponent, so the view model reaches the XAML-created child
            // elements through inherited BindingContext.
            BindingContext = new FieldType_DateViewModel(element, formElement);
        }
    }
}
