/*
 * Displays an email form field by loading its XAML layout and binding it to a text-field view
 * model built from both constructor arguments.
 */
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldType_Email: FieldTypeBase
    {
        public FieldType_Email(MobileFormElement element, Evrovo.Xamarin.Shared.Controls.Cases.FormElement formElement)
        {
            InitializeComponent();
            // Set once the XAML controls exist, so their bindings resolve against this view model.
            BindingContext = new FieldType_TextViewModel(element, formElement);
        }
    }
}
