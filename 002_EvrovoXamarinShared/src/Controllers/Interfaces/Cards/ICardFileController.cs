/*
 * Declares card file retrieval: all card files, one by ID, location and scan field info, and
 * per-file synchronization info, each with an optional suppressErrorMessages flag defaulting to
 * false.
 */
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces.Cards
{
    public interface ICardFileController : IController
    {
        Task<CardFile[]> GetCardFilesAsync(bool suppressErrorMessages = false);
        Task<CardFile> GetCardFileAsync(int cardFileID, bool suppressErrorMessages = false);
        Task<LocationAndScanFieldInfo> GetLocationAndScanFieldInfoAsync(bool suppressErrorMessages = false);
        Task<CardSynchronizationInfo[]> GetSynchronizationInfoAsync(int cardFileID, bool suppressErrorMessages = false);
    }
}
