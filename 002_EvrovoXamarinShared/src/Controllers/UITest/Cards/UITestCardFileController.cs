/*
 * Stands in for the card file controller and gives fixed answers. Every location and scan type is
 * reported as in use, and card file lists and synchronization info come back null.
 * GetCardFileAsync returns whatever card file was last supplied as JSON through
 * SetControllerValue.
 */
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;

namespace Evrovo.Xamarin.Shared.Controllers.UITest.Cards
{
    public class UITestCardFileController : Interfaces.Cards.ICardFileController, Interfaces.IController, Interfaces.ISetControllerValue
    {
        public LocationAndScanFieldInfo LocationAndScanFieldInfo { get; set; } = new LocationAndScanFieldInfo
        {
            bluetooth_low_energy_beacon_codes_in_use = true,
            gps_locations_in_use = true,
            nfc_codes_in_use = true,
            qr_codes_in_use = true
        };

        private CardFile _cardFile = null;

        public Task<CardFile> GetCardFileAsync(int cardFileID, bool suppressErrorMessages = false)
        {
            // The ID is ignored, and until a CardFile value is set this returns null.
            return Task.FromResult(_cardFile);
        }

        public Task<CardFile[]> GetCardFilesAsync(bool suppressErrorMessages = false) => Task.FromResult<CardFile[]>(null);
        public Task<LocationAndScanFieldInfo> GetLocationAndScanFieldInfoAsync(bool suppressErrorMessages = false) => Task.FromResult(LocationAndScanFieldInfo);
        public Task<CardSynchronizationInfo[]> GetSynchronizationInfoAsync(int cardFileID, bool suppressErrorMessages) => Task.FromResult<CardSynchronizationInfo[]>(null);

        public void SetControllerValue(string propertyName, string value)
        {
            // Only "CardFile" is recognised, and other property names are ignored without error.
            switch(propertyName)
            {
                case "CardFile":
                    _cardFile = JSON.Deserialize<CardFile>(value);
                    break;
            }
        }
    }
}
