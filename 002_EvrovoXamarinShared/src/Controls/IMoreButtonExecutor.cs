/*
 * Declares showing and hiding a popup view and reporting its width.
 */
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Controls
{
    public interface IMoreButtonExecutor
    {
        void HidePopup();
        void ShowPopup(View popup);
        int GetMorePopupWidth();
    }
}
