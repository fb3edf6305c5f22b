using Evrovo.Xamarin.Shared.Common;
using Evrovo.Xamarin.Shared.Navigation;
using Evrovo.Xamarin.Shared.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cards
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardInfo : ContentPage, INavigationParameters
    {
    }
}
