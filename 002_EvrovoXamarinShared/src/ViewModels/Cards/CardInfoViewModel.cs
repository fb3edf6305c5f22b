using static Evrovo.Xamarin.Shared.Controllers.Cards.Instances;
using static Evrovo.Xamarin.Shared.Controllers.Cases.Instances;
using static Evrovo.Xamarin.Shared.Controllers.Instances;
using Evrovo.Xamarin.Shared.Controllers.Interfaces.Cards;
using static Evrovo.Xamarin.Shared.Controls.Cases.FormElement;
using static Evrovo.Xamarin.Shared.Controls.DocumentViewer;
using static Evrovo.Xamarin.Shared.Controls.MoreButton;
using Evrovo.Xamarin.Shared.DTO.Response;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.Dependencies;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Evrovo.Xamarin.Shared.ViewModels.Cases;
using Evrovo.Xamarin.Shared.Views.Cards;
using Evrovo.Xamarin.Shared.Views.Cases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Cards
{
    /// <summary>
    /// This view model drives one card screen. It loads the card, its card file and related items
    /// once, then handles navigation to linked cards, documents, forms and links.
    /// </summary>
    public class CardInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// This starts as true, so the open commands stay disabled until the first load finishes.
        /// </summary>
        private bool _isBusy = true;
        private int _cardID;
        private string _displayName;

        /// <summary>
        /// Instance of the card info view model
        /// </summary>
        /// <param name="cardID">Card ID</param>
        /// <param name="translations">Translations needed by the view and child views. This must include the interfaces ICardInfoTranslations, FillOutFieldViewModel.IFilloutFieldTranslations and ThankYouViewModel.IThankYouTranslations</param>
        public CardInfoViewModel(int cardID, ICardInfoTranslations translations)
        {
            // The commands are created before the fields are set. They wrap async methods, so an
            // exception is not returned to the caller of Execute.
            this.GoBackCommand = new Command(async() => await this.GoBackAsync());
            this.AppearingCommand = new Command(async() => await this.InitAsync());
            // The tap parameter must be a RelatedDocument, or the cast throws.
            this.OpenDocumentCommand = new Command(async (param) => await this.OpenDocumentAsync((RelatedDocument)param), param => !this.IsBusy);
            this.OpenQuestionListCommand = new Command(async (param) => await this.OpenQuestonListAsync((RelatedQuestionList)param), param => !this.IsBusy);
            // The parameter is the bound RelatedMobileFormValue, and only its FormID is passed on.
            this.OpenMobileFormCommand = new Command(async (param) => await this.OpenMobileFormAsync(((RelatedMobileFormValue)param).FormID), param => !this.IsBusy);
            this.SetGPSLocationCommand = new Command(async () => await this.SetGPSLocationAsync());
            this.WriteNfcTagCommand = new Command(async () => await this.WriteNfcTagAsync());

            this._cardID = cardID;
            this._translations = translations;
        }

        /// <summary>
        /// These start as empty arrays so that bindings and GenerateRelatedMobileForms have
        /// something to read before loading.
        /// </summary>
        private CardInfoViewModel.RelatedQuestionList[] _relatedQuestionLists = new RelatedQuestionList[0];
        private MobileForm[] _mobileForms = new MobileForm[] { };

        /// <summary>
        /// Navigates back
        /// </summary>
        public Command GoBackCommand { get; }

        /// <summary>
        /// Called when the view appears
        /// </summary>
        public Command AppearingCommand { get; }

        /// <summary>
        /// Open a related document
        /// </summary>
        public Command OpenDocumentCommand { get; }

        /// <summary>
        /// Opens a related question list
        /// </summary>
        public Command OpenQuestionListCommand { get; }

        /// <summary>
        /// Opens a mobile form tied to this card file
        /// </summary>
        public Command OpenMobileFormCommand { get; }

        /// <summary>
        /// Translations required by this and child views
        /// </summary>
        public ICardInfoTranslations Translations
        {
            get => _translations;
            set
            {
                _translations = value;
                NotifyPropertyChanged(nameof(Translations));
            }
        }

        /// <summary>
        /// Sets the GPS locaiton
        /// </summary>
        public Command SetGPSLocationCommand { get; }

        /// <summary>
        /// Writes to an NFC tag
        /// </summary>
        public Command WriteNfcTagCommand { get; }


        private MoreOption[] _moreOptions = null;

        /// <summary>
        /// Options for the more button
        /// </summary>
        public MoreOption[] CardMoreOptions
        {
            get
            {
                // The options list is built once, on the first read after CardFile holds a manage
                // permission, and then reused. Later changes to NFC status or feature flags are
                // not picked up while this view model lives.
                if (this._moreOptions != null)
                {
                    //Was already determined, return it
                    return this._moreOptions;
                }

                // Only managers get options. Without a card file or without manage permission, a
                // new empty array is returned each time and nothing is cached, so a later CardFile
                // assignment can still produce options.
                if (this.CardFile != null && this.CardFile.permission_type == CardFile.card_file_permission.manage)
                {
                    //Can manage card
                    var options = new List<MoreOption>();

                    if (this.CardFile.gps_location_enabled && General.IsFeatureEnabled(General.Features.SetCardLocationData))
                    {
                        options.Add(new MoreOption()
                        {
                            Text = this.Translations.SetGPSLocation,
                            Command = this.SetGPSLocationCommand
                        });
                    }

                    if (this.CardFile.nfc_code_enabled)
                    {
                        //Need to decide whether tag writing or reading
                        var nfcDependency = DependencyFactory.GetDependency<INfc>();
                        // When no INfc dependency is registered on this platform, the NFC option
                        // is left out and no error is raised.
                        if (nfcDependency != null)
                        {
                            var nfcStatus = nfcDependency.GetNFCStatus();
                            // NfcStatus is a flag set. Writing needs the Enabled flag and must not
                            // have the WriteUnsupported flag. A device with NFC switched off gets
                            // no write option even when the hardware could write.
                            if (nfcStatus.HasFlag(NfcStatus.Enabled) && !nfcStatus.HasFlag(NfcStatus.WriteUnsupported))
                            {
                                //Can write tags
                                options.Add(new MoreOption()
                                {
                                    Text = this.Translations.WriteNfcTag,
                                    Command = this.WriteNfcTagCommand
                                });
                            }
                        }
                    }

                    this._moreOptions = options.ToArray();
                    return this._moreOptions;
                }

                //No options available
                return new MoreOption[0];
            }
        }

        /// <summary>
        /// Writes an NFC tag for this card
        /// </summary>
        /// <returns>Task for completion</returns>
        public async Task WriteNfcTagAsync()
        {
            var parameter = new Dictionary<string, object>();
            // The modal page gets the card and the shared translations by key. The keys must match
            // what the target page reads.
            parameter.Add("Card", this.Card);
            parameter.Add("Translations", this.Translations);

            await this.NavigationService.PushModalAsync(typeof(WriteNfcTag), parameter, null);
        }

        /// <summary>
        /// Opens the view to set the GPS location of this card
        /// </summary>
        /// <returns>Task for completion</returns>
        public async Task SetGPSLocationAsync()
        {
            var parameter = new Dictionary<string, object>();
            parameter.Add("Card", this.Card);
            parameter.Add("Translations", this.Translations);

            await this.NavigationService.PushModalAsync(typeof(SetGPSLocation), parameter, null);
        }

        private Card _card;

        /// <summary>
        /// Card that is open
        /// </summary>
        public Card Card
        {
            get => _card;
            set
            {
                _card = value;
                NotifyPropertyChanged(nameof(Card));
            }
        }

        private CardFile _cardFile;

        /// <summary>
        /// Card File that contains the card
        /// </summary>
        public CardFile CardFile
        {
            get => _cardFile;
            set
            {
                _cardFile = value;
                NotifyPropertyChanged(nameof(CardFile));
                // CardMoreOptions depends on CardFile, so the more button is told to read it
                // again. The first read that finds a manage permission is then cached.
                NotifyPropertyChanged(nameof(CardMoreOptions));
            }
        }

        /// <summary>
        /// Mobile forms related to this card
        /// </summary>
        public MobileForm[] MobileForm
        {
            get => this._mobileForms;
            set
            {
                this._mobileForms = value;
                NotifyPropertyChanged(nameof(MobileForm));
            }
        }

        private string _cardImageBase64;

        /// <summary>
        /// Gets the base64 string of the card image. Will return empty string if null or undefined
        /// </summary>
        public string CardImageBase64
        {
            // A null image is turned into an empty string, so bindings and CardImagePresent never
            // see null.
            get => this._cardImageBase64 ?? "";
            set
            {
                this._cardImageBase64 = value;
                NotifyPropertyChanged(nameof(CardImageBase64));
                // CardImagePresent is computed from CardImageBase64, so it is raised here as well.
                // Without this the image area would not update.
                NotifyPropertyChanged(nameof(CardImagePresent));
            }
        }

        /// <summary>
        /// Gets whether ot not a card image is present
        /// </summary>
        public bool CardImagePresent => !string.IsNullOrWhiteSpace(this.CardImageBase64);

        private RelatedDocument[] _relatedDocuments;

        /// <summary>
        /// Gets a list of related documents
        /// </summary>
        public RelatedDocument[] RelatedDocuments
        {
            get => this._relatedDocuments;
            set
            {
                this._relatedDocuments = value;
                NotifyPropertyChanged(nameof(RelatedDocuments));
            }
        }

        /// <summary>
        /// Gets a list of related question lists
        /// </summary>
        public RelatedQuestionList[] RelatedQuestionLists
        {
            get => this._relatedQuestionLists;
            set
            {
                this._relatedQuestionLists = value;
                NotifyPropertyChanged(nameof(RelatedQuestionLists));
            }
        }

        private bool _isInitialized = false;

        /// <summary>
        /// True while data is loading or an action is in progress
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                this._isBusy = value;
                NotifyPropertyChanged(nameof(IsBusy));

                // Only OpenDocumentCommand has its CanExecute refreshed here. The other commands
                // that check IsBusy are evaluated by the Command only when asked.
                this.OpenDocumentCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Related mobile forms to display to the user
        /// </summary>
        public RelatedMobileFormValue[] RelatedMobileFormsValues
        {
            get => _relatedMobileFormsValues;
            set
            {
                _relatedMobileFormsValues = value;
                NotifyPropertyChanged(nameof(RelatedMobileFormsValues));
            }
        }

        /// <summary>
        /// Gets the display name of the card
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set
            {
                _displayName = value;
                NotifyPropertyChanged(nameof(DisplayName));
            }
        }

        private ICardInfoTranslations _translations;
        private RelatedMobileFormValue[] _relatedMobileFormsValues;

        private DTO.Response.Envelope<DTO.Response.Cards.CardDocument[]> _relatedDocumentsEnvelope;
        private DTO.Response.Envelope<CardQuestionList[]> _relatedQuestionListsEnvelope;

        /// <summary>
        /// Value name and field name pair
        /// </summary>
        public class CardValue
        {
            /// <summary>
            /// Name of the card value
            /// </summary>
            public string FieldName { get; set; }

            /// <summary>
            /// Values associated with this field
            /// </summary>
            public FieldValue[] Values { get; set; }

            /// <summary>
            /// Gets or sets whether or not the value is HTML
            /// </summary>
            public bool IsHtml { get; set; }

            /// <summary>
            /// Gets the HTML Value
            /// </summary>
            public string HtmlValue => IsHtml ? this.Values[0].Name : null;
        }

        /// <summary>
        /// Individual field value
        /// </summary>
        public class FieldValue
        {
            /// <summary>
            /// Name of the related value
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Display type of the field
            /// </summary>
            public int Type { get; set; }

            /// <summary>
            /// Command to tap on the value, if taping is enabled
            /// </summary>
            public Command TapCommand { get; set; } = null;
        }

        /// <summary>
        /// Related document that can be open
        /// </summary>
        public class RelatedDocument
        {
            /// <summary>
            /// Title of the documetn
            /// </summary>
            public string Title { get; set; }

            /// <summary>
            /// ID of the document
            /// </summary>
            public string DocumentID { get; set; }

            /// <summary>
            /// Type of document
            /// </summary>
            public SystemDocumentType DocumentType { get; set; }

            /// <summary>
            /// System document types
            /// </summary>
            public enum SystemDocumentType
            {
                /// <summary>
                /// Free web form document
                /// </summary>
                FreeWebDocument = 1,

                /// <summary>
                /// Word document
                /// </summary>
                WordDocument = 2,

                /// <summary>
                /// Excel document
                /// </summary>
                ExcelDocument = 3,

                /// <summary>
                /// Powerpoint document
                /// </summary>
                PowerPointDocument = 4,

                /// <summary>
                /// PDF document
                /// </summary>
                PDFDocument = 5,

                /// <summary>
                /// In error state
                /// </summary>
                UnknownDocument = 6,

                /// <summary>
                /// BFA9 Process document
                /// </summary>
                Process = 7,

                /// <summary>
                /// BFA9 Objective Matrix document
                /// </summary>
                ObjectiveMatrix = 8,

                /// <summary>
                /// Process Manager Archive document
                /// </summary>
                ProcessManagerArchiveZip = 9,

                /// <summary>
                /// Web share
                /// </summary>
                WebShare = 10,

                /// <summary>
                /// Interactive document
                /// </summary>
                InteractiveDocument = 11
            };
        }

        /// <summary>
        /// Related mobile form
        /// </summary>
        public class RelatedMobileFormValue
        {
            /// <summary>
            /// Form title
            /// </summary>
            public string Title { get; set; }

            /// <summary>
            /// Form ID
            /// </summary>
            public int FormID { get; set; }
        }

        /// <summary>
        /// Related question list
        /// </summary>
        public class RelatedQuestionList
        {
            /// <summary>
            /// Title of the question list
            /// </summary>
            public string Title { get; set; }

            /// <summary>
            /// URL to use
            /// </summary>
            public string QuestionListUrl { get; set; }
        }

        /// <summary>
        /// Generates a list of the card values
        /// </summary>
        /// <returns>Generated card values</returns>
        public CardValue[] GenerateCardValues()
        {
            if (this.Card == null && this.CardFile == null)
                return new CardValue[0];

            var cardValues = new List<CardValue>();


            // This maps field_id to field_type from the card file definition. It relies on
            // CardFile being set and on field IDs being unique, because ToDictionary throws on a
            // duplicate key.
            var fieldTypes = this.CardFile.fields.ToDictionary(i => i.field_id, i => i.field_type);
            foreach (var field in this.Card.fields)
            {
                var cardValue = new CardValue()
                {
                    FieldName = field.name
                };

                var values = new List<FieldValue>();

                // A card field whose ID is missing from the card file definition is shown as plain
                // text.
                var fieldType = fieldTypes.ContainsKey(field.field_id) ? fieldTypes[field.field_id] : FieldType.text;

                switch (fieldType)
                {
                    case FieldType.cards:
                        //Ref field
                        for (var i = 0; i < field.values.Length; i++)
                        {
                            // For reference fields the value id holds the target card ID as an
                            // integer. A non-numeric id makes int.Parse throw.
                            var cardID = int.Parse(field.values[i].id);
                            values.Add(new FieldValue()
                            {
                                Name = field.values[i].value.ToString(),
                                Type = (int)PseudoControlTypes.CardReference,
                                TapCommand = new Command(async () => await this.OpenCardAsync(cardID), () => !this.IsBusy)
                            });
                        }
                        break;
                    case FieldType.attachments:
                        //Attachments
                        for (var i = 0; i < field.values.Length; i++)
                        {
                            // For attachment fields the value id must be a GUID string. The Guid
                            // constructor throws on any other format.
                            var attachmentID = new Guid(field.values[i].id);
                            values.Add(new FieldValue()
                            {
                                Name = field.values[i].value.ToString(),
                                Type = (int)PseudoControlTypes.Attachment,
                                TapCommand = new Command(async () => await this.DownloadAttachmentAsync(attachmentID), () => !this.IsBusy)
                            });
                        }
                        break;
                    case FieldType.hyperlinks:
                    // Boolean values share the hyperlink display type, and their text comes from
                    // description rather than value. Only real hyperlinks get a tap action, added
                    // below.
                    case FieldType.boolean:
                        for (var i = 0; i < field.values.Length; i++)
                        {
                            var fieldValue = field.values[i];
                            values.Add(new FieldValue()
                            {
                                Name = fieldValue.description,
                                Type = (int)PseudoControlTypes.Hyperlink,
                            });

                            //Need to add tap action?
                            if (fieldType == FieldType.hyperlinks)
                            {
                                var hyperlinkID = new Guid(fieldValue.id);
                                // The tap action is attached to the item just added, which is the
                                // last entry in the list.
                                values[values.Count - 1].TapCommand = new Command(async () => await this.OpenHyperlinkAsync(hyperlinkID));
                            }
                        }
                        break;
                    case FieldType.text:
                    case FieldType.formatted_text:
                    case FieldType.numeric:
                    case FieldType.list:
                    case FieldType.date:
                    case FieldType.email_address:
                    case FieldType.position:
                    case FieldType.user:
                        //Add the value
                        var filteredValues =
                            field.values.Select(v => (v.value ?? "").ToString()).ToArray();

                        for (var i = 0; i < filteredValues.Length; i++)
                        {
                            values.Add(new FieldValue()
                            {
                                Name = filteredValues[i]
                            });

                            //Is the value RTF?
                            if (fieldType == FieldType.formatted_text)
                            {
                                // Formatted text marks the whole field as HTML. HtmlValue then
                                // shows only the first value.
                                cardValue.IsHtml = true;
                            }
                        }
                        break;
                }

                //Add the values to the values list
                cardValue.Values = values.ToArray();
                cardValues.Add(cardValue);
            }

            return cardValues.ToArray();
        }

        /// <summary>
        /// Generates a list of the related documents
        /// </summary>
        /// <returns>Generates a list of the related documents</returns>
        public RelatedDocument[] GenerateRelatedDocuments()
        {
            List<RelatedDocument> documents = new List<RelatedDocument>();

            // This is only called after the envelope has been checked for null. The data array
            // inside it is assumed to be present.
            foreach (var doc in this._relatedDocumentsEnvelope.data)
            {
                var relatedDoc = new RelatedDocument()
                {
                    DocumentID = doc.document_id,
                    DocumentType = (RelatedDocument.SystemDocumentType)doc.document_type_id,
                    Title = doc.title
                };
                documents.Add(relatedDoc);
            }

            return documents.ToArray();
        }

        /// <summary>
        /// Generates a list of the related question lists
        /// </summary>
        /// <returns>Generates a list of the question lists</returns>
        public RelatedQuestionList[] GenerateRelatedQuestionLists()
        {
            List<RelatedQuestionList> qList = new List<RelatedQuestionList>();

            foreach (var q in this._relatedQuestionListsEnvelope.data)
            {
                var question = new RelatedQuestionList()
                {
                    Title = q.name,
                    QuestionListUrl = q.fill_out_url
                };
                qList.Add(question);
            }

            return qList.ToArray();
        }

        /// <summary>
        /// Generates a list of the related mobile forms
        /// </summary>
        /// <returns>List of related mobile forms</returns>
        public RelatedMobileFormValue[] GenerateRelatedMobileForms()
        {
            var relatedForms = new List<RelatedMobileFormValue>();
            foreach (var form in this._mobileForms)
            {
                relatedForms.Add(new RelatedMobileFormValue()
                {
                    FormID = form.form_id,
                    Title = form.title
                });
            }
            return relatedForms.ToArray();
        }

        /// <summary>
        /// Opens the related document
        /// </summary>
        /// <param name="document">Related document to open</param>
        /// <returns>Task for completion</returns>
        public async Task OpenDocumentAsync(RelatedDocument document)
        {
            // Process and ObjectiveMatrix documents cannot be opened in the app, so the user gets
            // an alert instead. All other types, including UnknownDocument, go to the viewer.
            if (document.DocumentType != RelatedDocument.SystemDocumentType.ObjectiveMatrix &&
                document.DocumentType != RelatedDocument.SystemDocumentType.Process)
            {
                // DocumentID must be a GUID string here, or the Guid constructor throws.
                await OpenDocumentAsync(new Guid(document.DocumentID));
            }
            else
            {
                await General.DisplayAlertAsync(this.Translations.unsupportedDocumentTypeTitle, this.Translations.unsupportedDocumentTypeDescription, "Ok");
            }
        }

        /// <summary>
        /// Opens the related question list
        /// </summary>
        /// <param name="questionList">Question list to open</param>
        /// <returns>Task for completion</returns>
        public async Task OpenQuestonListAsync(RelatedQuestionList questionList)
        {
            //Add the card ID
            var url = questionList.QuestionListUrl;
            // The card ID is added as objectid, and AddUrlSeperator picks the joining character.
            // For example, a URL with no query string and card 42 would end in objectid=42.
            url = General.AddUrlSeperator(url) + "objectid=" + this.Card.card_id;

            //Skip corrective actions?
            if (!General.IsFeatureEnabled(General.Features.QuestionListCorrectiveActions))
            {
                // When corrective actions are disabled, skipcorrectiveactions=1 is added after
                // objectid.
                url = General.AddUrlSeperator(url) + "skipcorrectiveactions=1";
            }

            await General.OpenViaWebAsync(url);
        }

        /// <summary>
        /// Opens a mobile form
        /// </summary>
        /// <param name="formID">Form ID to open</param>
        /// <returns>Task for completion</returns>
        public async Task OpenMobileFormAsync(int formID)
        {
            try
            {
                this.IsBusy = true;

                // The shared form state is cleared before pushing so that the new form starts
                // empty. It then opens at field index 0.
                FormFiller.ClearForm();

                var parameter = new Dictionary<string, object>();
                parameter.Add("Card", this.Card);
                parameter.Add("FormID", formID);
                // The form filler starts at its first field.
                parameter.Add("FieldIndex", 0);
                parameter.Add("Translations", this.Translations);

                await this.NavigationService.PushAsync(typeof(FillOutField), parameter);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the document viewer for a card
        /// </summary>
        /// <param name="documentID">Document to open</param>
        /// <param name="bookmarkID">Optional bookmark ID to navigate to</param>
        /// <param name="paragraphID">Optional paragraph ID to navigate to</param>
        /// <returns>Task for completion</returns>
        public async Task OpenDocumentAsync(Guid documentID, string bookmarkID = null, int? paragraphID = null)
        {
            try
            {
                this.IsBusy = true;

                var parameters = new Dictionary<string, object>();
                parameters.Add("DocumentID", documentID);
                parameters.Add("Translations", this.Translations);
                // The card ID lets the document viewer relate the document back to this card.
                parameters.Add("CardID", this.Card.card_id);

                // A blank bookmark is left out, so the viewer does not get an empty bookmark key.
                if (!string.IsNullOrWhiteSpace(bookmarkID))
                    parameters.Add("BookmarkID", bookmarkID);

                // Only a positive paragraph ID is passed on. Null or zero means no paragraph
                // target.
                if (paragraphID != null && paragraphID.Value > 0)
                {
                    parameters.Add("ParagraphID", paragraphID);
                }

                await this.NavigationService.PushAsync(typeof(Views.Cards.CardDocument), parameters);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Navigates back to the previous view
        /// </summary>
        /// <returns>Task for completion</returns>
        public async Task GoBackAsync()
        {
            await this.NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Initializes the view model
        /// </summary>
        /// <returns>Task for completion</returns>
        public async Task InitAsync()
        {
            // Loading happens only once. The appearing event fires again on return from child
            // pages, and without this flag it would refetch. The flag is set only when loading
            // ends without an exception, so a failed load is retried the next time the view
            // appears.
            if (!this._isInitialized)
            {
                this.IsBusy = true;

                try
                {
                    // The first fetch leaves out attachment data to keep the load light.
                    // Attachments are fetched only when one is tapped.
                    var fetchResult = await CardController.GetCardAsync(this._cardID, true, false);
                    if (fetchResult != null && fetchResult.CardFound)
                    {
                        this.Card = fetchResult.Card;
                        // The card file is needed before the field values can be built, because it
                        // supplies the field types.
                        this.CardFile = await CardFileController.GetCardFileAsync(this.Card.card_file_id);
                        _relatedDocumentsEnvelope = await DocumentController.GetDocumentsFromCardAsync(this._cardID, false);

                        // Question lists and mobile forms are fetched only when their features are
                        // on. Otherwise the envelope stays null and the form array stays empty,
                        // and those sections are not filled.
                        if (General.IsFeatureEnabled(General.Features.RelatedQuestionLists))
                        {
                            _relatedQuestionListsEnvelope = await QuestionListController.GetQuestionListsFromCardAsync(this._cardID, false);
                        }

                        if (General.IsFeatureEnabled(General.Features.RelatedMobileForms))
                        {
                            _mobileForms = await MobileFormController.GetMobileFormsFromCardFileAsync(this.Card.card_file_id, false);
                        }
                    }


                    // Field values, name and image are shown only when the card file was loaded. A
                    // card that was not found leaves them unset.
                    if (this.CardFile != null)
                    {
                        //Generate the card values
                        this.CardValues = this.GenerateCardValues();
                        this.DisplayName = this.Card.display_name;

                        //Get the image (if any)
                        this.CardImageBase64 = this.Card.image_base64;
                    }


                    //Was anything returned?
                    if (this._relatedDocumentsEnvelope != null)
                    {
                        this.RelatedDocuments = this.GenerateRelatedDocuments();
                    }
                    if (this._relatedQuestionListsEnvelope != null)
                    {
                        this.RelatedQuestionLists = this.GenerateRelatedQuestionLists();
                    }
                    // _mobileForms starts as an empty array, so this branch runs even when the
                    // feature is off and gives an empty list. A null result from the controller
                    // skips it.
                    if (this._mobileForms != null)
                    {
                        this.RelatedMobileFormsValues = this.GenerateRelatedMobileForms();
                    }
                }
                finally
                {
                    // IsBusy is reset in finally, so a failed fetch does not leave the commands
                    // disabled.
                    this.IsBusy = false;
                }

                this._isInitialized = true;
            }
        }

        private CardValue[] _cardValues;

        /// <summary>
        /// Card values
        /// </summary>
        public CardValue[] CardValues
        {
            get => _cardValues;
            set
            {
                _cardValues = value;
                NotifyPropertyChanged(nameof(CardValues));
            }
        }

        /// <summary>
        /// Opens a card by the ID
        /// </summary>
        /// <param name="cardID">Card ID</param>
        /// <returns>Task for completion</returns>
        public async Task OpenCardAsync(int cardID)
        {
            try
            {
                this.IsBusy = true;

                var parameter = new Dictionary<string, object>();
                parameter.Add("CardID", cardID);
                parameter.Add("Translations", Translations);

                // A linked card opens a new card page with its own view model and the same
                // translations.
                await this.NavigationService.PushAsync(typeof(CardInfo), parameter);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Downloads an attachment for this card
        /// </summary>
        /// <param name="attachmentID">Attachment ID to download</param>
        /// <returns>Task for completion</returns>
        public async Task DownloadAttachmentAsync(Guid attachmentID)
        {
            try
            {
                this.IsBusy = true;

                //Re-Fetch the card with attachment data
                var fetchResult = await CardController.GetCardAsync(this._cardID, true, true);

                if (fetchResult != null && fetchResult.CardFound)
                {
                    //Was found
                    this.Card = fetchResult.Card;

                    //Get the attachment
                    var attachment = (from f in (from f in Card.fields where f.attachments != null select f).ToArray()
                                      from a in f.attachments
                                      where a.attachment_id == attachmentID
                                      select a).FirstOrDefault();
                    // The attachment content arrives as base64 and is decoded into memory before
                    // it is handed to the platform document viewer.
                    var fileStream = new System.IO.MemoryStream(Convert.FromBase64String(attachment.base64));
                    await DependencyFactory.GetDependency<IDocumentViewer>().ShowDocumentFile(fileStream, attachment.name, attachment.mimetype, General.AppName.Replace(" ", string.Empty));
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Opens a hyperlink
        /// </summary>
        /// <param name="linkID">Hyperlink ogject</param>
        /// <returns>Task for completion</returns>
        public async Task OpenHyperlinkAsync(Guid linkID)
        {
            try
            {
                this.IsBusy = true;

                // These are the target types this screen can handle. They are passed to the
                // validation so that other types can be reported there.
                var targetTypes = new string[]{ "Global.WebPage",
                        "iDocument.Document", "iData.Object" };
                var validateStatus = await General.ValidateHyperlinkAsync(linkID, this.Translations, targetTypes);

                // Targets are handled in a fixed order: web page, document, card, then any other
                // type opened through the web when validation allows it.
                if (validateStatus.CanOpen)
                {
                    //Open the link
                    if (validateStatus.HyperlinkInfo.target_type == "Global.WebPage")
                    {
                        //Web page
                        NavigationService.OpenUri(new Uri(validateStatus.HyperlinkInfo.target_url));
                    }
                    else if (validateStatus.HyperlinkInfo.target_type == "iDocument.Document")
                    {
                        //Document
                        await this.OpenDocumentAsync(new Guid(validateStatus.HyperlinkInfo.target_id),
                            validateStatus.HyperlinkInfo.target_bookmark_id,
                            validateStatus.HyperlinkInfo.target_paragraph_id);
                    }
                    else if (validateStatus.HyperlinkInfo.target_type == "iData.Object")
                    {
                        //Card
                        if (int.TryParse(validateStatus.HyperlinkInfo.target_id, out var id))
                            await this.OpenCardAsync(id);
                    }
                    else if (validateStatus.OpenViaWeb)
                    {
                        //Specific hyperlink
                        await General.OpenViaWebAsync(General.AddHyperlinkParameter(validateStatus.HyperlinkInfo, this.Card.card_id));
                    }
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Card Info View Model Translations
        /// </summary>
        public interface ICardInfoTranslations : 
            General.IFollowHyperlinkTranslations, 
            FillOutFieldViewModel.IFilloutFieldTranslations, 
            ThankYouViewModel.IThankYouTranslations, 
            IFormElementTranslations, 
            AnnotatePhotoViewModel.IAnnotatePhotoTranslations, 
            IScanMethodsTranslations, 
            ICardDocumentTranslations, 
            IDocumentViewerTranslations, 
            Evrovo.Xamarin.Shared.Controls.IHybridWebViewTranslations,
            SetGPSLocationViewModel.ISetGPSLocationTranslations,
            WriteNfcTagViewModel.IWriteNfcTagTranslations
        {
            /// <summary>
            /// Gets a translation for "Documents"
            /// </summary>
            string cardDocuments { get; }

            /// <summary>
            /// Gets a translation for "Mobile Forms"
            /// </summary>
            string cardMobileForms { get; }

            /// <summary>
            /// Gets a translation for "Properties:"
            /// </summary>
            string cardProperties { get; }

            /// <summary>
            /// Gets a translation for "Questions Lists"
            /// </summary>
            string cardQuestionLists { get; }

            /// <summary>
            /// Gets a translation for "Unsupported Document Type"
            /// </summary>
            string unsupportedDocumentTypeTitle { get; }

            /// <summary>
            /// Gets a translation for "Mobile app does not support opening the request document type. Attempt viewing this item from the full website"
            /// </summary>
            string unsupportedDocumentTypeDescription { get; }

        }
    }
}
