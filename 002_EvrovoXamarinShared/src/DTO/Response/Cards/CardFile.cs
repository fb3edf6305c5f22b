/*
 * Card file description: field list, singular and plural names, a permission type of view or
 * manage, and flags telling which of beacon, GPS, NFC and QR are enabled.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Cards
{
    public class CardFile
    {
        public int card_file_id { get; set; }
        public card_file_permission permission_type { get; set; }
        public CardFileField[] fields { get; set; }
        public string singular_name { get; set; }
        public string plural_name { get; set; }
        public bool bluetooth_low_energy_beacon_code_enabled { get; set; }
        public bool gps_location_enabled { get; set; }
        public bool nfc_code_enabled { get; set; }
        public bool qr_code_enabled { get; set; }

        public enum card_file_permission
        {
            view = 1,
            manage = 2
        }
    }
}
