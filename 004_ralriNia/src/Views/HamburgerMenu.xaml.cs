/*
 * Builds a Xamarin.Forms page from its compiled XAML layout and binds it to a new menu view model.
 */
using ralriNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralriNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HamburgerMenu : ContentPage
    {
        public HamburgerMenu()
        {
            InitializeComponent();

            // Each page instance gets its own view model, which the XAML bindings resolve against.
            BindingContext = new HamburgerMenuViewModel();
        }
    }
}
