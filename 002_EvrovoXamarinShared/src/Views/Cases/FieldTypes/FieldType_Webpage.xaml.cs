/*
 * Builds a case form's webpage field view, loading its compiled XAML and binding it to a text
 * field view model made from both form element objects.
 */
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldType_Webpage : FieldTypeBase
    {
        public FieldType_Webpage(MobileFormElement element, FormElement formElement)
        {
            InitializeComponent();
            // Reuses the text field view model rather than a webpage-specific one.
            BindingContext = new FieldType_TextViewModel(element, formElement);
        }
    }
}
