/*
 * Fetches card files and related card information from the server's api/card_files endpoints
 * through API.PerformAPICall. Each method returns the result only when
 * General.ValidateAPICallResult accepts it, passing on suppressErrorMessages, and returns null
 * otherwise. Three of the four methods need General.HasInternetConnection and return null without
 * it. GetCardFileAsync instead checks General.raldeLioReachable, and when that is false it reads
 * the card file from the local database.
 */
using static Evrovo.Standard.API;
using Evrovo.Xamarin.Shared.Controllers.Interfaces.Cards;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Controllers.Implementations.Cards
{
    public class CardFileController : ICardFileController
    {

        public async Task<CardFile[]> GetCardFilesAsync(bool suppressErrorMessages)
        {
            if (General.HasInternetConnection)
            {
                APICallResult<CardFile[]> result = await API.PerformAPICall<CardFile[]>(HttpMethod.Get, Settings.raldeLioURL + "api/card_files");

                // A failed call or a rejected result falls through to the null return rather than
                // throwing here.
                if (await General.ValidateAPICallResult<CardFile[]>(result, suppressErrorMessages, false))
                    return result.Result;
            }

            return null;
        }


        public async Task<CardFile> GetCardFileAsync(int cardFileID, bool suppressErrorMessages)
        {
            if (General.raldeLioReachable)
            {
                APICallResult<CardFile> result = await API.PerformAPICall<CardFile>(HttpMethod.Get, Settings.raldeLioURL + $"api/card_files/{cardFileID}");

                if (await General.ValidateAPICallResult<CardFile>(result, suppressErrorMessages, false))
                    return result.Result;
            }
            else
            {
                // The local row keeps the card file as JSON in cardfile_json, which is
                // deserialized into the same response type the server returns; a missing row gives
                // null.
                DBClasses.Cards.CardFile f = General.DbConnection.Find<DBClasses.Cards.CardFile>(cardFileID);

                if (f != null)
                    return JSON.Deserialize<CardFile>(f.cardfile_json);
            }

            return null;
        }


        public async Task<LocationAndScanFieldInfo> GetLocationAndScanFieldInfoAsync(bool suppressErrorMessages)
        {
            if (General.HasInternetConnection)
            {
                APICallResult<LocationAndScanFieldInfo> result = await API.PerformAPICall<LocationAndScanFieldInfo>(HttpMethod.Get, Settings.raldeLioURL + $"api/card_files/location_and_scan_field_info");

                if (await General.ValidateAPICallResult<LocationAndScanFieldInfo>(result, suppressErrorMessages, false))
                    return result.Result;
            }

            return null;
        }


        public async Task<CardSynchronizationInfo[]> GetSynchronizationInfoAsync(int cardFileID, bool suppressErrorMessages)
        {
            if (General.HasInternetConnection)
            {
                // The card file ID goes into the path, so 12 gives
                // api/card_files/12/cards/synchronization_info.
                APICallResult<CardSynchronizationInfo[]> result = await API.PerformAPICall<CardSynchronizationInfo[]>(HttpMethod.Get, Settings.raldeLioURL + $"api/card_files/{cardFileID}/cards/synchronization_info");

                if (await General.ValidateAPICallResult<CardSynchronizationInfo[]>(result, suppressErrorMessages, false))
                    return result.Result;
            }

            return null;
        }

    }
}
