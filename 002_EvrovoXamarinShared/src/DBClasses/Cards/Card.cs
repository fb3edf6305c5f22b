/*
 * SQLite row caching one card: the fields used for lookup are copied into their own columns, and
 * the full response DTO is kept as JSON in card_json.
 */
using System;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;

namespace Evrovo.Xamarin.Shared.DBClasses.Cards
{
    public class Card
    {
        [SQLite.PrimaryKey]
        public int card_id { get; set; }
        public string  display_name {get;set;}
        public int card_file_id { get; set; }
        public string card_json { get; set; }
        public DateTime last_modified_datetime { get; set; }
        public string bluetooth_low_energy_beacon { get; set; }
        public string qr_code { get; set; }
        public decimal? gps_location_latitude { get; set; }
        public decimal? gps_location_longitude { get; set; }

        /// <summary>
        /// Builds a row from the response DTO, converting last_modified_datetime through
        /// General.ToDateTime and serializing the whole DTO into card_json alongside the copied
        /// columns.
        /// </summary>
        public static Card FromDTO(DTO.Response.Cards.Card card)
        {
            return new Card
            {
                card_id = card.card_id,
                card_file_id = card.card_file_id,
                last_modified_datetime = General.ToDateTime(card.last_modified_datetime),
                bluetooth_low_energy_beacon = card.bluetooth_low_energy_beacon,
                qr_code = card.qr_code,
                gps_location_latitude = card.gps_location_latitude,
                gps_location_longitude = card.gps_location_longitude,
                card_json = JSON.Serialize(card),
                display_name = card.display_name
            };
        }

    }
}
