/*
 * Fetches cards from the raldeLio server when it is reachable and otherwise falls back to the
 * local Card table, where each row's card_json is deserialized into the same Card DTO the server
 * returns. Lookups by ID, QR code, beacon identifiers, GPS position, name search and filter share
 * this pattern: an online call whose result counts only if General.ValidateAPICallResult accepts
 * it, and a null or empty result when it does not. Filters are created on the server online, or
 * kept in an in-memory dictionary offline. Filter IDs from CreateFilterForCardsAsync are resolved
 * by GetCardsByFilterAsync in the same mode and on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using static Evrovo.Standard.API;
using Evrovo.Xamarin.Shared.Controllers.Interfaces.Cards;
using Evrovo.Xamarin.Shared.DTO.Request.Cards;
using Evrovo.Xamarin.Shared.DTO.Response;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Newtonsoft.Json;

namespace Evrovo.Xamarin.Shared.Controllers.Implementations.Cards
{
	public class CardController : ICardController
	{
		public async Task<CardFetchResult> GetCardAsync(int cardID, bool includeImage, bool includeAttachments, bool suppressErrorMessages)
		{
			// The reachability flag chooses the data source. The offline branch can report a
			// definite miss but never returns null, whereas the online branch can.
			if (General.raldeLioReachable)
			{
				// Send the request to the server
				var result = await API.PerformAPICall<Card>(
					HttpMethod.Get,
					Settings.raldeLioURL + string.Format("api/card_files/cards/{0}?include_image={1}&include_attachments={2}", cardID, includeImage, includeAttachments)
                );

				// A 404 is turned into CardFound = false before validation, so callers can tell a
				// missing card apart from a failed call, which falls through to null.
				if(result.StatusCode == HttpStatusCode.NotFound)
				{
					return new CardFetchResult()
					{
						Card = null,
						CardFound = false
					};
				}

				// See if the call completed with a HTTP code we normally handle
				if (await General.ValidateAPICallResult(result, suppressErrorMessages: suppressErrorMessages))
				{
					return new CardFetchResult()
					{
						Card = result.Result,
						CardFound = true
					};
				}
			} else
            {
				// Looks up the cached row by its primary key and rebuilds the Card from the stored
				// JSON instead of from column values.
				DBClasses.Cards.Card c = await General.AsyncDbConnection.FindAsync<DBClasses.Cards.Card>(cardID);
				if(c != null)
				{
					return new CardFetchResult
					{
						Card = JSON.Deserialize<Card>(c.card_json),
						CardFound = true
					};
                } else
				{
					return new CardFetchResult()
					{
						Card = null,
						CardFound = false
					};
				}
            }

			// Reached only when the online call fails validation. Null means "unknown", unlike
			// CardFound = false.
			return null;
		}

		/// <summary>
		/// This gates on HasInternetConnection rather than raldeLioReachable. There is no cache
		/// fallback, so offline it always returns null.
		/// </summary>
		public async Task<Envelope<Card[]>> GetCardsByCardFileIDAsync(int cardFileID, int offset, int limit, bool includeImages, bool includeAttachments, bool suppressErrorMessages)
		{
			// Check if we are online.
			if (General.HasInternetConnection)
			{
				// Send the request to the server
				APICallResult<Envelope<Card[]>> result = await API.PerformAPICall<Envelope<Card[]>>(
					HttpMethod.Get,
					Settings.raldeLioURL + string.Format("api/card_files/{0}/cards?offset={1}&limit={2}&include_images={3}&include_attachments={4}", cardFileID, offset, limit, includeImages, includeAttachments)
				);

				// See if the call completed with a HTTP code we normally handle
				if (await General.ValidateAPICallResult(result, suppressErrorMessages: suppressErrorMessages))
				{
					return result.Result;
				}
			}

			return null;
		}

		public async Task<CardFetchResult> GetCardByQRCodeAsync(string qrCode, bool includeImage, bool includeAttachments, bool suppressErrorMessages)
		{
			if (General.raldeLioReachable)
			{
				// The QR code is URL-encoded for the path segment.
				var result = await API.PerformAPICall<Card>(
					HttpMethod.Get,
					Settings.raldeLioURL + string.Format("api/card_files/cards/by_qrcode/{0}?include_image={1}&include_attachments={2}", WebUtility.UrlEncode(qrCode), includeImage, includeAttachments)
				);

				if (result.StatusCode == HttpStatusCode.NotFound)
				{
					return new CardFetchResult()
					{
						Card = null,
						CardFound = false
					};
				}

				// See if the call completed with a HTTP code we normally handle
				if (await General.ValidateAPICallResult<Card>(result, suppressErrorMessages: suppressErrorMessages))
				{
					return new CardFetchResult()
					{
						Card = result.Result,
						CardFound = true
					};
				}
			} else
			{
				// The offline query matches the raw, unencoded code exactly. Only the first
				// matching row is used if several share it.
				List<DBClasses.Cards.Card> cs = await General.AsyncDbConnection.QueryAsync<DBClasses.Cards.Card>("SELECT card_json FROM Card WHERE qr_code = ?", qrCode);
				if(cs != null && cs.Count > 0)
                {
					return new CardFetchResult()
					{
						Card = JSON.Deserialize<Card>(cs[0].card_json),
						CardFound = true
					};
				} else
                {
					return new CardFetchResult()
					{
						Card = null,
						CardFound = false
					};
				}
            }
			return null;
		}

		public async Task<Card[]> GetCardsByBeaconIDsAsync(IEnumerable<string> identifiers, bool includeImage, bool includeAttachments, bool suppressErrorMessages = false)
		{
			if (General.raldeLioReachable)
			{
				// Online, the whole identifier collection is sent at once as a JSON array in the
				// btle_codes query parameter.
				var result = await API.PerformAPICall<Card[]>(
					HttpMethod.Get,
					$"{Settings.raldeLioURL}/api/card_files/cards/by_btle?btle_codes={JSON.Serialize(identifiers)}&include_images={includeImage}&include_attachments={includeAttachments}"
				);
				if (await General.ValidateAPICallResult<Card[]>(result, suppressErrorMessages: suppressErrorMessages))
				{
					return result.Result;
				}
			} else
            {
				// Offline runs one query per identifier and concatenates the results. If the same
				// identifier appears twice, its cards are added twice.
				List<Card> result = new List<Card>();
				foreach(string id in identifiers)
                {
					List<DBClasses.Cards.Card> cs = await General.AsyncDbConnection.QueryAsync<DBClasses.Cards.Card>("SELECT card_json FROM Card WHERE bluetooth_low_energy_beacon = ?", id);
					if(cs != null)
					{
						result.AddRange(cs.Select(c => JSON.Deserialize<Card>(c.card_json)));
					}
				}
				return result.ToArray();
			}
			return null;
		}

		public async Task<Card[]> GetCardsByGPSCoordinatesAsync(double latitude, double longitude, int maxDistance, bool includeImage, bool includeAttachments, bool suppressErrorMessages = false)
		{
			if (General.raldeLioReachable)
			{
				// Coordinates are written with the invariant culture and six decimals, so 52.1
				// becomes "52.100000" even on devices whose locale uses a decimal comma.
				var result = await API.PerformAPICall<Card[]>(
					HttpMethod.Get,
					Settings.raldeLioURL + string.Format("/api/card_files/cards/by_gps?latitude={0}&longitude={1}&max_distance={2}&include_images={3}&include_attachments={4}", latitude.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture), longitude.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture), maxDistance, includeImage, includeAttachments)
				);
				if (await General.ValidateAPICallResult<Card[]>(result, suppressErrorMessages: suppressErrorMessages))
				{
					return result.Result;
				}
			} else
            {
				// Coarse prefilter: rows are ordered by the sum of the absolute latitude and
				// longitude differences in degrees, and only the nearest 100 are kept. The exact
				// check below runs only on those, so a card inside maxDistance but outside these
				// 100 is not returned.
				List<DBClasses.Cards.Card> cs = await General.AsyncDbConnection.QueryAsync<DBClasses.Cards.Card>("SELECT card_id, gps_location_latitude, gps_location_longitude, card_json FROM Card WHERE gps_location_latitude IS NOT NULL AND gps_location_longitude IS NOT NULL ORDER BY ABS(gps_location_latitude - ?) + ABS(gps_location_longitude - ?) LIMIT 100", latitude, longitude);
				if(cs != null)
                {
					// GetDistanceTo returns metres, so maxDistance is compared as metres. For
					// example, with maxDistance 500, a card 0.004° of latitude away (about 445 m)
					// passes.
					GeoCoordinate currentLocation = new GeoCoordinate(latitude, longitude);
					return cs
						.Where(c => currentLocation.GetDistanceTo(new GeoCoordinate(Convert.ToDouble(c.gps_location_latitude.Value), Convert.ToDouble(c.gps_location_longitude.Value))) <= maxDistance)
						.Select(c => JSON.Deserialize<Card>(c.card_json))
						.ToArray();
                }
			}
			return null;
		}

		public async Task<Card[]> SearchCardsAsync(int cardFileID, string text, bool includeImages, bool includeAttachments, bool suppressErrorMessages)
		{
			if (General.raldeLioReachable)
			{
				// Online, the text is URL-encoded and sent as the value of field 101, which is
				// also the sort field.
				var result = await API.PerformAPICall<Card[]>(
					HttpMethod.Get,
					Settings.raldeLioURL + string.Format("/api/card_files/{0}/cards/?101={1}&sort_field_id=101&include_images={2}&include_attachments={3}", cardFileID, WebUtility.UrlEncode(text), includeImages, includeAttachments)
				);
				if (await General.ValidateAPICallResult<Card[]>(result, suppressErrorMessages: suppressErrorMessages))
				{
					return result.Result;
				}
			} else
            {
				// Offline search matches display_name as a substring (the text wrapped in %
				// wildcards), sorted by name and capped at 100 rows.
				List<DBClasses.Cards.Card> cs = await General.AsyncDbConnection.QueryAsync<DBClasses.Cards.Card>("SELECT card_json FROM Card WHERE card_file_id = ? AND display_name LIKE ? ORDER BY display_name LIMIT 100", cardFileID, "%" + text + "%");
				if(cs != null)
                {
					return cs.Select(c => JSON.Deserialize<Card>(c.card_json)).ToArray();
                }
			}
			return null;
		}

		/// <summary>
		/// There is no reachability check and no offline path. The update always goes to the server
		/// and reports success only when validation accepts the response.
		/// </summary>
		public async Task<bool> SetCardGPSCoordinatesAsync(int card_id, double latitude, double longitude, bool suppressErrorMessages)
		{
			PatchCard pc = new PatchCard()
			{
				gps_location_latitude = Convert.ToDecimal(latitude),
				gps_location_longitude = Convert.ToDecimal(longitude)
			};
			var result = await API.PerformAPICall<PatchCard, string>(
				new HttpMethod("Patch"),
				Settings.raldeLioURL + string.Format("/api/card_files/cards/{0}", card_id),
				null, pc
			);
			if (await General.ValidateAPICallResult<string>(result, suppressErrorMessages: suppressErrorMessages))
			{
				return true;
			}
			return false;
		}

		public async Task<Guid> CreateFilterForCardsAsync(int cardFileID, int[] cardIDs, bool suppressErrorMessages)
		{
			if (General.raldeLioReachable)
			{
				// Online, the filter is a single rule on field 108 whose values are the card IDs
				// as strings, for example [3, 7] becomes ["3", "7"]. The server returns the new
				// filter's Guid.
				Filter filterCreateBody = new Filter
				{
					rules = new Filter.FilterRule[]
					{
						new Filter.FilterRule
						{
							field_id = 108,
							values = Array.ConvertAll(cardIDs, i => i.ToString())
						}
					}
				};
				var filterCreateResult = await API.PerformAPICallForNonClass<Filter, Guid>(
					HttpMethod.Post,
					Settings.raldeLioURL + $"/api/card_files/{cardFileID}/cards/filter",
					null, filterCreateBody,
					true
				);
				if (await General.ValidateAPICallResult(filterCreateResult, suppressErrorMessages: suppressErrorMessages))
				{
					return filterCreateResult.Result;
				}
			} else
            {
				// Offline, a fresh Guid keys the ID list in _offlineFilters. Only
				// GetCardsByFilterAsync running offline on this instance can resolve it.
				Guid g = Guid.NewGuid();
				_offlineFilters[g] = cardIDs;
				return g;
			}
			// Guid.Empty signals that the online filter creation failed validation.
			return Guid.Empty;
		}
		
		public async Task<Envelope<Card[]>> GetCardsByFilterAsync(int cardFileID, Guid filterID, bool includeImages, bool includeAttachments, int offset, int count, bool suppressErrorMessages)
		{
			if (General.raldeLioReachable)
			{
				var result = await API.PerformAPICall<Envelope<Card[]>>(
					HttpMethod.Get,
					Settings.raldeLioURL + string.Format("/api/card_files/{0}/cards/filter/{1}/?envelope=true&offset={2}&count={3}&include_images={4}&include_attachments={5}", cardFileID, filterID, offset, count, includeImages, includeAttachments)
				);
				if (await General.ValidateAPICallResult<Envelope<Card[]>>(result, suppressErrorMessages: suppressErrorMessages))
				{
					return result.Result;
				}
			} else
            {
				// An unknown filter ID, including one created online, yields null offline.
				if (_offlineFilters.ContainsKey(filterID))
				{
					int[] ids = _offlineFilters[filterID];
					// Builds the IN list from the stored IDs, for example [3, 7] gives "(3,7)".
					string s = "(" + string.Join(",", ids) + ")";
					List<DBClasses.Cards.Card> cs = await General.AsyncDbConnection.QueryAsync<DBClasses.Cards.Card>("SELECT card_json FROM Card WHERE card_id IN " + s);
					if (cs != null)
					{
						// Offline paging is not applied: offset and count are ignored, all
						// matching cards are returned, and pagination reports limit 100, offset 0,
						// and returned and total both equal to the row count.
						return new Envelope<Card[]>()
						{
							data = cs.Select(c => JSON.Deserialize<Card>(c.card_json)).ToArray(),
							pagination = new Pagination()
							{
								limit = 100,
								offset = 0,
								returned = cs.Count,
								total = cs.Count
							}
						};
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Held only in memory for this controller instance and never removed from, so offline
		/// filters do not survive a new instance or an app restart.
		/// </summary>
		Dictionary<Guid, int[]> _offlineFilters = new Dictionary<Guid, int[]>();
	}
}
