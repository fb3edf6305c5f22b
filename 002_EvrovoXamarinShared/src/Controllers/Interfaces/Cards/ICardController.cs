/*
 * Declares the card lookup contract: cards fetched singly by ID or QR code, in pages per card
 * file, by beacon identifiers, by GPS coordinates within a maximum distance, by text search, or
 * through a filter. Every method ends in a suppressErrorMessages flag defaulting to false, and the
 * include flags choose whether images and attachments come back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.DTO.Response;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces.Cards
{
    public interface ICardController : IController
    {
        Task<CardFetchResult> GetCardAsync(int cardID, bool includeImage, bool includeAttachments, bool suppressErrorMessages = false);
        Task<Envelope<Card[]>> GetCardsByCardFileIDAsync(int cardFileID, int offset, int limit, bool includeImage, bool includeAttachments, bool suppressErrorMessages = false);
        Task<CardFetchResult> GetCardByQRCodeAsync(string qrCode, bool includeImage, bool includeAttachments, bool suppressErrorMessages = false);
        Task<Card[]> GetCardsByBeaconIDsAsync(IEnumerable<string> identifiers, bool includeImage, bool includeAttachments, bool suppressErrorMessages = false);
        Task<Card[]> GetCardsByGPSCoordinatesAsync(double latitude, double longitude, int maxDistance, bool includeImage, bool includeAttachments, bool suppressErrorMessages = false);
        Task<Card[]> SearchCardsAsync(int cardFileID, string text, bool includeImages, bool includeAttachments, bool suppressErrorMessages = false);
        Task<bool> SetCardGPSCoordinatesAsync(int card_id, double latitude, double longitude, bool suppressErrorMessages = false);
        /// <summary>
        /// Returns a Guid that GetCardsByFilterAsync takes as filterID; note that its paging
        /// arguments come after the include flags, unlike GetCardsByCardFileIDAsync.
        /// </summary>
        Task<Guid> CreateFilterForCardsAsync(int cardFileID, int[] cards, bool suppressErrorMessages = false);
        Task<Envelope<Card[]>> GetCardsByFilterAsync(int cardFileID, Guid filterID, bool includeImages, bool includeAttachments, int offset, int count, bool suppressErrorMessages = false);
    }
}
