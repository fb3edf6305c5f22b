/*
 * Shows a form element as a page, binds it to a FillOutFieldViewModel, passes it navigation
 * parameters and saves its inputs whenever the page leaves view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evrovo.Xamarin.Shared.Models.Cases;
using Evrovo.Xamarin.Shared.ViewModels.Cases;
using Evrovo.Xamarin.Shared.Helper;
using Evrovo.Xamarin.Shared.Navigation;

namespace Evrovo.Xamarin.Shared.Views.Cases
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FillOutField : ContentPage, FillOutFieldViewModel.IPartOfFilloutForm, INavigationParameters
	{
		public FillOutField()
		{
			InitializeComponent();

			// FormElement is created by InitializeComponent loading the XAML, so the binding must
			// come after that call.
			FormElement.SetBindingContext<FillOutFieldViewModel>(this);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// The save runs unconditionally on each disappearance.
			FormElement.SaveInputs();
		}

		public void Init(NavigationParameters parameters)
		{
			FormElement.SetFieldParameters(parameters.QuerySingle("parameters"));
		}
	}
}
