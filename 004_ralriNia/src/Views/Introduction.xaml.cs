/*
 * Shows a Xamarin.Forms page without a navigation bar whose view model is created only when
 * navigation parameters arrive: three boolean flags read from the parameter dictionary become the
 * constructor arguments of the binding context.
 */
using System.Collections.Generic;
using Evrovo.Xamarin.Shared.Navigation;
using ralriNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralriNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Introduction : ContentPage, INavigationParameters
    {
        public Introduction ()
        {
            InitializeComponent ();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        Dictionary<string, object> INavigationParameters.NavigationParameters
        {
            set
            {
                // All three keys must be present and hold boxed bools, or the indexer or cast
                // throws.
                var locationsEnabled = (bool)value["LocationsEnabled"];
                var locationPermissionGranted = (bool)value["LocationPermissionGranted"];
                var cameraPermissionGranted = (bool)value["CameraPermissionGranted"];

                // Until this setter runs, the page has no binding context.
                BindingContext = new IntroductionViewModel(locationsEnabled, locationPermissionGranted, cameraPermissionGranted);
            }
        }
    }
}
