/*
 * Reads documents, their binary data, contents, media items, hyperlinks and search text from the
 * server, and records document hits. Each read first checks a connectivity flag,
 * General.raldeLioReachable for the document, data and content calls and
 * General.HasInternetConnection for the card, media, hyperlink and search text calls. Each read
 * returns null when that flag is false or ValidateAPICallResult rejects the response. Hits are
 * posted straight away when the server is reachable and otherwise queued in the local DocumentHit
 * table. SendLoggedHitsAsync later replays that queue through LogHitAsync and removes each row.
 */
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using Evrovo.Xamarin.Shared.DBClasses;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.DTO.Response.Documents;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Evrovo.Xamarin.Shared.Controllers.Implementations
{
    public class DocumentController : IDocumentController
    {
        /// <summary>
        /// Wraps the outcome in DocumentStatus so callers can tell why a document is unavailable:
        /// 403, 404 and 400 become status codes with a null document before any validation, and
        /// every other outcome goes through ValidateAPICallResult. A null return means the server
        /// was unreachable or that validation failed, which differs from a DocumentStatus with a
        /// non-Ok status.
        /// </summary>
        public virtual async Task<DocumentStatus> GetDocumentAsync(Guid documentID, bool suppressErrorMessages)
        {
            var documentstatus = new DocumentStatus();
            if (General.raldeLioReachable)
            {
                var result = await API.PerformAPICall<DTO.Response.Documents.Document>(HttpMethod.Get, Settings.raldeLioURL.ToString() + @"/api/documents/" + documentID.ToString());

                switch (result.StatusCode)
                {
                    case HttpStatusCode.Forbidden:
                        documentstatus.status = DocumentStatus.statuscode.Forbidden;
                        documentstatus.document = null;
                        return documentstatus;
                    case HttpStatusCode.NotFound:
                        documentstatus.status = DocumentStatus.statuscode.NotFound;
                        documentstatus.document = null;
                        return documentstatus;
                    case HttpStatusCode.BadRequest:
                        documentstatus.status = DocumentStatus.statuscode.BadRequest;
                        documentstatus.document = null;
                        return documentstatus;
                    // Covers success and any status not listed above, and only this branch passes
                    // suppressErrorMessages on to validation.
                    default:
                        if (await General.ValidateAPICallResult<DTO.Response.Documents.Document>(result, suppressErrorMessages: suppressErrorMessages))
                        {
                            documentstatus.document = result.Result;
                            documentstatus.status = DocumentStatus.statuscode.Ok;
                            return documentstatus;
                        }
                        else
                        {
                            return null;
                        }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the response body as a Stream together with its length, taken from the
        /// Content-Length header when present and left at -1 otherwise; for example, a header value
        /// of "2048" yields ContentLength 2048.
        /// </summary>
        public virtual async Task<DocumentDataStreamInfo> GetDocumentDataAsync(Guid documentID, bool suppressErrorMessages)
        {
            if (General.raldeLioReachable)
            {
                var result = await API.PerformAPICall<Stream>(HttpMethod.Get, Settings.raldeLioURL.ToString() + string.Format(@"/api/documents/{0}/download", documentID));

                if (await General.ValidateAPICallResult<Stream>(result, suppressErrorMessages: suppressErrorMessages))
                {
                    DocumentDataStreamInfo documentDataStreamInfo = new DocumentDataStreamInfo() { Stream = result.Result, ContentLength = -1 };
                    // The null and count checks cover a missing header, where TryGetValues yields
                    // no values; only the first value is parsed, and Int64.Parse throws if it is
                    // not a number.
                    result.ContentHeaders.TryGetValues("Content-Length", out var values);
                    if (values != null && values.Count() > 0) {
                        documentDataStreamInfo.ContentLength = Int64.Parse(values.First());
                    }
                    return documentDataStreamInfo;
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        public virtual async Task<DocumentContent> GetContentAsync(Guid documentID, bool suppressErrorMessages)
        {
            if (General.raldeLioReachable)
            {
                var result = await API.PerformAPICall<DTO.Response.Documents.DocumentContent>(HttpMethod.Get, Settings.raldeLioURL.ToString() + string.Format(@"/api/documents/{0}/contents", documentID));

                if (await General.ValidateAPICallResult<DTO.Response.Documents.DocumentContent>(result, suppressErrorMessages: suppressErrorMessages))
                {
                    return result.Result;
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the same contents endpoint as GetContentAsync but adds rawcontent=false and reads
        /// the body as InteractiveDocumentContent instead of DocumentContent.
        /// </summary>
        public virtual async Task<DTO.Response.Documents.InteractiveDocumentContent> GetInteractiveContentAsync(Guid documentID, bool suppressErrorMessages)
        {
            if (General.raldeLioReachable)
            {
                var result = await API.PerformAPICall<DTO.Response.Documents.InteractiveDocumentContent>(HttpMethod.Get, Settings.raldeLioURL.ToString() + string.Format(@"/api/documents/{0}/contents?rawcontent=false", documentID));

                if (await General.ValidateAPICallResult<DTO.Response.Documents.InteractiveDocumentContent>(result, suppressErrorMessages: suppressErrorMessages))
                {
                    return result.Result;
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Records one view of a document, and only when the DocumentHitLogging feature is on. When
        /// the server is reachable the hit is posted at once and the call's result is not
        /// inspected; otherwise it is stored as a DocumentHit row for SendLoggedHitsAsync to send
        /// later.
        /// </summary>
        public virtual async Task LogHitAsync(Guid documentID, DTO.Request.DocumentHit.DeviceType deviceType)
        {
            if (General.IsFeatureEnabled(General.Features.DocumentHitLogging))
            {
                if (General.raldeLioReachable)
                {
                    // The document is identified by the URL path rather than the body, and the
                    // posted hit carries SearchApp as its device type.
                    DTO.Request.DocumentHit documentHit = new DTO.Request.DocumentHit
                    {
                        url_referrer = "",
                        hyperlink_id = Guid.Empty,
                        device_type = DTO.Request.DocumentHit.DeviceType.SearchApp
                    };
                    var result = await API.PerformAPICall<DTO.Request.DocumentHit, string>(HttpMethod.Post, Settings.raldeLioURL.ToString() + $"api/documents/{documentID}/hits", null, documentHit);
                }
                else
                {
                    DocumentHit documentHit = new DocumentHit();
                    documentHit.document_id = documentID;
                    documentHit.url_referrer = "";
                    documentHit.hyperlink_id = Guid.Empty;
                    documentHit.device_type = deviceType;
                    General.DbConnection.Insert(documentHit);
                }
            }
        }

        /// <summary>
        /// Replays the local DocumentHit queue one row at a time, only while the server is
        /// reachable. Each stored hit goes through LogHitAsync with the deviceType argument rather
        /// than the stored device_type, and its row is deleted by log_hit_id right after that call
        /// returns. If the server stops being reachable during the loop, LogHitAsync stores the hit
        /// again before the old row is deleted, so the hit stays queued.
        /// </summary>
        public virtual async Task SendLoggedHitsAsync(DTO.Request.DocumentHit.DeviceType deviceType)
        {
            if (General.raldeLioReachable)
            {
                // The projection copies the selected columns, but only document_id and log_hit_id
                // are used below.
                var posts = General.DbConnection.Query<DocumentHit>
                    ("SELECT log_hit_id, document_id, url_referrer, hyperlink_id, device_type FROM DocumentHit")
                    .Select(c => new { c.log_hit_id, c.document_id, c.url_referrer, c.hyperlink_id, c.device_type }).ToList();

                if (posts.Count > 0)
                {
                    foreach (var hit in posts)
                    {
                        await LogHitAsync(hit.document_id, deviceType);
                        General.DbConnection.Execute("DELETE FROM DocumentHit WHERE log_hit_id = ?", hit.log_hit_id);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first page is fetched: offset is 0 and the limit is
        /// Constants.MAXNUMBEROFLINKEDDOCUMENTS, so linked documents beyond that count are not
        /// returned.
        /// </summary>
        public async Task<DTO.Response.Envelope<CardDocument[]>> GetDocumentsFromCardAsync(int cardID, bool suppressErrorMessages)
        {
            if (General.HasInternetConnection)
            {
                var result = await API.PerformAPICall<DTO.Response.Envelope<CardDocument[]>>(HttpMethod.Get, (Settings.raldeLioURL + $"api/card_files/cards/{cardID}/documents?limit={Constants.MAXNUMBEROFLINKEDDOCUMENTS}&offset=0&envelope=true"));

                if (await General.ValidateAPICallResult<DTO.Response.Envelope<CardDocument[]>>(result, suppressErrorMessages: suppressErrorMessages))
                {
                    return result.Result;
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This and the next two lookups follow the card lookup's pattern, checking
        /// HasInternetConnection, with the generic type of ValidateAPICallResult inferred from
        /// result.
        /// </summary>
        public async Task<MediaItem[]> GetDocumentMediaItemsAsync(Guid documentID, bool suppressErrorMessages)
        {
            if (General.HasInternetConnection)
            {
                var result = await API.PerformAPICall<MediaItem[]>(HttpMethod.Get, (Settings.raldeLioURL + $"api/documents/{documentID}/mediaitems"));

                if (await General.ValidateAPICallResult(result, suppressErrorMessages: suppressErrorMessages))
                {
                    return result.Result;
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        public async Task<DTO.Response.Hyperlink[]> GetDocumentHyperlinksAsync(Guid documentID, bool suppressErrorMessages)
        {
            if (General.HasInternetConnection)
            {
                var result = await API.PerformAPICall<DTO.Response.Hyperlink[]>(HttpMethod.Get, (Settings.raldeLioURL + $"api/documents/{documentID}/hyperlinks"));

                if (await General.ValidateAPICallResult(result, suppressErrorMessages: suppressErrorMessages))
                {
                    return result.Result;
                }
                return null;
            }
            else
            {
                return null;
            }
        }


        public async Task<DocumentSearchText> GetDocumentSearchTextAsync(Guid documentID, bool suppressErrorMessages)
        {
            if (General.HasInternetConnection)
            {
                var result = await API.PerformAPICall<DocumentSearchText>(HttpMethod.Get, (Settings.raldeLioURL + $"api/documents/{documentID}/searchtext"));

                if (await General.ValidateAPICallResult(result, suppressErrorMessages: suppressErrorMessages))
                {
                    return result.Result;
                }
                return null;
            }
            else
            {
                return null;
            }
        }
    }
}
