/*
 * Attachment form field view: it loads its compiled XAML, then binds it to a view model built from
 * the received element and its form element, and sets the snackbar offset for required-field
 * notices.
 */
using Evrovo.Xamarin.Shared.ViewModels;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FieldType_Attachment : FieldTypeBase
	{
		public FieldType_Attachment (Evrovo.Xamarin.Shared.DTO.Response.Cases.MobileFormElement element,
		                             Controls.Cases.FormElement formElement)
		{
			InitializeComponent ();
			// XAML children already exist here, so they inherit this context.
			BindingContext = new FieldType_AttachmentViewModel (element, formElement);
			RequiredSnackBarOffset = 75;
		}
	}
}
