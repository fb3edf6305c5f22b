/*
 * Provides the QR scanner's hint and title texts, which LoginTranslations inherits.
 */
using Evrovo.Xamarin.Shared.Controls;
using ralriNia.Languages;

namespace ralriNia.Translations
{
    public class QRScannerOverlayTranslations : IQRScannerTranslations
    {
        public string HintLabel => AppResources.hintLabel;
        public string QRScannerTitle => AppResources.QRScannerTitle;
    }
}
