/*
 * Hides the navigation bar, binds the page to a new view model, and clears any list selection as
 * soon as it is made.
 */
using System;
using ralriNia.ViewModels;
using ralriNia.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralriNia.Views
{


    public partial class MainPage : ContentPage
    {

        MainPageViewModel _viewModel;

        public MainPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        
            BindingContext = _viewModel = new MainPageViewModel();
            
        }
        void ItemSelected(object sender, EventArgs e)
        {
            var listView = (ListView)sender;
            // Clearing the selection removes the row highlight, so tapping the same row again
            // counts as a new selection.
            listView.SelectedItem = null;
          
        }
    }
}
