/*
 * Builds a page with no navigation bar whose binding context is a PrivacyPolicyViewModel made from
 * the given translations, font size and offline-indicator flag.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evrovo.Xamarin.Shared.ViewModels;

namespace Evrovo.Xamarin.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicy : ContentPage
    {
        public PrivacyPolicy(PrivacyPolicyViewModel.IPrivacyPolicyTranslations translations, int fontSize, bool enableOfflineIndicator)
        {
            // Unit tests skip loading the XAML layout but still get the navigation setting and
            // binding context below.
            if (General.ExecutionContext != General.ExecutionContextType.UnitTest)
            {
                InitializeComponent();
            }

            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new PrivacyPolicyViewModel(translations, fontSize, enableOfflineIndicator);
        }
    }
}
