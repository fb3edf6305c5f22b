using Evrovo.Xamarin.Shared.Controllers.Interfaces.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using static Evrovo.Standard.API;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace Evrovo.Xamarin.Shared.Controllers.Implementations.Cases
{
	internal class MobileFormController : IMobileFormController
	{
		/// <summary>
		/// True as soon as a single form is cached, whatever the server state. Callers can use it
		/// to tell whether offline form lookups have anything to return.
		/// </summary>
		public bool HasOfflineForms { get => General.DbConnection.Table<DBClasses.Cases.MobileForm>().Any(); }

		public async Task<MobileForm> GetMobileForm(int formID)
		{
			// Online results come from the server. Offline results are read from the cache that
			// SyncForms fills. Null means the call failed validation or the ID is not cached.
			if (General.raldeLioReachable)
			{
				// Send the request to the server
				APICallResult<MobileForm> result = await API.PerformAPICall<MobileForm>(
					HttpMethod.Get,
					Settings.raldeLioURL + "api/cases/mobile_forms/" + formID + "?include_design=true"
				);

				// See if the call completed with a HTTP code we normally handle
				if (await General.ValidateAPICallResult<MobileForm>(result))
				{
					// This keeps only elements that are fields of a supported type, so non-field
					// elements are dropped as well.
					result.Result.design.elements = result.Result.design.elements.Where(e => e.element_type == ElementType.field && Constants.SupportedMobileFormFieldTypes.Contains(e.field.type)).ToArray(); // Make sure we're not receiving a field type we don't support.

					return result.Result;
				}
			} else
			{
				// The cached JSON was already filtered before SyncForms stored it, so it is not
				// filtered again here.
				DBClasses.Cases.MobileForm f = General.DbConnection.Find<DBClasses.Cases.MobileForm>(formID);
				if (f != null)
				{
					return JSON.Deserialize<MobileForm>(f.form);
				}
			}

			// No forms for this user
			return null;
		}

		public async Task<MobileForm[]> GetMobileForms(bool includeDesign, bool suppressErrorMessages)
		{
			if (General.raldeLioReachable) {
				// Send the request to the server
				APICallResult<MobileForm[]> result = await API.PerformAPICall<MobileForm[]>(
					HttpMethod.Get,
					Settings.raldeLioURL + "api/cases/mobile_forms?include_design=" + (includeDesign ? "true" : "false")
				);

				// See if the call completed with a HTTP code we normally handle
				if (await General.ValidateAPICallResult<MobileForm[]>(result, suppressErrorMessages))
				{
					// Without the design there are no elements to filter.
					if (includeDesign)
					{
						// Remove any unsupported field types
						foreach (MobileForm s in result.Result)
						{
							s.design.elements = s.design.elements.Where(e => e.element_type == ElementType.field && Constants.SupportedMobileFormFieldTypes.Contains(e.field.type)).ToArray(); // Make sure we're not receiving a field type we don't support.
						}
					}

					return result.Result;
				}
			} else
			{
				// Sorting by the stored order gives back the sequence the server returned at the
				// last sync. An empty cache yields an empty array, not null.
				DBClasses.Cases.MobileForm[] fs = General.DbConnection.Table<DBClasses.Cases.MobileForm>().OrderBy(f => f.order).ToArray();
				List<MobileForm> rs = new List<MobileForm>();
				foreach (DBClasses.Cases.MobileForm f in fs)
				{
					rs.Add(JSON.Deserialize<MobileForm>(f.form));
				}
				return rs.ToArray();
			}

			// No forms for this user
			return null;
		}

		/// <summary>
		/// This has no offline branch: when the server is unreachable it always returns null.
		/// Unlike the other form fetches, the result is not filtered by field type.
		/// </summary>
		public async Task<MobileForm[]> GetMobileFormsFromCardFileAsync(int card_file_id, bool suppressErrorMessages = false)
		{
			if (General.raldeLioReachable)
			{
				// Send the request to the server
				APICallResult<MobileForm[]> result = await API.PerformAPICall<MobileForm[]>(
					HttpMethod.Get,
					Settings.raldeLioURL + string.Format("/api/card_files/{0}/mobile_forms?include_design=true", card_file_id)
				);

				// See if the call completed with a HTTP code we normally handle
				if (await General.ValidateAPICallResult<MobileForm[]>(result, suppressErrorMessages))
				{
					return result.Result;
				}
			}

			return null;
		}

		public async Task SyncForms()
		{
			// Get all forms available for this user.
			MobileForm[] forms = await this.GetMobileForms(true, true);

			if (forms != null)
			{
				// Start transaction
				try
				{

					// The delete and all inserts form one transaction. If anything throws, the
					// rollback keeps the previous cache and the exception is swallowed.
					General.DbConnection.BeginTransaction();

					// Remove all forms from the DB
					General.DbConnection.DeleteAll<DBClasses.Cases.MobileForm>();

					// Insert all forms into the DB
					int order = 0;
					List<int> processedCardFileIDs = new List<int>();
					foreach (MobileForm f in forms)
					{
						// The order starts at 1 and follows the server's order. For example, three
						// forms get 1, 2 and 3.
						order++;

						DBClasses.Cases.MobileForm cachedForm = new DBClasses.Cases.MobileForm()
						{
							id = f.form_id,
							order = order,
							form = JSON.Serialize(f)
						};
						General.DbConnection.Insert(cachedForm);

						// Sync the card files that might be looked up within this form.
						int[] cardFilesForForm = f.design.elements
								.Where(e => e.element_type == ElementType.field && e.field.type == field_type.idata && e.field.card_file_id.HasValue)
								.Select(e => e.field.card_file_id.Value)
								.Distinct()
								.ToArray();
						// Two forms that look up the same card file cause only one sync of it.
						foreach (int cardFileID in cardFilesForForm.Except(processedCardFileIDs))
						{
							await General.SyncCardFileAsync(cardFileID); //Query cards that might be chosen
							processedCardFileIDs.Add(cardFileID);
						}
					}

					// Commit transaction 
					General.DbConnection.Commit();
				}
				catch
				{
					// Rollback transaction 
					General.DbConnection.Rollback();
				}
			}
		}
	}
}
