/*
 * A SearchBar subclass with CancelButtonDisabledColor as a plain CLR property, not a
 * BindableProperty, so bindings cannot target it.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Controls
{
    public class StyleableSearchBar : SearchBar
    {
        public Color CancelButtonDisabledColor { get; set; }

        public StyleableSearchBar()
        {

        }
    }
}
