/*
 * Checks whether the app can reach and log into a raldeLio server, and turns each outcome into a
 * result value the login flow can act on. ValidateiProvaURL tests a URL and, when it qualifies,
 * fetches SAML2 login data. The two CheckConnectivity methods probe the version endpoint, one with
 * a bearer token and one with credentials, and store the server version in Settings on success.
 * FinishSaml2TwoFactor completes a SAML2 login that needs a second factor, and
 * PostLogOutEventAsync reports a logoff. Most calls send app identification headers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using Evrovo.Xamarin.Shared.ViewModels.Login;
using static Evrovo.Standard.API;
using Evrovo.Xamarin.Shared.DBClasses;
using Evrovo.Xamarin.Shared.DTO.Request;
using Evrovo.Xamarin.Shared.DTO.Response;
using static Evrovo.Xamarin.Shared.Translations;

namespace Evrovo.Xamarin.Shared.Controllers.Implementations
{
    public class ConnectionController : IConnectionController
    {
        public async Task<Saml2Data> GetSaml2Data(string raldeLioUrl)
        {
            // The request always forces re-authentication through the forceauthn=true query, and
            // any failure is suppressed and yields null.
            var objResult = await API.PerformAPICall<string, Saml2Data>(System.Net.Http.HttpMethod.Get,
                raldeLioUrl + "/api/bearer_tokens/saml2/data?forceauthn=true",
                new[]
                {
                    new KeyValuePair<string, string>("x-ipapp-id", General.IP_APP_ID),
                    new KeyValuePair<string, string>("x-app-id", General.AppID)
                });

            if (await General.ValidateAPICallResult(objResult, true))
                return objResult.Result;
            return null;
        }

        public async Task<ValidateiProvaURLResult> ValidateiProvaURL(string raldeLioURL)
        {
            Uri uri;
            // A string that Uri cannot parse returns OtherIssue with the InvalidURL message, and
            // no network call is made.
            try
            {
                uri = new Uri(raldeLioURL);
            }
            catch (Exception)
            {
                return new ValidateiProvaURLResult { Result = raldeLioURLResult.OtherIssue, FailureReason = ApiTranslations.InvalidURL };
            }

            // The version endpoint is probed with only the x-app-id header, and its outcome
            // decides every result below.
            var objResult = await API.PerformAPICall<string, System.Version>(System.Net.Http.HttpMethod.Get, uri.ToString() + "/api/versions/raldelio", new[] { new System.Collections.Generic.KeyValuePair<string, string>("x-app-id", General.AppID) });
            // Network-level failures are mapped first. A timeout and an unreachable host both
            // become HostUnreachable but carry different messages, and each result keeps the HTTP
            // status code for the caller.
            switch (objResult.CallStatus)
            {
                case CallStatusType.NoInternetConnection:
                    return new ValidateiProvaURLResult
                    {
                        Result = raldeLioURLResult.NoInternetConnection,
                        FailureReason = ApiTranslations.NoInternetMessageLogin,
                        StatusCode = objResult.StatusCode
                    };
                case CallStatusType.Timeout:
                    return new ValidateiProvaURLResult
                    {
                        Result = raldeLioURLResult.HostUnreachable,
                        FailureReason = ApiTranslations.RaldeLioConnectionTimedOut,
                        StatusCode = objResult.StatusCode
                    };
                case CallStatusType.HostNotReachable:
                    return new ValidateiProvaURLResult
                    {
                        Result = raldeLioURLResult.HostUnreachable,
                        FailureReason = ApiTranslations.RaldeLioUnReachableText,
                        StatusCode = objResult.StatusCode
                    };
                default:
                    if ((objResult.StatusCode != HttpStatusCode.Unauthorized && objResult.StatusCode != HttpStatusCode.OK) || objResult.StatusCode != HttpStatusCode.Unauthorized)
                    {
                        return new ValidateiProvaURLResult
                        {
                            Result = raldeLioURLResult.OtherIssue,
                            FailureReason = ApiTranslations.NotAniProvaURL,
                            StatusCode = objResult.StatusCode
                        };
                    }
                    else
                    {
                        // The SAML2 data is fetched through Instances.ConnectionController, which
                        // need not be this object. It may be null if that call fails, and the
                        // result is still Success.
                        var saml2data = await Instances.ConnectionController.GetSaml2Data(uri.ToString());

                        return new ValidateiProvaURLResult
                        {
                            Result = raldeLioURLResult.Success,
                            FailureReason = null,
                            Saml2Data = saml2data,
                            StatusCode = objResult.StatusCode
                        };

                    }
            }
        }

        public async Task<ConnectivityResult> CheckConnectivityWithBearerToken()
        {
            // A blank token returns TokenExpired at once, without a network call.
            if (string.IsNullOrWhiteSpace(Security.BearerToken))
                return ConnectivityResult.TokenExpired;
            var headers = new List<KeyValuePair<string, string>>();
            headers.AddRange(
                            new[] {
                                new KeyValuePair<string, string>("x-ipapp-id", General.IP_APP_ID),
                                new KeyValuePair<string, string>("x-app-id", General.AppID),
                                new KeyValuePair<string, string>("Authorization", "bearer " + Security.BearerToken),
                            });

            var result = await API.PerformAPICall<string, DTO.Response.Version>(System.Net.Http.HttpMethod.Get, Settings.raldeLioURL.ToString() + "/api/versions/raldelio", headers);

            // On success the reported version string is parsed into System.Version and stored. A
            // string that System.Version cannot parse throws here.
            if (await General.ValidateAPICallResult(result, true, true))
            {
                Settings.raldeLioVersion = new System.Version(result.Result.version);
                return ConnectivityResult.Connected;
            }

            // The description is chosen in a fixed order, so a result flagged both invalid and
            // expired is logged as "Invalid token". Only when no flag is set does it include the
            // status code, the call status and the serialized problem.
            string otherDescription;
            if (result.InvalidToken)
                otherDescription = "Invalid token";
            else if (result.TokenExpired)
                otherDescription = "Token expired";
            else if (result.TwoFactorInvalid)
                otherDescription = "Two factor invalid";
            else if (result.TwoFactorRequired)
                otherDescription = "Two factor required";
            else
                otherDescription = $"Statuscode: {result.StatusCode}, Call status: {result.CallStatus}, Problem: {JSON.Serialize(result.Problem)}";
            // The event name carries the version stored by the last successful check, because this
            // failed call does not update it.
            AppCenter.TrackEvent($"Bearer token connectivity error ({Settings.raldeLioVersion})", new System.Collections.Generic.Dictionary<string, string> { { "result", otherDescription }, { "raldeLioURL", (Settings.raldeLioURL ?? "") } });

            // Two-factor flags are not handled here. They end as raldeLioUnreachable when the call
            // status is a network issue or OtherIssue, and otherwise as NotConnected.
            if (result.TokenExpired || result.InvalidToken)
                return ConnectivityResult.TokenExpired;
            else if (result.CallStatus == CallStatusType.HostNotReachable || result.CallStatus == CallStatusType.NoInternetConnection || result.CallStatus == CallStatusType.Timeout || result.CallStatus == CallStatusType.OtherIssue)
                return ConnectivityResult.raldeLioUnreachable;
            else
                return ConnectivityResult.NotConnected;
        }

        public async Task<ConnectivityResult> CheckConnectivityWithCredentials(string userName, string password, string twoFactorCode)
        {
            var headers = new List<KeyValuePair<string, string>>();
            headers.AddRange(
                             new[] {
                                 new KeyValuePair<string, string>("x-ipapp-id", General.IP_APP_ID),
                                 new KeyValuePair<string, string>("x-app-id", General.AppID),
                                 new KeyValuePair<string, string>("Authorization", $"credentials u:{userName} pwd:{password}")
                             });
            // The x-two-factor-code header is added only for a non-blank code. A first attempt
            // without a code can therefore get a TwoFactorRequired reply, which asks the caller
            // for one.
            if (!string.IsNullOrWhiteSpace(twoFactorCode))
                headers.Add(new KeyValuePair<string, string>("x-two-factor-code", twoFactorCode));

            var result = await API.PerformAPICall<string, DTO.Response.Version>(System.Net.Http.HttpMethod.Get, Settings.raldeLioURL.ToString() + "/api/versions/raldelio", headers, null, false);

            // The checks run in order, so an Unauthorized reply for the Administrator account
            // takes priority over the two-factor flags. The name match ignores case under
            // AppCulture and surrounding spaces, so " ADMINISTRATOR " also matches.
            if (result.StatusCode == HttpStatusCode.Unauthorized && userName.ToLower(General.AppCulture).Trim() == "Administrator".ToLower(General.AppCulture).Trim())
                return ConnectivityResult.DeniedAdministratorAccount;
            else if (result.TwoFactorRequired)
                return ConnectivityResult.TwoFactorRequired;
            else if (result.TwoFactorInvalid)
                return ConnectivityResult.TwoFactorInvalid;
            else if (await General.ValidateAPICallResult(result, true))
            {
                // As in the bearer check, a successful probe parses and stores the server version.
                Settings.raldeLioVersion = new System.Version(result.Result.version);
                return ConnectivityResult.Connected;
            }
            else
                return ConnectivityResult.NotConnected;
        }

        public async Task<SamlTwoStepResult> FinishSaml2TwoFactor(string samlID, string twoFactorCode)
        {
            var headers = new List<KeyValuePair<string, string>>();
            headers.AddRange(new[]
            {
                new KeyValuePair<string, string>("x-ipapp-id", General.IP_APP_ID),
                new KeyValuePair<string, string>("x-app-id", General.AppID)
            });
            // new Guid throws when samlID is not a GUID string, and this happens before any
            // request is sent.
            var result = await API.PerformAPICall<SamlTwoStepRequest, SamlTwoStepResult>(System.Net.Http.HttpMethod.Post, Settings.raldeLioURL.ToString() + "/api/bearer_tokens/saml2twostep", headers, new SamlTwoStepRequest { saml_id = new Guid(samlID), two_factor_code = twoFactorCode }, false);

            if (await General.ValidateAPICallResult(result, true))
                return result.Result;
            else
                return null;
        }

        public async Task<int> PostLogOutEventAsync(bool suppressErrorMessages)
        {
            // When offline, the logoff is not sent and 0 is returned. Online, 0 means the call
            // validated and -1 means validation failed.
            if (General.raldeLioReachable)
            {
                var logOutEventResult = await API.PerformAPICall<string>(System.Net.Http.HttpMethod.Post, $"{Settings.raldeLioURL}api/apps/{General.AppID}/logoff");
                if (!await General.ValidateAPICallResult(logOutEventResult, suppressErrorMessages))
                    return -1;
                else
                    return 0;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// None is the enum's default value, so an unset ConnectivityResult reads as None rather
        /// than as any real outcome.
        /// </summary>
        public enum ConnectivityResult
        {
            None,
            Connected,
            NotConnected,
            TwoFactorRequired,
            TokenExpired,
            TwoFactorInvalid,
            raldeLioUnreachable,
            DeniedAdministratorAccount
        }
    }
}
