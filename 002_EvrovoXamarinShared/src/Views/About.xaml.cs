/*
 * Builds the About page, hiding its navigation bar and binding it to a view model made from the
 * constructor's three arguments.
 */
using System;
using Evrovo.Xamarin.Shared.ViewModels;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Views
{
    public partial class About : ContentPage
    {
        public About(AboutViewModel.IAboutTranslations translations, bool showOfflineBar, Version appVersion)
        {            
            // Under unit tests the XAML is not loaded, so the page can be built without it.
            if(General.ExecutionContext != General.ExecutionContextType.UnitTest) InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            BindingContext = new AboutViewModel(translations, showOfflineBar, appVersion);
        }
    }
}
