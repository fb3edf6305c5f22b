// Stand-in for LabelHtml.Forms.Plugin.Abstractions.HtmlLabel (package HtmlLabel.Forms.Plugin, not served): a Label
// whose text is HTML.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    public class HtmlLabel : Label
    {
        public HtmlLabel()
        {
            TextType = TextType.Html;
        }
    }
}
