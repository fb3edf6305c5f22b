/*
 * Form field view that loads its compiled XAML layout, then binds it to a view model built from
 * the two element objects passed in.
 */
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.Controls.Cases;
using Xamarin.Forms.Xaml;

using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FieldType_Time : FieldTypeBase
	{
		
		public FieldType_Time (MobileFormElement element, FormElement formElement)
		{
			
			InitializeComponent ();
			// Both elements go straight to the view model; the view keeps no reference to them.
			BindingContext = new FieldType_TimeViewModel(element, formElement);
			
		}
	}
}
