/*
 * Combines document viewer, hyperlink-following and hybrid web view strings, adding a search bar
 * placeholder text.
 */
using static Evrovo.Xamarin.Shared.Controls.DocumentViewer;
using static Evrovo.Xamarin.Shared.General;

namespace Evrovo.Xamarin.Shared.ViewModels.Cards
{
    public interface ICardDocumentTranslations : IDocumentViewerTranslations, IFollowHyperlinkTranslations, Controls.IHybridWebViewTranslations
    {
        string SearchBarPlaceHolderText { get; }
    }
}
