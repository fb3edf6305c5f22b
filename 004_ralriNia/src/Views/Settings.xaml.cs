/*
 * Builds the settings page from its compiled XAML, hides the navigation bar and binds a fresh
 * SettingsViewModel as its data.
 */
using ralriNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralriNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        public Settings()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            BindingContext = new SettingsViewModel();
        }
    }
}
