using static Evrovo.Xamarin.Shared.Controls.DocumentViewer;
using Evrovo.Xamarin.Shared.ViewModels.General;

namespace Evrovo.Xamarin.Shared.ViewModels.Cards
{
    /// <summary>
    /// Merges document viewer, hyperlink and web view texts with a search placeholder.
    /// </summary>
    public interface ICardDocumentTranslations : IDocumentViewerTranslations, IFollowHyperlinkTranslations, Controls.IHybridWebViewTranslations
    {
        string SearchBarPlaceHolderText { get; }
    }
}
