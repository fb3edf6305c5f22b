/*
 * Backs a form field view whose view model, built from both form element descriptors and the XAML
 * Popup, serves as binding context for the view and its popup; list selections are cleared
 * immediately.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evrovo.Xamarin.Shared.Views.Cases;
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldType_HierarchicalList : FieldTypeBase
    {
        public FieldType_HierarchicalList (MobileFormElement element, FormElement formElement)
		{
			InitializeComponent ();

            // Popup is assigned by InitializeComponent, so this must follow it.
            BindingContext = new FieldType_HierarchicalListViewModel(element, formElement, Popup);
            Popup.BindingContext = BindingContext;
		}

        void ItemSelected(object sender, EventArgs e)
        {
            var view = (ListView)sender;
            // Clearing the selection lets the same row be tapped again.
            view.SelectedItem = null;
        }
    }
}
