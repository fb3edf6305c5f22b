/*
 * Four flags saying whether GPS locations, beacon codes, QR codes and NFC codes are in use.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Cards
{
    public class LocationAndScanFieldInfo
    {
        public bool gps_locations_in_use { get; set; }
        public bool bluetooth_low_energy_beacon_codes_in_use { get; set; }
        public bool qr_codes_in_use { get; set; }
        public bool nfc_codes_in_use { get; set; }
    }
}
