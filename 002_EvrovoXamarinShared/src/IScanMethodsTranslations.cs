/*
 * Declares the read-only strings for scan prompts when NFC, location or Bluetooth is disabled,
 * with Yes, No, Settings and Cancel labels.
 */
namespace Evrovo.Xamarin.Shared
{
    public interface IScanMethodsTranslations
    {
        string NFCDisabledWarningTitle { get; }
        string NFCDisabledWarning { get; }
        string Yes { get; }
        string No { get; }
        string LocationDisabledTitle { get; }
        string LocationDisabledDescription { get; }
        string Settings { get; }
        string BluetoothDisabledTitle { get; }
        string BluetoothDisabledDescription { get; }
        string Cancel { get; }
    }
}
