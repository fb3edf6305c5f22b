using Evrovo.Xamarin.Shared.Models.Cards;
using Evrovo.Xamarin.Shared.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cards
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardInfo : ContentPage, INavigationParameters
    {
    }
}
