/*
 * Sends HTTP and WCF requests through Evrovo.Standard.API after first returning a
 * NoInternetConnection result when the device is offline. The HTTP entry points build one header
 * list with the caller's headers first. When asked, they then append the app's own headers, whose
 * Authorization value depends on a feature flag. A fresh Standard.API instance then performs the
 * request. The shorter overloads forward to the full ones. The class-output shortcuts always turn
 * the app headers on, while the struct-output shortcut passes the caller's choice through.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using static Evrovo.Standard.API;

namespace Evrovo.Xamarin.Shared
{
	public class API
	{
		#region SharedByBothAPIType

		/// <summary>
		/// Returns a finished result when the call must not go out, or null to let the caller
		/// continue. Only connectivity is checked here; url and includeDefaultHeaders are not read.
		/// </summary>
		private static APICallResult<OutputType> CheckAppSpecificCases<PostDataType, OutputType>(string url, bool includeDefaultHeaders)
		{
			if (!General.HasInternetConnection)
			{
				return new APICallResult<OutputType>()
				{
					CallStatus = CallStatusType.NoInternetConnection
				};
			}

			return null;
		}

		/// <summary>
		/// Appends to the end of headerList, so caller-supplied headers keep their place ahead of
		/// these.
		/// </summary>
		private static void IncludeDefaultHeaders(List<KeyValuePair<string, string>> headerList)
		{
			headerList.Add(new KeyValuePair<string, string>("x-ipapp-id", "<IPAPP_ID>"));
			// With bearer tokens enabled, the header reads "bearer " plus the token. Otherwise it
			// carries the user name and password in one credentials string.
			if (General.IsFeatureEnabled(General.Features.BearerTokens))
			{
				headerList.Add(new KeyValuePair<string, string>("Authorization", "bearer " + Security.BearerToken));
            }
            else
            {
                headerList.Add(new KeyValuePair<string, string>("Authorization", "credentials u:" + Security.UserName + " pwd:" + Security.Password));
            }
			headerList.Add(new KeyValuePair<string, string>("x-app-id", General.AppID));
		}
		#endregion

		#region HttpClientCalls

		/// <summary>
		/// Used for struct outputs; the Standard.API instance is built without a timeout argument,
		/// so the 30/90 choice of the class path does not apply here.
		/// </summary>
		public static async Task<APICallResult<OutputType>> PerformAPICallForNonClass<PostDataType, OutputType>(HttpMethod method, string url, KeyValuePair<string, string>[] headers, PostDataType data, bool includeDefaultHeaders) where OutputType: struct
		{
			APICallResult<OutputType> appSpecificCheck = CheckAppSpecificCases<PostDataType, OutputType>(url, includeDefaultHeaders);
			if (appSpecificCheck != null)
			{
				return appSpecificCheck;
            }

            List<KeyValuePair<string, string>> headerList = new List<KeyValuePair<string, string>>();

			if (headers != null)
			{
				headerList.AddRange(headers);
			}

			if (includeDefaultHeaders)
			{
				IncludeDefaultHeaders(headerList);
			}

			return await new Standard.API().PerformAPICallForNonClassAsync<PostDataType, OutputType>(method, url, headerList.ToArray(), data);
		}

		/// <summary>
		/// Bodyless form that sends null data typed as string.
		/// </summary>
		public static async Task<APICallResult<OutputType>> PerformAPICallForNonClass<OutputType>(HttpMethod method, string url, KeyValuePair<string, string>[] headers, bool includeDefaultHeaders) where OutputType : struct
		{
			return await PerformAPICallForNonClass<string, OutputType>(method, url, headers, null, includeDefaultHeaders);
        }

		/// <summary>
		/// Used for class outputs; data defaults to default(PostDataType), and default headers are
		/// off unless requested.
		/// </summary>
		public static async Task<APICallResult<OutputType>> PerformAPICall<PostDataType, OutputType>(HttpMethod method, string url, IEnumerable<KeyValuePair<string, string>> headers, PostDataType data = default, bool includeDefaultHeaders = false, bool useExtendedTimeout = false) where OutputType : class
		{
			APICallResult<OutputType> appSpecificCheck = CheckAppSpecificCases<PostDataType, OutputType>(url, includeDefaultHeaders);
			if (appSpecificCheck != null)
			{
				return appSpecificCheck;
			}

            List<KeyValuePair<string, string>> headerList = new List<KeyValuePair<string, string>>();

            if (headers != null)
            {
                headerList.AddRange(headers);
            }

            if (includeDefaultHeaders)
            {
                IncludeDefaultHeaders(headerList);
            }

			// A timeout of 90 is passed when useExtendedTimeout is true and 30 otherwise. The list
			// is passed directly rather than copied to an array.
			return await new Standard.API(timeOut: useExtendedTimeout ? 90 : 30).PerformAPICallAsync<PostDataType, OutputType>(method, url, headerList, data);
		}

		/// <summary>
		/// Forces default headers on and keeps the 30 timeout.
		/// </summary>
		public static async Task<APICallResult<OutputType>> PerformAPICall<PostDataType, OutputType>(HttpMethod method, string url, KeyValuePair<string, string>[] headers, PostDataType data) where OutputType : class
		{
			return await PerformAPICall<PostDataType, OutputType>(method, url, headers, data, true);
		}

		/// <summary>
		/// No body, default headers on, and the 30 timeout; headers may be omitted.
		/// </summary>
		public static async Task<APICallResult<OutputType>> PerformAPICall<OutputType>(HttpMethod method, string url, KeyValuePair<string, string>[] headers = null) where OutputType : class
		{
			return await PerformAPICall<string, OutputType>(method, url, headers, null, true);
        }
		#endregion


		#region WCFSOAPApiCalls

		/// <summary>
		/// The offline check is the only local step; no headers are built for WCF calls.
		/// </summary>
		public static async Task<APICallResult<OutputType>> PerformWCFApiCall<PostDataType, OutputType>(string url, PostDataType data)
		{
			APICallResult<OutputType> appSpecificCheck = CheckAppSpecificCases<PostDataType, OutputType>(url, true);
			if (appSpecificCheck != null)
			{
				return appSpecificCheck;
			}
			return await new Standard.API().PerformWCFApiCallAsync<PostDataType, OutputType>(url, data);
		}
        #endregion

    }
}
