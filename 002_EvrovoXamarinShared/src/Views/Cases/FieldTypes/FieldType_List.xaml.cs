/*
 * Code-behind for a list field: it loads the compiled XAML, binds a view model built from both
 * form elements, and clears any row the list selects.
 */
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldType_List : FieldTypeBase
    {
        public FieldType_List(MobileFormElement element, FormElement formElement)
        {
            InitializeComponent();
            this.BindingContext = new FieldType_ListViewModel(element, formElement);
        }

        /// <summary>
        /// The sender must be a ListView or the cast throws; resetting SelectedItem to null leaves
        /// no row shown as selected.
        /// </summary>
        private void ItemSelected(object sender, System.EventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}
