/*
 * Shows a document inside a content view: whenever the bound DocumentData changes, it fetches the
 * document and either builds a complete HTML page for a HybridWebView or hands a downloadable
 * binary to a platform file viewer. The page is assembled from local script and style resources
 * plus server-supplied content, and each paragraph is rewritten so that hyperlink markers, media
 * item tags and phone numbers become JavaScript bridge calls. Script in the page calls back by
 * action name into handlers here that freeze the top bars, turn off the table gesture tip, dial,
 * play media and follow hyperlinks. Scroll callbacks and several boolean flags are state shared
 * between these handlers and the host page's bar logic.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Xamarin.Forms;
using System.Text;
using static Evrovo.Xamarin.Shared.Controllers.Instances;
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using System.Text.RegularExpressions;
using Evrovo.Xamarin.Shared.Dependencies;
using System.Runtime.CompilerServices;
using Evrovo.Xamarin.Shared.Navigation;
using Evrovo.Xamarin.Shared.Alerting;

namespace Evrovo.Xamarin.Shared.Controls
{
    public class DocumentViewer : ContentView
    {
        /// <summary>
        /// Serialized into each media item's onclick handler by MediaItemMatched and deserialized
        /// again when the page invokes playmediaitem, so these lowercase property names define the
        /// shape of that JSON.
        /// </summary>
        public class MediaInfo
        {
            public string type { get; set; }
            public string document_media_item_id { get; set; }
        }
        /// <summary>
        /// Input bundle assigned through Data; each assignment rebuilds the whole view. When both
        /// jump targets are set, a positive JumpToParagraphID wins over JumpToBookmarkID.
        /// </summary>
        public class DocumentData
        {
            public DTO.Response.Documents.Document Document { get; set; }
            public string SearchText { get; set; }
            public string Theme { get; set; }
            public string JumpToBookmarkID { get; set; }
            public int JumpToParagraphID { get; set; }
        }

        /// <summary>
        /// Passed to General.ValidateHyperlinkAsync whenever a hyperlink is followed; empty by
        /// default.
        /// </summary>
        public string[] SupportedTypes { get; set; } = new string[0];
        /// <summary>
        /// Non-null only while an audio item started from this view counts as playing;
        /// PlayMediaItem sets it to null to mean that nothing is playing.
        /// </summary>
        IAudioPlayer _audioPlayer;

        /// <summary>
        /// Each read creates a new Command that acts on _htmlView, which exists only after
        /// UpdateDocumentAsync has taken the content-based path.
        /// </summary>
        public ICommand GoToPreviousMatch
        {
            get
            {
                return new Command(() => _htmlView.GoToPreviousMatch());
            }
        }
        public ICommand GoToNextMatch
        {
            get
            {
                return new Command(() => _htmlView.GoToNextMatch());
            }
        }
        /// <summary>
        /// Bound one way into the web view's SearchTextProperty so that later changes reach the
        /// page; the highlight applied at load time comes from Data.SearchText, which is written
        /// into the page script.
        /// </summary>
        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }
        /// <summary>
        /// Registered under the name "DocumentData", not "Data"; OnPropertyChanged compares against
        /// this exact string to start a reload, so the two must be kept in step.
        /// </summary>
        public static BindableProperty DataProperty = BindableProperty.Create("DocumentData", typeof(DocumentData), typeof(DocumentViewer), null, BindingMode.OneWay, null, null, null, null);
        public DocumentData Data
        {
            get { return (DocumentData)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
        public static BindableProperty FollowHyperlinkCommandProperty = BindableProperty.Create("FollowHyperlinkCommand", typeof(Command), typeof(DocumentViewer), null, BindingMode.OneWay, null, null, null, null);
        /// <summary>
        /// OneWayToSource: this view writes the loading state and any binding target only receives
        /// it.
        /// </summary>
        public static BindableProperty IsLoadingDocumentProperty = BindableProperty.Create("IsLoadingDocument", typeof(bool), typeof(DocumentViewer), false, BindingMode.OneWayToSource);
        public static BindableProperty SearchTextProperty = BindableProperty.Create("SearchText", typeof(string), typeof(DocumentViewer), "");

        public bool IsLoadingDocument
        {
            get { return (bool)GetValue(IsLoadingDocumentProperty); }
            set { SetValue(IsLoadingDocumentProperty, value); }
        }

        /// <summary>
        /// Replacement pattern that ParsePhoneNumbers sets before each replace and
        /// PhoneNumberMatched reads for every number it finds.
        /// </summary>
        private string _replacePhoneNumber = "";
        private HybridWebView _htmlView;
        /// <summary>
        /// Starts true and is set back to true at each scroll end; WebViewScrolled forwards deltas
        /// only while it is true.
        /// </summary>
        private bool _scrollingTopbar = true;
        /// <summary>
        /// Set while a media open is queued on the main thread, so repeated taps are dropped until
        /// the queued work finishes.
        /// </summary>
        private bool _openingMediaItem;
        /// <summary>
        /// Set by FreezeBars; while true, WebViewScrolled returns 0 and does not notify the host.
        /// </summary>
        private bool _freezetopbarbuttons;
        /// <summary>
        /// Set while a hyperlink is being validated, so further taps are ignored until validation
        /// completes.
        /// </summary>
        private bool _followingHyperlink;
        public bool AllowOpenUnsupportedTypesViaWeb { get; set; }
        public INavigationService NavigationService { get; set; }
        public IAlertService AlertService { get; set; }

        /// <summary>
        /// Maps a media item id to a local file path; called only when General.raldeLioReachable is
        /// false.
        /// </summary>
        public System.Func<Guid, string> GetOfflineMediaItemPath { get; set; }

        public Command FollowHyperlinkCommand
        {
            get { return (Command)GetValue(FollowHyperlinkCommandProperty); }
            set { SetValue(FollowHyperlinkCommandProperty, value); }
        }

        /// <summary>
        /// Receives horizontal and vertical scroll deltas and returns the value that
        /// WebViewScrolled passes back to the web view; 0 is used when no handler is set.
        /// </summary>
        public System.Func<float, float, float> OnWebViewScroll { get; set; }
        public System.Action OnWebViewScrollEnd { get; set; }
        public System.Action HideBars { get; set; }

        public IDocumentViewerTranslations Translations { get; set; }
        /// <summary>
        /// Combines the hyperlink and web view translation sets with the message shown when a media
        /// item has no offline copy.
        /// </summary>
        public interface IDocumentViewerTranslations : General.IFollowHyperlinkTranslations, IHybridWebViewTranslations
        {
            string MediaItemNotFound { get; }
        }

        /// <summary>
        /// Runs for every bindable property change, but only the property registered as
        /// "DocumentData" starts a reload. As an async void override, the reload is not awaited by
        /// whatever assigned Data.
        /// </summary>
        protected override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "DocumentData")
            {
                await UpdateDocumentAsync();
            }
        }
        /// <summary>
        /// Puts a spinner in Content first, then picks a path from the document flags:
        /// can_download_content builds HTML (interactive or paragraph based), can_download_binary
        /// opens the file externally, and anything else shows an alert and navigates back. NFC beam
        /// data is published only on the first two paths. If the content fetch returns null, the
        /// web view is still created with an empty Html string.
        /// </summary>
        private async System.Threading.Tasks.Task UpdateDocumentAsync()
        {
            IsLoadingDocument = true;
            bool initNfc = false;

            // indicatorBG is pinned at the top-left with automatic size, and the indicator is
            // centred through the proportional position (.5, .5).
            AbsoluteLayout layout = new AbsoluteLayout();
            StackLayout indicatorBG = new StackLayout();
            var indicator = new ActivityIndicator();

            AbsoluteLayout.SetLayoutFlags(indicatorBG, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(indicatorBG, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(.5, .5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            layout.Children.Add(indicatorBG);
            layout.Children.Add(indicator);

            this.Content = layout;
            indicator.IsEnabled = true;
            indicator.IsRunning = true;

            // With no Data or Document the spinner stays as Content and only IsLoadingDocument is
            // reset.
            if (Data != null && Data.Document != null)
            {
                if (Data.Document.can_download_content)
                {
                    initNfc = true;
                    var html = new StringBuilder();
                    // The trailing slash is trimmed so each "{0}/Js/..." path has one separator,
                    // e.g. "/res/" becomes "/res" and gives "/res/Js/DocumentBridge.js".
                    IFileSystemOperations fileSystem = DependencyFactory.GetDependency<IFileSystemOperations>();
                    string resourcesPath = fileSystem.GetResourcesPath().TrimEnd('/');

                    bool isInteractive = false;
                    // Interactive documents get a lighter page with no jQuery, theme or modals. If
                    // their content comes back null, isInteractive stays false, so the scroll
                    // callbacks are still wired.
                    if (Data.Document.type == "interactive")
                    {
                        DTO.Response.Documents.InteractiveDocumentContent content = await DocumentController.GetInteractiveContentAsync(Data.Document.document_id, false);
                        if (content != null)
                        {
                            isInteractive = true;
                            html.Append("<!DOCTYPE html><html><head>" +
                           "   <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, user-scalable=no\">");

                            // The server-supplied viewer script is inlined only when
                            // General.raldeLioReachable is false.
                            if (content.viewer_script != null && !General.raldeLioReachable)
                            {
                                html.Append("<script type=\"text/javascript\">" + content.viewer_script + "</script>");
                            }

                            html.AppendFormat("" +
                                "   <script src=\"{0}/Js/HybridWebViewBridge.js\"></script>" +
                                "   <script src=\"{0}/Js/DocumentBridge.js\"></script>" +
                                "   <link rel=\"stylesheet\" type=\"text/css\" href=\"{0}/Css/InteractiveDocument.css\">", resourcesPath);

                            html.Append("</head><body>" +
                            "   <div class=\"Doc\">" +
                            "       <div class=\"Container\">" + content.content + "</div>" +
                            "   </div></body></html>");
                        }
                    }
                    else
                    {
                        bool structuredDocument = false;
                        bool freeWeb = false;

                        DTO.Response.Documents.DocumentContent content = await DocumentController.GetContentAsync(Data.Document.document_id, false);
                        if (content != null)
                        {
                            // A first paragraph with id -1 marks free web content; any other id,
                            // and also an empty paragraph list, counts as structured. E.g.
                            // [{id:-1}] gives structured=false and freeWeb=true, while [] gives
                            // structured=true.
                            structuredDocument = content.paragraphs.Length >= 1 && content.paragraphs[0].paragraph_id == -1 ? false : true;
                            freeWeb = !structuredDocument;

                            html.Append("<!DOCTYPE html><html><head>" +
                            "   <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, user-scalable=no\">");

                            html.AppendFormat("" +
                                "   <script src=\"{0}/Js/External/jquery.min.js\"></script>" +
                                "   <script src=\"{0}/Js/External/hammer-2.0.8.min.js\"></script>" +
                                "   <script src=\"{0}/Js/HybridWebViewBridge.js\"></script>" +
                                "   <script src=\"{0}/Js/DocumentBridge.js\"></script>" +
                                "   <script src=\"{0}/Js/FullScreenImage.js\"></script>" +
                                "   <script src=\"{0}/Js/Table.js\"></script>", resourcesPath);

                            html.AppendFormat("   <link rel=\"stylesheet\" type=\"text/css\" href=\"{0}/Css/General.css\">", resourcesPath);
                            
                            // A theme name selects Css/Theme/{Theme}.css, e.g. "Dark" gives
                            // ".../Css/Theme/Dark.css"; a blank or whitespace theme falls back to
                            // DefaultTheme.css.
                            if (!string.IsNullOrWhiteSpace(Data.Theme))
                            {
                                html.AppendFormat("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}/Css/Theme/{1}.css\">", resourcesPath, Data.Theme);
                            }
                            else
                            {
                                html.AppendFormat("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}/Css/Theme/DefaultTheme.css\">", resourcesPath);
                            }

                            html.AppendFormat("<script src=\"{0}/Js/TextHighlighter.js\"></script>", resourcesPath);

                            // Structured pages add sticky paragraph headers and shift highlighter
                            // scrolling by -50.
                            if (structuredDocument)
                            {
                                html.AppendFormat("<script type=\"text/javascript\">TextHighlighter._scrollOffset = -50;</script>" +
                                    "<script src=\"{0}/Js/StickyHeaders.js\"></script>" +
                                    "<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}/Css/StructuredDocument.css\">", resourcesPath);
                            }
                            else if (freeWeb)
                            {
                                html.AppendFormat("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}/Css/FreeWebDocument.css\">", resourcesPath);
                            }

                            // The server stylesheet is placed after all bundled CSS, so for rules
                            // of equal specificity it wins.
                            html.Append("   <style>" + content.stylesheet + "</style>" +
                            "</head>" +
                            "<body>" +
                            "<div class=\"Doc\">" +
                            "   <div class=\"Container\">"); //start of content container

                            // Paragraphs whose text is empty after stripping tags and trimming are
                            // skipped completely, so they get no Paragraph_ anchor and a jump to
                            // one of them has no target.
                            foreach (DTO.Response.Documents.Paragraph paragraph in content.paragraphs)
                            {
                                if (General.RemoveHTMLTags(paragraph.content).Trim().Length > 0)
                                {
                                    if (structuredDocument)
                                    {
                                        // The id "Paragraph_{id}" is the anchor that
                                        // JumpToParagraphID navigates to further down.
                                        html.AppendFormat("<div id=\"Paragraph_{0}\">" +
                                        "   <h1 class=\"StickyHeader\">{1}</h1>", paragraph.paragraph_id, paragraph.title);
                                    }

                                    // Each paragraph body passes through ParseContent before it is
                                    // embedded.
                                    html.Append("<div class=\"Content\">" +
                                    "   " + ParseContent(paragraph.content) + "</div>");

                                    if (structuredDocument)
                                    {
                                        html.Append("</div>");
                                    }
                                }
                            }

                            html.Append("   </div>"); //end of content container

                            // Markup for the full-screen image and table modals, with close and
                            // zoom icons loaded from local resources.
                            html.AppendFormat("" +
                                "   <div class=\"ImageModal\">" +
                                "       <div class=\"PinchContainer\"><img class=\"ShowImage\" scr=\"\" /></div>" +
                                "       <img class=\"CloseModal\" src=\"{0}/Images/CloseIcon.png\" />" +
                                "       <img class=\"ZoomIn\" src=\"{0}/Images/ZoomInIcon.png\" />" +
                                "       <img class=\"ZoomOut\" src=\"{0}/Images/ZoomOutIcon.png\" />" +
                                "   </div>" +
                                "   <div id=\"TableModal\" class=\"TableModal\">" +
                                "       <div id=\"ShowTable\" class=\"ShowTable\"></div>" +
                                "       <img id=\"CloseTableModal\" class=\"CloseModal\" src=\"{0}/Images/CloseIcon.png\" />" +
                                "       <img id=\"ZoomIn\" class=\"ZoomIn\" src=\"{0}/Images/ZoomInIcon.png\" />" +
                                "       <img id=\"ZoomOut\" class=\"ZoomOut\" src=\"{0}/Images/ZoomOutIcon.png\" />" +
                                "   </div>", resourcesPath);

                            if (structuredDocument)
                            {
                                html.Append("   <div class=\"Paragraphs\"></div>" +
                                    "   <div class=\"ParagraphMenuBackground\"></div>");
                            }

                            html.Append("</div></body>");

                            // Everything that follows runs once jQuery reports the document ready,
                            // after the body has been parsed.
                            html.Append("<script type=\"text/javascript\">" +
                            "$(document).ready(function() {");

                            if (!string.IsNullOrWhiteSpace(Data.SearchText))
                            {
                                // Single quotes are backslash-escaped so the text fits a
                                // single-quoted JS literal, e.g. O'Brien is written as 'O\'Brien'.
                                html.Append("TextHighlighter.findText('" + Data.SearchText.Replace("'", "\\'") + "', document.body);");
                            }

                            html.Append("fullScreenImage.init();" +
                            "table.init();");

                            if (structuredDocument)
                            {
                                html.Append("stickyHeaders.init();");
                            }

                            // A bookmark id is taken first and a positive paragraph id then
                            // overrides it, e.g. bookmark "b1" with paragraph 7 gives
                            // "#Paragraph_7". Navigation to that fragment runs 100 ms after
                            // document ready.
                            string jumpToID = null;

                            if (!string.IsNullOrWhiteSpace(Data.JumpToBookmarkID))
                            {
                                jumpToID = Data.JumpToBookmarkID;
                            }

                            if (Data.JumpToParagraphID > 0)
                            {
                                jumpToID = "Paragraph_" + Data.JumpToParagraphID;
                            }

                            if (!string.IsNullOrWhiteSpace(jumpToID))
                            {
                                html.AppendFormat("window.setTimeout(function() {{location.href = '#{0}';}},100);", jumpToID);
                            }

                            // Once the user turns the tip off through the disabletablegesturetip
                            // action, later pages no longer include this script.
                            if (!Settings.DisableTableGestureTip)
                            {
                                html.Append("window.addEventListener('orientationchange', function () {" +
                                "   table.orientationChanged().then(function () {" +
                                "       table.showTableGestureTip();" +
                                "    });" +
                                " });" +
                                "table.showTableGestureTip();");
                            }

                            html.Append("});</script>");

                            html.Append("</html>");
                        }
                    }

                    // A fresh web view is created on every reload; the old one is dropped when
                    // Content is replaced.
                    _htmlView = new HybridWebView();
                    _htmlView.Translations = Translations;

                    _htmlView.Html = html.ToString();
                    _htmlView.zoomDisable = true;
                    _htmlView.HorizontalOptions = LayoutOptions.FillAndExpand;
                    _htmlView.VerticalOptions = LayoutOptions.FillAndExpand;
                    _htmlView.SetBinding(HybridWebView.SearchTextProperty, new Binding() { Mode = BindingMode.OneWay, Path = "SearchText", Source = this });

                    // Only non-interactive pages drive the top bars through scroll callbacks.
                    if (!isInteractive)
                    {
                        _htmlView.onScrollEventOccurred = WebViewScrolled;
                        _htmlView.onScrollEndEventOccurred = WebviewScrollEnded;
                    }

                    // These action names must match the strings that page scripts pass to the
                    // bridge, such as 'followhyperlink', which ParseHyperlinks writes into links.
                    _htmlView.JavascriptActions = new HybridWebView.JavascriptAction[] {
                        new HybridWebView.JavascriptAction()
                        {
                            ActionName = "freezetopbarbuttons",
                            Callback = FreezeBars
                        },
                        new HybridWebView.JavascriptAction()
                        {
                            ActionName = "disabletablegesturetip",
                            Callback = DisableTableGestureTip
                        },
                        new HybridWebView.JavascriptAction()
                        {
                            ActionName = "followphonenumber",
                            Callback = FollowPhoneNumber
                        },
                        new HybridWebView.JavascriptAction()
                        {
                            ActionName = "playmediaitem",
                            Callback = PlayMediaItem
                        },
                        new HybridWebView.JavascriptAction()
                        {
                            ActionName = "followhyperlink",
                            Callback = FollowHyperlinkInDocument
                        }
                    };

                    this.Content = _htmlView;
                }
                else if (Data.Document.can_download_binary)
                {
                    initNfc = true;
                    // Binary documents are opened outside this view; Content keeps the spinner.
                    DocumentDataStreamInfo streamInfo = await DocumentController.GetDocumentDataAsync(Data.Document.document_id, false);
                    if (streamInfo != null)
                    {
                        IDocumentViewer opener = DependencyFactory.GetDependency<IDocumentViewer>();
                        // The file name is the title plus the extension, passed through
                        // MakeSafeFileName, e.g. "Report" and "pdf" give "Report.pdf" before
                        // sanitising.
                        string fileName = General.MakeSafeFileName(Data.Document.title + "." + Data.Document.download_binary_extension);

                        // On iOS there is a 100 ms pause before the platform viewer is called; the
                        // viewer itself runs on a thread-pool thread through Task.Run.
                        if (Device.RuntimePlatform.Equals("iOS"))
                        {
                            await System.Threading.Tasks.Task.Delay(100);
                        }
                        await System.Threading.Tasks.Task.Run(() => opener.ShowDocumentFile(streamInfo.Stream, fileName, General.GetMimeType(fileName), General.AppName.Replace(" ", string.Empty)));
                    }
                }
                else
                {
                    // Uses General.NavigationService for going back, not this view's
                    // NavigationService property.
                    await AlertService.DisplayAlert(Translations.UnSupportedHyperlinkTargetTitle, 
                        Translations.UnSupportedHyperlinkTargetDescription, 
                        Translations.Ok);
                    await General.NavigationService.GoBackAsync();
                }

                // Runs after both download paths, even when the fetched content or stream was
                // null.
                if (initNfc)
                {
                    InitNFC();
                }
            }

            IsLoadingDocument = false;
        }

        /// <summary>
        /// Opens the tel: URI built from the text the page sends; the launcher task is not awaited.
        /// </summary>
        private void FollowPhoneNumber(string data)
        {
            global::Xamarin.Essentials.Launcher.OpenAsync(new Uri("tel:" + data));
        }

        /// <summary>
        /// Only the exact string "true" changes the setting, and nothing here sets it back to
        /// false.
        /// </summary>
        private void DisableTableGestureTip(string data)
        {
            if (data == "true")
            {
                Settings.DisableTableGestureTip = true;
            }
        }

        /// <summary>
        /// Marks the top bar as scrollable again, then notifies the host if a handler is set.
        /// </summary>
        private void WebviewScrollEnded()
        {
            _scrollingTopbar = true;

            if (OnWebViewScrollEnd != null)
            {
                OnWebViewScrollEnd();
            }
        }

        /// <summary>
        /// Returns the host's value only while the bars are not frozen and _scrollingTopbar is
        /// true; every other case returns 0.
        /// </summary>
        private float WebViewScrolled(float deltaX, float deltaY)
        {
            if (!_freezetopbarbuttons)
            {
                if (_scrollingTopbar)
                {
                    return OnWebViewScroll?.Invoke(deltaX, deltaY) ?? 0;
                }
                else
                {
                    _scrollingTopbar = false;
                    return 0;
                }
            }

            return 0;
        }

        /// <summary>
        /// Three named states freeze the bars and any other value unfreezes them.
        /// </summary>
        private void FreezeBars(string data)
        {
            if (data == "fullScreenModal" || 
                data == "tableHorizontalScrolling" ||
                data == "stickyHeaderParagraphs")
            {
                _freezetopbarbuttons = true;
            }
            else
            {
                _freezetopbarbuttons = false;
            }

            // "fullScreenModal" also hides the bars. The other two freezing states call
            // WebviewScrollEnded, which resets _scrollingTopbar and notifies the host, as if a
            // scroll had just finished.
            if (data == "fullScreenModal")
            {
                HideBars?.Invoke();
            }
            else if (data == "tableHorizontalScrolling" || 
                    data == "stickyHeaderParagraphs")
            {
                WebviewScrollEnded();
            }
        }

        /// <summary>
        /// Serializes the document id and server URL as the NFC payload.
        /// </summary>
        private void InitNFC()
        {
            string content = JSON.Serialize(new
            {
                document_id = Data.Document.document_id,
                IOC_server_url = Settings.raldeLioURL
            });
            INfc nfc = DependencyFactory.GetDependency<INfc>();
            NfcStatus nfcStatus = nfc.GetNFCStatus();

            // Beam data is set only when NFC is enabled and Beam is neither disabled nor
            // unsupported; NfcStatus is tested as a set of flags.
            if (nfcStatus.HasFlag(NfcStatus.Enabled) && !nfcStatus.HasFlag(NfcStatus.BeamDisabled) && !nfcStatus.HasFlag(NfcStatus.BeamUnsupported))
            {
                nfc.SetBeamData(this, content);
            }
        }

        /// <summary>
        /// Passes run in a fixed order: hyperlinks, then media items, then phone numbers. The phone
        /// pass runs last and leaves text inside tags untouched, including the attributes written
        /// by the first two passes.
        /// </summary>
        private string ParseContent(string input)
        {
            input = ParseHyperlinks(input);
            input = ReplaceMediaItems(input);
            input = ParsePhoneNumbers(input);
            return input;
        }
        private string ParseHyperlinks(string input)
        {
            // Rewrites any opening <a> tag whose data-hyperlinkid value is exactly 36 characters
            // into a link that invokes 'followhyperlink' with that value. All other attributes of
            // the tag are dropped, and FollowHyperlinkInDocument later parses the value as a Guid.
            input = Regex.Replace(input, "<a[^>]*data-hyperlinkid=\"(.{36})\"[^>]*>", "<a href=\"#\" onclick=\"HybridWebViewBridge.invokeAction('followhyperlink','$1');return false;\">", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            return input;
        }

        private string ReplaceMediaItems(string input)
        {
            // Matches only MediaItem elements with nothing but whitespace between the opening and
            // closing tags; the attributes are captured in group 1.
            input = Regex.Replace(input, "<MediaItem([^>]*)>\\s*</MediaItem>", MediaItemMatched, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            return input;
        }

        /// <summary>
        /// A missing data-type or id attribute gives an empty string, because Groups[1].Value of a
        /// failed match is "". E.g. data-type="audio" gives class "MediaItem audio".
        /// </summary>
        private string MediaItemMatched(Match match)
        {
            string type = Regex.Match(match.Groups[1].Value, "data-type=\"([^\"]*)\"").Groups[1].Value;
            string id = Regex.Match(match.Groups[1].Value, "data-document-media-item-id=\"([^\"]*)\"").Groups[1].Value;

            // Double quotes in the JSON become &quot; so the JSON fits inside the double-quoted
            // onclick attribute; the HTML parser turns them back into quotes before the script
            // runs.
            return "<div class=\"MediaItem " + type + "\" onclick=\"DocumentBridge.playMedia(this, '" + JSON.Serialize(new MediaInfo
            {
                document_media_item_id = id,
                type = type
            }).Replace("\"", "&quot;") + "');\"></div>";
        }

        private string ParsePhoneNumbers(string input)
        {
            // Group 1 matches a whole tag, so tags are consumed and returned unchanged. Group 2
            // matches digit runs that start with a 0 area code, or with 0, +NN or 00NN followed by
            // digits and optional space, dot or dash separators.
            Regex regex = new Regex(@"(<.[^>]*>)|((((\(?(0)[0-9]{2}\)?)(\s?|[-.]?)[0-9]\s?([-. ]?\s?)?[1-9](\s?[-.]?)([0-9](\s?[-.]?)){4,8})|((0|\+[0-9]{2}|00[0-9]{2})(\s?|[.]?)(\(0\))?[1-9]\s?([-. ]\s?)?[0-9][-. ]?[1-9](\s?|[-.]?)([0-9](\s?|[-.]?)){5,6})))", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            _replacePhoneNumber = "<a href=\"#\" onclick=\"openPhoneNumberCallback('$1'); return false;\">$1</a>";
            input = regex.Replace(input, PhoneNumberMatched);

            return input;
        }

        /// <summary>
        /// Tags, and anything not caught by group 2, are returned unchanged.
        /// </summary>
        private string PhoneNumberMatched(Match match)
        {
            if (match.Groups[1].Success)
            {
                return match.ToString();
            }
            else if (match.Groups[2].Success)
            {
                // For a single-line match, (.+) takes the whole number as $1, e.g. "020 1234567"
                // becomes a link calling openPhoneNumberCallback('020 1234567') that shows the
                // same text.
                return Regex.Replace(match.ToString(), @"(.+)", _replacePhoneNumber);
            }
            else
            {
                return match.ToString();
            }
        }

        /// <summary>
        /// Acts as a toggle. With item A playing, tapping A stops it and leaves nothing playing;
        /// tapping B stops A and opens B.
        /// </summary>
        private void PlayMediaItem(string data)
        {
            var requestedMedia = JSON.Deserialize<MediaInfo>(data);
            if (_audioPlayer != null)
            {
                try
                {
                    _audioPlayer.Stop();
                }
                catch { }
            }

            // MediaInfo is read after Stop; a null value or an exception means no current item,
            // and the player is discarded.
            MediaInfo playingMedia = null;
            try
            {
                playingMedia = _audioPlayer?.MediaInfo;
                if (playingMedia == null)
                {
                    _audioPlayer = null;
                }
            }
            catch
            {
                _audioPlayer = null;
            }

            // Short-circuit evaluation means playingMedia is read only when _audioPlayer is
            // non-null, which by this point implies playingMedia is non-null.
            if (_audioPlayer == null || playingMedia.document_media_item_id != requestedMedia.document_media_item_id)
            {
                _audioPlayer = null;
                if (!_openingMediaItem)
                {
                    _openingMediaItem = true;
                    Device.BeginInvokeOnMainThread(async () => {
                        // Video on every platform, and any media on iOS, opens in a modal
                        // AudioVideo page; audio elsewhere plays through IAudioPlayer inside this
                        // view.
                        if (requestedMedia.type == "video" || Device.RuntimePlatform.Equals("iOS"))
                        {
                            string offlinePath = null;
                            // When offline, the local copy is required, and a missing path
                            // produces a not-found alert and no modal.
                            if (!General.raldeLioReachable)
                            {
                                offlinePath = GetOfflineMediaItemPath?.Invoke(new System.Guid(requestedMedia.document_media_item_id));
                                if (string.IsNullOrWhiteSpace(offlinePath))
                                {
                                    await AlertService.DisplayAlert("", Translations.MediaItemNotFound, Translations.Ok);
                                }
                            }

                            if (General.raldeLioReachable || !string.IsNullOrWhiteSpace(offlinePath))
                            {
                                await NavigationService.PushModalAsync(new AudioVideo(requestedMedia.document_media_item_id, offlinePath));
                            }
                        }
                        else
                        {
                            _audioPlayer = DependencyFactory.GetDependency<IAudioPlayer>();
                            var authHeaders = new Dictionary<string, string>();
                            if (General.raldeLioReachable)
                            {
                                authHeaders.Add("x-ipapp-id", "YOUR_APP_ID");
                                if (General.IsFeatureEnabled(General.Features.BearerTokens))
                                {
                                    authHeaders.Add("Authorization", "bearer " + Security.BearerToken);
                                }
                                else
                                {
                                    authHeaders.Add("Authorization", "credentials u:" + Security.UserName + " pwd:" + Security.Password);
                                }
                                // The media path is appended directly to Settings.raldeLioURL
                                // without adding a separator.
                                _audioPlayer.PlayAudio(requestedMedia, Settings.raldeLioURL + "api/documents/document_media/" + requestedMedia.document_media_item_id + "/download", authHeaders);
                            }
                            else
                            {
                                // Offline audio with no local path does nothing, and _audioPlayer
                                // keeps the instance it was just given.
                                string offlinePath = GetOfflineMediaItemPath?.Invoke(new System.Guid(requestedMedia.document_media_item_id));
                                if (offlinePath != null)
                                {
                                    offlinePath = "file://" + offlinePath;
                                    _audioPlayer.PlayAudio(requestedMedia, offlinePath, authHeaders);
                                }
                            }
                        }
                        _openingMediaItem = false;
                    });
                }
            }
            else
            {
                _audioPlayer = null;
            }
        }

        /// <summary>
        /// Ignores taps while validation is running. The command runs only when the validation
        /// result reports CanOpen, and it receives that result.
        /// </summary>
        private void FollowHyperlinkInDocument(string data)
        {

            if (!_followingHyperlink)
            {
                _followingHyperlink = true;
                Device.BeginInvokeOnMainThread(async () => {
                    General.ValidateHyperlinkResult result = await General.ValidateHyperlinkAsync(new System.Guid(data), Translations, SupportedTypes, AllowOpenUnsupportedTypesViaWeb);
                    if (result.CanOpen)
                    {
                        FollowHyperlinkCommand?.Execute(result);
                    }
                    _followingHyperlink = false;
                });
            }
        }
    }
}
