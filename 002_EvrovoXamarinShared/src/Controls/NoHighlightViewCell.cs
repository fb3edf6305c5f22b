/*
 * Declares a ViewCell subclass that adds nothing to ViewCell's behaviour.
 */
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Controls
{
    public class NoHighlightViewCell : ViewCell
    {
        public NoHighlightViewCell()
        {
        }
    }
}
