/*
 * Gathers the localized strings used by the shared card, case, scanner, form, hyperlink and
 * document screens into one class, so a single instance can be handed to any of them. Each
 * property forwards to a member of AppResources and reads it on every access, so nothing is cached
 * here. Most property names match their resource. Several rename it, drop a prefix or change case,
 * and one reuses another property instead of a resource.
 */
using Evrovo.Xamarin.Shared;
using Evrovo.Xamarin.Shared.Controls;
using static Evrovo.Xamarin.Shared.Controls.Cases.FormElement;
using static Evrovo.Xamarin.Shared.Controls.DocumentViewer;
using Evrovo.Xamarin.Shared.ViewModels.Cards;
using Evrovo.Xamarin.Shared.ViewModels.Cases;
using ralriNia.Languages;

namespace ralriNia.Translations
{
    /// <summary>
    /// Implements thirteen translation interfaces at once. A property whose name matches a member
    /// in more than one of them serves each such member, so renaming a property can affect several
    /// interfaces together.
    /// </summary>
    public class AllTranslations : Evrovo.Xamarin.Shared.Controls.CardScannerViewModel.ICardScannerTranslations, Evrovo.Xamarin.Shared.ViewModels.Cards.CardInfoViewModel.ICardInfoTranslations, Evrovo.Xamarin.Shared.General.IFollowHyperlinkTranslations, Evrovo.Xamarin.Shared.ViewModels.Cases.FillOutFieldViewModel.IFilloutFieldTranslations, Evrovo.Xamarin.Shared.ViewModels.Cases.ThankYouViewModel.IThankYouTranslations, IFormElementTranslations,
        Evrovo.Xamarin.Shared.ViewModels.Cases.AnnotatePhotoViewModel.IAnnotatePhotoTranslations, Evrovo.Xamarin.Shared.IScanMethodsTranslations, ICardDocumentTranslations, IDocumentViewerTranslations, IHybridWebViewTranslations, Evrovo.Xamarin.Shared.ViewModels.Cards.SetGPSLocationViewModel.ISetGPSLocationTranslations, Evrovo.Xamarin.Shared.ViewModels.Cards.WriteNfcTagViewModel.IWriteNfcTagTranslations
    {
        public string QRScannerTitle => AppResources.QRScannerTitle;

        public string NFCScannerTitle => AppResources.NFCScannerTitle;

        /// <summary>
        /// Property and resource differ in case here (locationScannerTitle). The right side must
        /// match the resource member exactly, and the left side the interface member.
        /// </summary>
        public string LocationScannerTitle => AppResources.locationScannerTitle;

        public string ScanQRCode => AppResources.scanQRCode;

        public string ScanQRCodeInvalid => AppResources.scanQRCodeInvalid;

        public string TapNFCTag => AppResources.tapNFCTag;

        public string NFCDisabledWarning => AppResources.NFCDisabledWarning;

        public string NFCDisabledWarningTitle => AppResources.NFCDisabledWarningTitle;

        public string ScanNFCTagInvalid => AppResources.scanNFCTagInvalid;

        public string Meter => AppResources.Meter;

        /// <summary>
        /// C# matches implicit interface members by exact, case-sensitive name, so the lower-case
        /// spelling of properties such as cardDocuments cannot be changed here alone.
        /// </summary>
        public string cardDocuments => AppResources.cardDocuments;

        public string cardMobileForms => AppResources.cardMobileForms;

        public string cardProperties => AppResources.cardProperties;

        public string SearchListHeader => AppResources.searchListHeader;

        public string SearchInCardFile => AppResources.SearchInCardFile;

        public string Search => AppResources.Search;

        public string SearchTip => AppResources.SearchTip;

        /// <summary>
        /// Singular property name, plural resource key SearchNoResults.
        /// </summary>
        public string SearchNoResult => AppResources.SearchNoResults;

        public string Ok => AppResources.Ok;

        /// <summary>
        /// Word order differs between the two sides: UnSupportedHyperlinkTargetTitle reads
        /// HyperlinkTargetUnSupportedTitle.
        /// </summary>
        public string UnSupportedHyperlinkTargetTitle => AppResources.HyperlinkTargetUnSupportedTitle;

        public string OfflineUnSupportedHyperlinkTarget => AppResources.OfflineUnSupportedHyperlinkTarget;

        public string UnSupportedHyperlinkTargetDescription => AppResources.UnSupportedHyperlinkTargetDescription;

        public string HyperlinkTargetUnavailableTitle => AppResources.HyperlinkTargetUnavailableTitle;

        public string HyperlinkTargetUnavailableDescription => AppResources.HyperlinkTargetUnavailableDescription;

        public string Cancel => AppResources.Cancel;

        public string ConfirmCancelForm => AppResources.ConfirmCancelForm;

        public string Yes => AppResources.Yes;

        public string No => AppResources.No;

        public string PreviousButton => AppResources.PreviousButton;

        public string NextButton => AppResources.NextButton;

        public string SendFormButton => AppResources.SendFormButton;

        public string PopupTitle_Explanation => AppResources.PopupTitle_Explanation;

        public string RequiredField => AppResources.RequiredField;

        public string CaseSavedOffline => AppResources.CaseSavedOffline;

        public string CaseCompleted => AppResources.CaseCompleted;

        public string CaseSavedOfflineAddition => AppResources.CaseSavedOfflineAddition;

        public string NameLabel => AppResources.NameLabel;

        public string TimeLabel => AppResources.TimeLabel;

        public string CaseLabel => AppResources.CaseLabel;

        /// <summary>
        /// The HierarchicalList_ prefix exists only on the property side; the resources are the
        /// shorter PopupTitle_SelectedItems and PopupTite_Hierarchy.
        /// </summary>
        public string HierarchicalList_PopupTitle_SelectedItems => AppResources.PopupTitle_SelectedItems;

        public string HierarchicalList_PopupTite_Hierarchy => AppResources.PopupTite_Hierarchy;

        public string Lists_NearbyHeaderText => AppResources.NearbyHeaderText;

        /// <summary>
        /// List_Other reads the general Other resource, so every use of that resource shows the
        /// same text.
        /// </summary>
        public string List_Other => AppResources.Other;

        public string NumericError_InvalidTextInput => AppResources.NumericError_InvalidTextInput;

        public string NumericError_IntegerBetween => AppResources.NumericError_IntegerBetween;

        public string NumericError_IntegerLargerThan => AppResources.NumericError_IntegerLargerThan;

        public string NumericError_IntegerSmallerThan => AppResources.NumericError_IntegerSmallerThan;

        public string NumericError_IntegersOnly => AppResources.NumericError_IntegersOnly;

        public string NumericError_Between => AppResources.NumericError_Between;

        public string NumericError_LargerThan => AppResources.NumericError_LargerThan;

        public string NumericError_SmallerThan => AppResources.NumericError_SmallerThan;

        public string EmailError_InvalidTextInput => AppResources.EmailError_InvalidTextInput;

        public string HierarchicalList_RootLevel => AppResources.RootLevel;

        /// <summary>
        /// The Attachment, Date, Time, Text, Annotate and Color properties below drop their prefix
        /// when naming the resource; for example, Color_Green reads Green.
        /// </summary>
        public string Attachment_TakePhotoButtonText => AppResources.TakePhotoButtonText;

        public string Attachment_PickPhotoButtonText => AppResources.PickPhotoButtonText;

        public string Attachent_AddPhotoLabelText => AppResources.AddPhotoLabelText;

        public string Date_DatePlaceholder => AppResources.DatePlaceholder;

        public string Time_TimePlaceholder => AppResources.TimePlaceholder;

        public string Text_QuestionPlaceholder => AppResources.textQuestionPlaceholder;

        public string Delete => AppResources.Delete;

        public string Back => AppResources.Back;

        public string Annotate_ClearAnnotationButtonText => AppResources.ClearAnnotationButtonText;

        public string Annotate_LineColorButtonText => AppResources.LineColorButtonText;

        public string Annotate_DoneAnnotatingButtonText => AppResources.DoneAnnotatingButtonText;

        public string Color_Green => AppResources.Green;

        public string Color_Yellow => AppResources.Yellow;

        public string Color_Red => AppResources.Red;

        public string Color_Blue => AppResources.Blue;

        public string Color_Orange => AppResources.Orange;

        public string Color_Purple => AppResources.Purple;

        public string Color_Black => AppResources.Black;

        public string Color_White => AppResources.White;

        public string MediaItemNotFound => AppResources.MediaItemNotFound;

        public string SetGPSLocation => AppResources.SetGPSLocation;

        public string GPSLocationSuccessfullySet => AppResources.GPSLocationSuccessfullySet;

        public string ConfirmLocation => AppResources.ConfirmLocation;

        public string SetGPSLocation_Explanation => AppResources.SetGPSLocation_Explanation;

        public string LocationDisabledTitle => AppResources.LocationDisabledTitle;

        public string LocationDisabledDescription => AppResources.LocationDisabledDescription;

        /// <summary>
        /// Reads the lower-case settings resource, the same one HamburgerMenuViewModel uses as the
        /// title of its first menu item.
        /// </summary>
        public string Settings => AppResources.settings;

        public string BluetoothDisabledTitle => AppResources.BluetoothDisabledTitle;

        public string BluetoothDisabledDescription => AppResources.BluetoothDisabledDescription;

        public string WriteNfcTag => AppResources.WriteNfcTag;

        public string QRCodeScanned_WrongCardFile => AppResources.QRCodeScanned_WrongCardFile;

        public string NfcSuccessfullyWritten => AppResources.NfcSuccessfullyWritten;

        public string NFCScanned_WrongCardFile => AppResources.NFCScanned_WrongCardFile;

        public string NfcWritingFailed => AppResources.NfcWritingFailed;

        public string NFCInvalid => AppResources.NFCInvalid;

        public string WriteNfcTag_Explanation => AppResources.WriteNfcTag_Explanation;

        public string NFCCardFile_Offline => AppResources.NFCCardFile_Offline;

        public string NfcWritingFailed_NotWritable => AppResources.NfcWritingFailed_NotWritable;

        public string NfcWritingFailed_NotEnoughSpaceOnTag => AppResources.NfcWritingFailed_NotEnoughSpaceOnTag;

        public string CardAlreadyScanned => AppResources.CardAlreadyScanned;

        public string AddCardOfTypeText => AppResources.AddCardOfTypeText;

        public string RemoveCardOfTypeText => AppResources.RemoveCardOfTypeText;

        /// <summary>
        /// Plural property cardQuestionLists reads the singular resource cardQuestionList.
        /// </summary>
        public string cardQuestionLists => AppResources.cardQuestionList;

        public string unsupportedDocumentTypeTitle => AppResources.UnSupportedDocumentTypeTitle;

        public string unsupportedDocumentTypeDescription => AppResources.UnSupportedDocumentTypeDescription;

        /// <summary>
        /// Has no resource of its own and returns the Search property, so the search bar
        /// placeholder always shows the same text as Search, and changing that resource changes
        /// both.
        /// </summary>
        public string SearchBarPlaceHolderText => Search;

        public string generalLoginTitle => AppResources.GeneralLoginTitle;

        /// <summary>
        /// Login reads loginButton. The credential texts below read the lower-case keys username,
        /// password, usernameLabel and passwordLabel.
        /// </summary>
        public string Login => AppResources.loginButton;

        public string SslErrorMessage => AppResources.SslErrorMessage;

        public string SslErrorTitle => AppResources.SslErrorTitle;

        public string Username => AppResources.username;
        
        public string Password => AppResources.password;

        public string UsernameLabel => AppResources.usernameLabel;

        public string PasswordLabel => AppResources.passwordLabel;
    }
}
