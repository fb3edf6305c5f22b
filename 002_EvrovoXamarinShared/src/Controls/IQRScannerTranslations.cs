/*
 * Declares the hint and title strings for a QR scanner.
 */
namespace Evrovo.Xamarin.Shared.Controls
{
    public interface IQRScannerTranslations
    {
        string HintLabel { get; }
        string QRScannerTitle { get; }
    }
}
