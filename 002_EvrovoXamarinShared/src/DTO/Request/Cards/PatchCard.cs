/*
 * Request body carrying a card's GPS longitude and latitude, both nullable.
 */
namespace Evrovo.Xamarin.Shared.DTO.Request.Cards
{
    public class PatchCard
    {
        public decimal? gps_location_longitude { get; set; }
        public decimal? gps_location_latitude { get; set; }
    }
}
