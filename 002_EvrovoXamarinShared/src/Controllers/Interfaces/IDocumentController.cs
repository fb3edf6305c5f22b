/*
 * Declares document retrieval by document Guid: status, data stream info, content, interactive
 * content, media items, hyperlinks and search text, plus the documents attached to a card. Hit
 * logging and hit sending both take a DeviceType from the request DocumentHit type.
 */
using System;
using System.Threading.Tasks;
using static Evrovo.Xamarin.Shared.DTO.Request.DocumentHit;
using Evrovo.Xamarin.Shared.DTO.Response;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.DTO.Response.Documents;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces
{
    /// <summary>
    /// Controller for retrieving documents via the API
    /// </summary>
    public interface IDocumentController : IController
    {
        /// <summary>
        /// Several methods name this parameter DocumentID with a capital D, so named arguments must
        /// use that exact casing.
        /// </summary>
        Task<DocumentStatus> GetDocumentAsync(Guid DocumentID, bool suppressErrorMessages = false);
        Task<DocumentDataStreamInfo> GetDocumentDataAsync(Guid DocumentID, bool suppressErrorMessages = false);
        Task<DocumentContent> GetContentAsync(Guid DocumentID, bool suppressErrorMessages = false);
        Task<InteractiveDocumentContent> GetInteractiveContentAsync(Guid DocumentID, bool suppressErrorMessages = false);
        Task LogHitAsync(Guid documentID, DeviceType deviceType);
        Task SendLoggedHitsAsync(DeviceType deviceType);
        Task<Envelope<CardDocument[]>> GetDocumentsFromCardAsync(int cardID, bool suppressErrorMessages = false);
        Task<MediaItem[]> GetDocumentMediaItemsAsync(Guid documentID, bool suppressErrorMessages = false);
        Task<Hyperlink[]> GetDocumentHyperlinksAsync(Guid documentID, bool suppressErrorMessages = false);
        Task<DocumentSearchText> GetDocumentSearchTextAsync(Guid documentID, bool suppressErrorMessages = false);
    }
}
