/*
 * View model for a page that displays one document reached from a card. The constructor stores the
 * document ID, jump targets, card ID and translations, and wires three commands. The appearing
 * command runs InitAsync, which loads the document through DocumentController on first appearance
 * and wraps it in DocumentData with the bookmark and paragraph to jump to; on a later appearance
 * it may pop the page instead. The hyperlink command sends a validated link to a browser, another
 * document page, a card info page or the web, depending on its target type. Both paths raise
 * IsBusy while working and clear it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

using Evrovo.Xamarin.Shared.Controllers;
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using static Evrovo.Xamarin.Shared.Controllers.Instances;
using static Evrovo.Xamarin.Shared.Controls.DocumentViewer;
using Evrovo.Xamarin.Shared.Views.Cards;

namespace Evrovo.Xamarin.Shared.ViewModels.Cards
{
    public class CardDocumentViewModel: ViewModelBase
    {
        /// <summary>
        /// Starts true, so the page shows as busy before InitAsync has run at all.
        /// </summary>
        private bool _isBusy = true;
        private DocumentData _documentData;
        private Guid _guidDocumentID;
        private string _bookmarkID;
        private int _paragraphID;
        private int _cardID;
        private ICardDocumentTranslations _translations;
        /// <summary>
        /// Read by InitAsync: while true, the go-back branch for binary-downloadable documents is
        /// skipped.
        /// </summary>
        private bool _isLoadingDocument = false;

        #region "Commands"

        public Command AppearingCommand { get; }

        public Command GoBackCommand { get; }

        public Command OpenHyperlinkCommand { get; }

    #endregion

        #region "Properties"

        public bool IsLoadingDocument
        {
            get => _isLoadingDocument;
            set
            {
                _isLoadingDocument = value;
                NotifyPropertyChanged(nameof(IsLoadingDocument));
            }
        }

        public DocumentData DocumentData
        {
            get => _documentData;
            set
            {
                _documentData = value;
                NotifyPropertyChanged(nameof(DocumentData));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                NotifyPropertyChanged(nameof(IsBusy));
            }
        }

        public ICardDocumentTranslations Translations
        {
            get => _translations;
            set
            {
                _translations = value;
                NotifyPropertyChanged(nameof(Translations));
            }
        }

        #endregion

        #region "Constructor"

        public CardDocumentViewModel(
            Guid documentID,
            ICardDocumentTranslations translations,
            string bookmarkID,
            int paragraphID,
            int cardID)
        {
            _guidDocumentID = documentID;
            _bookmarkID = bookmarkID;
            _paragraphID = paragraphID;
            _translations = translations;
            _cardID = cardID;

            AppearingCommand = new Command(async () => await InitAsync());
            GoBackCommand = new Command(async () => await NavigationService.GoBackAsync());
            // The command parameter is cast with as, so a parameter of any other type reaches
            // FollowHyperlink as null.
            OpenHyperlinkCommand = new Command(async (param) => await FollowHyperlink(param as General.ValidateHyperlinkResult));
        }

        public async Task FollowHyperlink(General.ValidateHyperlinkResult param)
        {
            try
            {
                IsBusy = true;

                // Order matters: the branches below compare against indexes 0, 1 and 2 of this
                // list.
                List<string> supportedTypes = new List<string>()
                {
                    "Global.WebPage",
                    "iDocument.Document",
                    "iData.Object"
                };

                // When the link cannot be opened, nothing happens except IsBusy being raised and
                // cleared.
                if (param.CanOpen)
                {
                    if (param.HyperlinkInfo.target_type == supportedTypes[0])
                    {
                        NavigationService.OpenUri(new Uri(param.HyperlinkInfo.target_url));
                    }
                    else if (param.HyperlinkInfo.target_type == supportedTypes[1])
                    {
                        // new Guid throws a FormatException if target_id is not a GUID string; the
                        // finally block still clears IsBusy.
                        var parms = new Dictionary<string, object>
                    {
                        { "DocumentID", new Guid(param.HyperlinkInfo.target_id) },
                        { "Translations", _translations }
                    };

                        // Bookmark and paragraph keys are added only when they carry a value, so a
                        // paragraph ID of 0 or below means no paragraph jump.
                        if (!string.IsNullOrWhiteSpace(param.HyperlinkInfo.target_bookmark_id))
                        {
                            parms.Add("BookmarkID", param.HyperlinkInfo.target_bookmark_id);
                        }
                        if (param.HyperlinkInfo.target_paragraph_id > 0)
                        {
                            parms.Add("ParagraphID", param.HyperlinkInfo.target_paragraph_id);
                        }

                        await NavigationService.PushAsync(typeof(CardDocument), parms);
                    }
                    else if (param.HyperlinkInfo.target_type == supportedTypes[2])
                    {
                        // Only numeric IDs open a card: "42" pushes CardInfo with CardID 42, while
                        // "abc" falls through silently.
                        if (int.TryParse(param.HyperlinkInfo.target_id, out int card_id))
                        {
                            var parms = new Dictionary<string, object> { { "CardID", card_id }, { "Translations", _translations } };

                            // push the Card Info page
                            await NavigationService.PushAsync(typeof(CardInfo), parms);
                        }
                    }
                    // open the hyperlink via the web
                    else if (param.OpenViaWeb)
                    {
                        // Fallback for any other target type; the current card ID is passed to
                        // General.AddHyperlinkParameter along with the link.
                        await General.OpenViaWebAsync(General.AddHyperlinkParameter(param.HyperlinkInfo, _cardID));
                    }
                }
            }
            finally
            {
                // Runs even when navigation throws, so the busy indicator is always cleared.
                IsBusy = false;
            }

        }


        #endregion

        #region "Methods"

        public async Task InitAsync()
        {
            IsBusy = true;
            try
            {
                // Null only until a load succeeds, so the document is fetched once per view model.
                if (DocumentData == null)
                {
                    DocumentStatus doc = await DocumentController.GetDocumentAsync(_guidDocumentID, false);
                    // If the fetch returns nothing, DocumentData stays null and the next
                    // appearance tries again.
                    if (doc != null && doc.document != null)
                    {
                        DocumentData = new DocumentData()
                        {
                            Document = doc.document,
                            JumpToBookmarkID = _bookmarkID,
                            JumpToParagraphID = _paragraphID
                        };
                    }

                }
                // if the document can be downloaded as a binary
                // go back to the previous page
                else if (DocumentData != null
                    && DocumentData.Document != null
                    && DocumentData.Document.can_download_binary
                    && !_isLoadingDocument)
                {
                    // Reached only on a later appearance after a successful load, and only while
                    // IsLoadingDocument is false.
                    await NavigationService.GoBackAsync();
                }
            }
            finally
            {
                // Cleared whether the load succeeded, returned nothing or threw.
                IsBusy = false;
            }
        }
    }

    #endregion
}
