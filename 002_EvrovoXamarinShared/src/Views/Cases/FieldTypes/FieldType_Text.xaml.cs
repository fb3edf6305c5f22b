/*
 * Builds a compiled XAML text field for a case form and binds it to a view model made from both
 * form elements.
 */
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.BehaviorsPack;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FieldType_Text : FieldTypeBase
	{
		public FieldType_Text(MobileFormElement element, FormElement formElement)
		{
			InitializeComponent();
			// Set after InitializeComponent, so the XAML bindings resolve against this view model.
			BindingContext = new FieldType_TextViewModel(element, formElement);
		}
	}
}
