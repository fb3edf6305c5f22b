/*
 * Builds a feedback page with no navigation bar, whose bindings read from a FeedbackViewModel made
 * from the given translations and offline-bar flag.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Evrovo.Xamarin.Shared;
using Evrovo.Xamarin.Shared.ViewModels;

namespace Evrovo.Xamarin.Shared.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Feedback : ContentPage
	{
        public Feedback(FeedbackViewModel.IFeedbackTranslations translations, 
		                bool showOfflineBar)
		{
			// Under unit tests the XAML layout is not loaded, yet the view model is still created.
			if (General.ExecutionContext != General.ExecutionContextType.UnitTest)
			{
				InitializeComponent();
			}

			// Hide the default navigationbar
			NavigationPage.SetHasNavigationBar (this, false);;

			BindingContext = new FeedbackViewModel (translations, showOfflineBar);
        }

	}

}
