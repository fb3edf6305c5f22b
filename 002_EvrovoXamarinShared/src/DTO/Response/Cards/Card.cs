/*
 * Card as returned by the server: ids, display name, fields, scan codes for NFC, QR and Bluetooth
 * beacon, a base64 image and GPS coordinates.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Cards
{
    public class Card
    {
        public int card_id { get; set; }
        public int card_file_id { get; set; }
        public string display_name { get; set; }
        public bool has_image { get; set; }
        public CardField[] fields { get; set; }
        /// <summary>
        /// Kept as a string, so no date parsing happens when the card is read.
        /// </summary>
        public string last_modified_datetime { get; set; }
        public string nfc_code { get; set; }
        public string qr_code { get; set; }
        public string image_base64 { get; set; }
        public string bluetooth_low_energy_beacon { get; set; }
        public decimal? gps_location_longitude { get; set; }
        public decimal? gps_location_latitude { get; set; }
    }
}
