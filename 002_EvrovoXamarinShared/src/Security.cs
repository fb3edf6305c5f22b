/*
 * Holds the signed-in user's name, password, bearer token and profile fields. In normal execution
 * these live in a secure-storage account; in other execution contexts they live in static fields.
 * Login and LoginSamlTwoFactor check credentials with ConnectionController and TokenController,
 * and SaveLogin then stores the outcome. CheckConnectivity reads that stored state to decide
 * whether a login is needed, fetches or refreshes the token, and sets LastConnectivityCheckResult.
 * That setter raises the connectivity event and, while the result is NotConnected, arms a one-shot
 * retry timer. RefreshBearerTokenAsync renews the token at most once a day unless forced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Auth;
using Evrovo.Xamarin.Shared;
using Evrovo.Xamarin.Shared.DTO.Response;
using static Evrovo.Xamarin.Shared.Controllers.Instances;
using Evrovo.Xamarin.Shared.DTO.Request;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Threading;
using System.Timers;
using Xamarin.Essentials;
using static Evrovo.Xamarin.Shared.Controllers.Implementations.ConnectionController;
using Evrovo.Xamarin.Shared.SecureStorage;

namespace Evrovo.Xamarin.Shared
{
    public static class Security
    {
        /// <summary>
        /// Raised by NotifyLoginComplete with a null sender and the user's language as the
        /// argument.
        /// </summary>
        public static event EventHandler<string> LoginComplete;
        /// <summary>
        /// Raised only when LastConnectivityCheckResult actually changes. The argument is true
        /// exactly when the new value is Success.
        /// </summary>
        public static event EventHandler<bool> raldeLioConnectivityChanged;
        /// <summary>
        /// Raised at the end of LogoutAsync with a null sender and a null argument.
        /// </summary>
        public static event EventHandler<string> LoggedOut;

        /// <summary>
        /// Initial count 1, so CheckPermissions calls run strictly one after another. The release
        /// sits in a finally block, so an exception or an early return cannot leave the semaphore
        /// held.
        /// </summary>
        private static SemaphoreSlim _permissionSemphore = new SemaphoreSlim(1);
        /// <summary>
        /// Read only when the execution context is UnitTest. Only the keys "Camera" and "Location"
        /// are consulted; true grants, false denies, and a missing key counts as granted.
        /// </summary>
        private static Dictionary<string, bool> _unitTestPermissions = new Dictionary<string, bool>();
        public static Dictionary<string, bool> UnitTestPermissions
        {
            get { return _unitTestPermissions; }
            set { _unitTestPermissions = value; }
        }
        private static string _username;
        private static string _password;
        /// <summary>
        /// Null means NeedsToLogin is computed from the URL and the stored credentials; any
        /// assigned value pins the result until it is set back to null.
        /// </summary>
        private static bool? _needsToLogin;
        private static bool? _raldeLioURLSet;
        public static double ConnectivityCheckInterval { get; set; } = Constants.CHECKCONNECTIVITYTIMERINTERVAL; //default check interval is 60 seconds
        private static string _bearerToken;
        private static string _userLanguage;
        private static string _userID;

        /// <summary>
        /// An explicitly assigned value wins; otherwise this is true when the stored raldeLioURL
        /// setting is non-blank.
        /// </summary>
        public static bool raldeLioURLSet
        {
            get
            {
                if (_raldeLioURLSet != null)
                    return _raldeLioURLSet.Value;

                return !string.IsNullOrWhiteSpace(Settings.raldeLioURL);
            }
            set
            {
                _raldeLioURLSet = value;
            }
        }
        /// <summary>
        /// Prefers the in-memory name, which SaveLogin sets only outside normal execution, and
        /// otherwise uses the stored account's Username. Reading it can trigger GetAccount's
        /// migration path; it returns null when no account exists.
        /// </summary>
        public static string UserName
        {
            get
            {
                if ( _username != null)
                    return _username;

                var account = GetAccount();
                return account?.Username;
            }
            set
            {
                _username = value;
            }
        }
        /// <summary>
        /// In normal execution this is an account property, so the setter throws
        /// InvalidOperationException when no account is stored; in other contexts it is a plain
        /// static field.
        /// </summary>
        public static string UserID
        {
            get
            {
                if (General.ExecutionContext == General.ExecutionContextType.Normal)
                  return GetAccountProperty(nameof(UserID));

                return _userID;
            }
            set
            {
                if (General.ExecutionContext == General.ExecutionContextType.Normal)
                    SetAccountProperty(nameof(UserID), value);
                else
                    _userID = value;
            }
        }
        /// <summary>
        /// Unlike UserID, this property always goes through the account, whatever the execution
        /// context.
        /// </summary>
        public static string UserFriendlyName
        {
            get { return GetAccountProperty(nameof(UserFriendlyName)); }
            set { SetAccountProperty(nameof(UserFriendlyName), value); }
        }
        public static string UserLanguage
        {
            get
            {
                if (General.ExecutionContext == General.ExecutionContextType.Normal)
                    return GetAccountProperty(nameof(UserLanguage));

                return _userLanguage;
            }
            set
            {
                if (General.ExecutionContext == General.ExecutionContextType.Normal)
                    SetAccountProperty(nameof(UserLanguage), value);
                else
                    _userLanguage = value;
            }
        }
        /// <summary>
        /// Returns null both when no account is stored and when the account lacks the key.
        /// </summary>
        static string GetAccountProperty(string propertyName)
        {
            var account = GetAccount();
            if (account == null)
                return null;

            if (account.Properties.ContainsKey(propertyName))
                return account.Properties[propertyName];
            else
                return null;
        }
        /// <summary>
        /// Loads the account, edits one property and saves the whole account back. A null value
        /// removes the key, and the account is saved even when the key was absent.
        /// </summary>
        static void SetAccountProperty(string propertyName, string value)
        {
            var account = GetAccount();
            if (account == null)
                throw new InvalidOperationException("Cannot set an account property without an account");

            if (value == null && account.Properties.ContainsKey(propertyName))
                account.Properties.Remove(propertyName);
            else if (value != null)
                account.Properties[propertyName] = value;

            SaveAccount(account);
        }

        /// <summary>
        /// Any non-success result from the server is returned unchanged and nothing is saved. On
        /// success the login is stored under the fixed name "saml2" with no password. The return
        /// value is success whatever the follow-up connectivity check reports.
        /// </summary>
        public static async Task<SamlTwoStepResult.SamlTwoStepResultType> LoginSamlTwoFactor(string samlID, string twoFactorCode)
        {
            // Bearer tokens get their own special logic
            if (Settings.raldeLioVersion < new System.Version("5.7.0.1"))
                Settings.raldeLioVersion = new System.Version("5.7.0.1");

            var result = await ConnectionController.FinishSaml2TwoFactor(samlID, twoFactorCode);
            if (result.result != SamlTwoStepResult.SamlTwoStepResultType.success)
                return result.result;

            // "saml2" needs no password in NeedsToLogin and is skipped for credential re-login in
            // RefreshBearerTokenAsync.
            SaveLogin("saml2", null, result.bearer_token);
            await ConnectionController.CheckConnectivityWithBearerToken();
            return SamlTwoStepResult.SamlTwoStepResultType.success;
        }

        /// <summary>
        /// Outside normal execution all three values go to memory. In normal execution a new
        /// Account holding only the user name, plus the password when it is non-blank, is saved, so
        /// properties held by the earlier stored account are not copied into it. Setting Success at
        /// the end raises the change event if the result differed and stops any retry timer.
        /// </summary>
        internal static void SaveLogin(string username, string password, string bearerToken)
        {
            if (General.ExecutionContext != General.ExecutionContextType.Normal)
            {
                Security.UserName = username;
                Security.Password = password;
                Security.BearerToken = bearerToken;
            }
            else
            {
                var account = new Account { Username = username };
                if (!string.IsNullOrWhiteSpace(password))
                {
                    account.Properties.Add("Password", password);
                }
                SaveAccount(account);
                // This must follow SaveAccount, because the setter reads the account back and
                // throws InvalidOperationException when none exists.
                Security.BearerToken = bearerToken;
            }
            Security.LastConnectivityCheckResult = CheckConnectivityResult.Success;
        }

        /// <summary>
        /// In normal execution the token is stored under the account property "BearerToken". The
        /// setter then calls General.UpdateUserPropertiesFromBearerToken, so user properties follow
        /// every token change, including clearing it with null.
        /// </summary>
        public static string BearerToken
        {
            get
            {
                if (General.ExecutionContext == General.ExecutionContextType.Normal)
                {
                    var account = GetAccount();
                    if (account == null)
                        return null;

                    if (account.Properties.ContainsKey("BearerToken"))
                        return account.Properties["BearerToken"];
                    else
                        return null;
                }
                else
                {
                    return _bearerToken;
                }
            }
            set
            {
                if (General.ExecutionContext == General.ExecutionContextType.Normal)
                {
                    var account = GetAccount();
                    if (account == null)
                        throw new InvalidOperationException("Cannot set a bearer token without an account");

                    if (value == null && account.Properties.ContainsKey("BearerToken"))
                        account.Properties.Remove("BearerToken");
                    else if (value != null)
                        account.Properties["BearerToken"] = value;

                    SaveAccount(account);
                    General.UpdateUserPropertiesFromBearerToken();
                }
                else
                {
                    _bearerToken = value;
                }
            }
        }
        /// <summary>
        /// A non-empty in-memory value wins over the account's "Password" property. The setter
        /// changes memory only; the password is persisted only by SaveLogin.
        /// </summary>
        public static string Password
        {
            get
            {
                if (!string.IsNullOrEmpty(_password))
                    return _password;

                var account = GetAccount();
                if (account != null)
                {
                    if (account.Properties.ContainsKey("Password"))
                        return account.Properties["Password"];
                }
                return null;
            }
            set
            {
                _password = value;
            }
        }

        /// <summary>
        /// For example: with a URL set, the user "saml2" and no password, this is false; with the
        /// user "bob" and a blank password, it is true.
        /// </summary>
        public static bool NeedsToLogin
        {
            get
            {
                if (_needsToLogin != null)
                    return _needsToLogin.Value;

                return (!raldeLioURLSet)
                    || string.IsNullOrWhiteSpace(UserName)
                    || (UserName != "saml2" && string.IsNullOrWhiteSpace(Password));
            }
            set
            {
                _needsToLogin = value;
            }
        }
        /// <summary>
        /// Login returns None when the connectivity result matches none of its cases.
        /// </summary>
        public enum LoginResult
        {
            None = 0,
            Success = 1,
            Failed = 2,
            TwoFactorRequired = 3,
            TwoFactorInvalid = 4,
            DeniedAdministratorAccount = 5,
        }
        public enum CheckConnectivityResult
        {
            None = 0,
            Success = 1,
            NotConnected = 2,
            WrongiProvaVersion = 3,
            NeedsLogin = 4,
        }
        private static CheckConnectivityResult _lastConnectivityCheckResult;
        /// <summary>
        /// This timer exists only while the last result is NotConnected; any other assignment stops
        /// it and sets it to null.
        /// </summary>
        private static System.Timers.Timer _checkConnectivityTimer;
        public static CheckConnectivityResult LastConnectivityCheckResult
        {
            get
            {
                return _lastConnectivityCheckResult;
            }
            set
            {
                if (value != _lastConnectivityCheckResult)
                {
                    _lastConnectivityCheckResult = value;
                    raldeLioConnectivityChanged?.Invoke(null, value == CheckConnectivityResult.Success);
                }

                // The timer logic runs on every assignment, not only on changes. Each NotConnected
                // assignment stops the previous timer and starts a new one, so the retry is pushed
                // back by a full interval each time.
                if (value == CheckConnectivityResult.NotConnected)
                {
                    if (_checkConnectivityTimer != null)
                        _checkConnectivityTimer.Stop();

                    _checkConnectivityTimer = new System.Timers.Timer();
                    // One-shot timer. When it fires, the check below runs, and if it sets
                    // NotConnected again the timer is re-armed, which forms a retry loop until
                    // some other result is reached.
                    _checkConnectivityTimer.AutoReset = false;
                    _checkConnectivityTimer.Elapsed += async (sender, args) =>
                    {
                        await General.InvokeOnMainThreadAsync(async () =>
                        {
                            // No refresh and no dialog, so a background retry never prompts the
                            // user.
                            await Security.CheckConnectivity(false, false);
                        });
                    };

                    // The interval is read when the timer is armed, so a change to
                    // ConnectivityCheckInterval applies from the next arming. System.Timers.Timer
                    // takes the interval in milliseconds.
                    _checkConnectivityTimer.Interval = Security.ConnectivityCheckInterval;
                    _checkConnectivityTimer.Start();
                }
                else if (_checkConnectivityTimer != null)
                {
                    _checkConnectivityTimer.Stop();
                    _checkConnectivityTimer = null;
                }
            }
        }
        /// <summary>
        /// Set whenever RefreshBearerTokenAsync runs to the end, whether or not it obtained a
        /// token; it drives the one-day throttle.
        /// </summary>
        private static DateTime? _lastBearerTokenRefresh;

        /// <summary>
        /// Credentials are checked first. A token is fetched only when the BearerTokens feature is
        /// enabled, otherwise a null token is saved. Results that are not listed reach default and
        /// return None without saving anything.
        /// </summary>
        public static async Task<LoginResult> Login(string username, string password, string twoFactorCode)
        {
            var connectivityResult = await ConnectionController.CheckConnectivityWithCredentials(username, password, twoFactorCode);
            switch (connectivityResult)
            {
                case ConnectivityResult.NotConnected: return LoginResult.Failed;
                case ConnectivityResult.TwoFactorRequired: return LoginResult.TwoFactorRequired;
                case ConnectivityResult.TwoFactorInvalid: return LoginResult.TwoFactorInvalid;
                case ConnectivityResult.DeniedAdministratorAccount: return LoginResult.DeniedAdministratorAccount;
                default: break;
                case ConnectivityResult.Connected:
                    string bearerToken = null;
                    if (General.IsFeatureEnabled(General.Features.BearerTokens))
                    {
                        bearerToken = await TokenController.GetBearerToken(null, username, password, twoFactorCode);
                    }
                    SaveLogin(username, password, bearerToken);
                    return LoginResult.Success;
            }
            return LoginResult.None;
        }

        /// <summary>
        /// Returns the result of the connectivity check. If showConnectionRetryDialog is true, the user will theoretically
        /// be presented with the option to retry or to log out.
        /// </summary>
        /// <param name="refreshBearerToken">Only use if we know the bearer token will expire soon. This usually happens when returning to the app after a long period of inactivity.</param>
        /// <param name="showConnectionRetryDialog"></param>
        /// <returns></returns>
        public static async Task<Security.CheckConnectivityResult> CheckConnectivity(bool refreshBearerToken = false, bool showConnectionRetryDialog = true)
        {
            // When a login is needed, the method returns NeedsLogin before any network access.
            if (NeedsToLogin || !raldeLioURLSet)
            {
                LastConnectivityCheckResult = CheckConnectivityResult.NeedsLogin;
                return LastConnectivityCheckResult;
            }

            if (General.HasInternetConnection)
            {
                ConnectivityResult result;
                if (General.IsFeatureEnabled(General.Features.BearerTokens))
                {
                    // With the feature on but no stored token, for example after a login made
                    // while the feature was off, a token is first fetched with the stored
                    // credentials.
                    if (string.IsNullOrWhiteSpace(Security.BearerToken))
                        Security.BearerToken = await TokenController.GetBearerToken(null, Security.UserName, Security.Password);

                    result = await ConnectionController.CheckConnectivityWithBearerToken();
                    // The expired token is cleared and a forced refresh runs without raising the
                    // expiry event. If that yields a token, the check counts as connected.
                    // refreshBearerToken is reset so that a retry through the dialog does not
                    // refresh a second time.
                    if (result == ConnectivityResult.TokenExpired)
                    {
                        refreshBearerToken = false;
                        BearerToken = null;
                        await RefreshBearerTokenAsync(true, false);
                        if (BearerToken != null)
                            result = ConnectivityResult.Connected;
                    }
                    else if (result == ConnectivityResult.Connected && refreshBearerToken)
                    {
                        // A forced refresh, so the one-day throttle in RefreshBearerTokenAsync
                        // does not skip it.
                        await RefreshBearerTokenAsync(true);
                    }
                }
                else
                {
                    result = await ConnectionController.CheckConnectivityWithCredentials(Security.UserName, Security.Password, null);
                    if (General.IsFeatureEnabled(General.Features.BearerTokens))
                    {
                        // if bearer tokens are available (meaning the login was successful) but the bearer token is empty
                        // (maybe calling RefreshBearerTokenAync forced it to null?) then go get the actual bearer token
                        if (string.IsNullOrWhiteSpace(Security.BearerToken))
                        {
                            Security.BearerToken = await TokenController.GetBearerToken(null, Security.UserName, Security.Password);
                        }
                    }
                }

                // Reaching TokenExpired here means the refresh failed, which maps to NeedsLogin.
                // An unreachable server with dialogs enabled asks the user; every other failure
                // maps to NotConnected.
                if (result != ConnectivityResult.Connected)
                {
                    if (result == ConnectivityResult.TokenExpired)
                        LastConnectivityCheckResult = CheckConnectivityResult.NeedsLogin;

                    else if (result == ConnectivityResult.raldeLioUnreachable && showConnectionRetryDialog)
                    {
                        // The method awaits this main-thread work before returning
                        // LastConnectivityCheckResult, so the value returned reflects the user's
                        // choice or the retried check.
                        await General.InvokeOnMainThreadAsync(async () =>
                        {
                            // can the server be reached? If so, re-check. If not, display an "ok" button to wait until it's back up, or log out.
                            if (await General.AlertService.DisplayAlert("", Translations.ApiTranslations.NoiProvaConnectionError, Translations.ApiTranslations.ReLogin, Translations.ApiTranslations.Retry))
                            {
                                Security.LastConnectivityCheckResult = CheckConnectivityResult.NotConnected;
                            }
                            else
                            {
                                // The retry recurses with the same arguments, so the user can be
                                // asked again on each failure.
                                Security.LastConnectivityCheckResult = await CheckConnectivity(refreshBearerToken, showConnectionRetryDialog);
                            }
                        });
                    }
                    else
                        LastConnectivityCheckResult = CheckConnectivityResult.NotConnected;

                    return LastConnectivityCheckResult;
                }
                else
                {
                        if (Settings.raldeLioVersion >= General.AppMiniProvaVersion)
                        {
                            LastConnectivityCheckResult = CheckConnectivityResult.Success;
                            return LastConnectivityCheckResult;
                        }
                        else
                        {
                            LastConnectivityCheckResult = CheckConnectivityResult.WrongiProvaVersion;
                            return LastConnectivityCheckResult;
                        }
                }
            }
            else if (showConnectionRetryDialog)
            {
                await General.InvokeOnMainThreadAsync(async () =>
                {
                    // no conectivity
                    if (await General.AlertService.DisplayAlert("", Translations.ApiTranslations.NoiProvaConnectionError, Translations.ApiTranslations.ReLogin, Translations.ApiTranslations.Retry))
                    {
                        Security.LastConnectivityCheckResult = CheckConnectivityResult.NotConnected;
                    }
                    else
                    {
                        // This retry passes only refreshBearerToken, so the retried call shows the
                        // dialog again through its default argument.
                        Security.LastConnectivityCheckResult = await CheckConnectivity(refreshBearerToken);
                    }
                });
            }
            else
            {
                LastConnectivityCheckResult = CheckConnectivityResult.NotConnected;
            }

            return LastConnectivityCheckResult;
        }

        /// <summary>
        /// Runs only when forced or when the server is reachable; otherwise nothing happens and the
        /// timestamp stays as it was. An unforced call within 24 hours of the last refresh returns
        /// at once. For example, a refresh at 09:00 UTC on day 1 skips a call at 08:00 UTC on day 2
        /// but not one at 10:00 UTC.
        /// </summary>
        public async static Task RefreshBearerTokenAsync(bool force = false, bool invokeTokenExpiredEvent = true)
        {
            if (force || General.raldeLioReachable)
            {
                if (!force && _lastBearerTokenRefresh != null && _lastBearerTokenRefresh.Value.AddDays(1) >= DateTime.UtcNow)
                    return;

                string bearerToken = null;
                // The current token is tried first; the credentials below are used only if that
                // yields no token.
                if (!string.IsNullOrWhiteSpace(Security.BearerToken))  // try to refresh it
                {
                    bearerToken = await TokenController.GetBearerToken(Security.BearerToken, null, null, null, true);
                }
                if (bearerToken == null && !string.IsNullOrWhiteSpace(Security.UserName) && Security.UserName != "saml2") // try to log in using credentials
                {
                    bearerToken = await TokenController.GetBearerToken(null, Security.UserName, Security.Password);
                    if (bearerToken != null) // if this worked, then the bearer token wasn't actually expired
                    {
                        // Log since this is unusual
                        AppCenter.TrackEvent("Token expired but saved by credentials", new Dictionary<string, string>() { { "raldeLioURL", Settings.raldeLioURL ?? "" } });
                    }
                }

                if (bearerToken == null)
                {
                    // The expiry event fires only when the caller allows it, a server URL is
                    // configured and the device reports Internet access, so an offline device is
                    // not logged out.
                    if (invokeTokenExpiredEvent) // raise event to log out the user
                    {
                        // don't log out if it's just a connectivity error
                        if (!string.IsNullOrWhiteSpace(Settings.raldeLioURL))
                        {
                            var url = new Uri(Settings.raldeLioURL);
                            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                            {
                                General.InvokeTokenExpiredEvent();
                            }
                        }
                    }
                }
                else
                {
                    // In normal execution the setter needs a stored account and throws
                    // InvalidOperationException without one.
                    Security.BearerToken = bearerToken;
                }
                _lastBearerTokenRefresh = DateTime.UtcNow;
            }
        }

        // same result as calling the below method but with only 1 parameter
        public static async Task<PermissionStatus> CheckPermissions(Permission permission, bool requestPermissionsIfNotGranted = true)
        {
            return await CheckPermissions(new Permission[] { permission }, requestPermissionsIfNotGranted);
        }
        /// <summary>
        /// On devices, permissions are checked in order. When requesting is off, the first
        /// permission that is not granted returns Denied at once, whatever its actual status.
        /// Otherwise every missing permission is requested in one call. The result is the first
        /// non-granted status, in argument order, among the permissions present in the request
        /// results, or Granted.
        /// </summary>
        public static async Task<PermissionStatus> CheckPermissions(Permission[] permissions, bool requestPermissionsIfNotGranted = true)
        {
            await _permissionSemphore.WaitAsync();
            try
            {
                if (General.ExecutionContext != General.ExecutionContextType.UnitTest)
                {
                    List<Permission> permissionsToRequest = new List<Permission>();
                    foreach (var permission in permissions)
                    {
                        var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
                        if (status != PermissionStatus.Granted)
                        {
                            if (requestPermissionsIfNotGranted)
                                permissionsToRequest.Add(permission);
                            else
                                return PermissionStatus.Denied;
                        }
                    }

                    if (permissionsToRequest.Count > 0)
                    {
                        var requestResults = await CrossPermissions.Current.RequestPermissionsAsync(permissionsToRequest.ToArray());

                        // sometimes the permission request box is already open, which causes the call to RequestPermissionsAsync to return an empty dictionary
                        int retryCount = 0;
                        // An empty result dictionary is retried up to 20 times, one second apart,
                        // which adds at most about 20 seconds.
                        while (requestResults.Count == 0 && retryCount < 20)
                        {
                            retryCount++;
                            await Task.Delay(1000);
                            requestResults = await CrossPermissions.Current.RequestPermissionsAsync(permissionsToRequest.ToArray());
                        }

                        // the function will return the first permission that fails to be granted, in the order they were sorted in the 'permissions' argument
                        foreach (var permission in permissionsToRequest)
                        {
                            if (requestResults.ContainsKey(permission) && requestResults[permission] != PermissionStatus.Granted)
                                return requestResults[permission];
                        }
                    }
                    return PermissionStatus.Granted;
                }
                else
                {
                    // executing inside unit test application
                    foreach (var permission in permissions)
                    {
                        if (permission == Permission.Camera && Security.UnitTestPermissions.ContainsKey("Camera"))
                        {
                            if (Security.UnitTestPermissions["Camera"])
                                return PermissionStatus.Granted;
                            else
                                return PermissionStatus.Denied;
                        }
                        if (permission == Permission.LocationWhenInUse && Security.UnitTestPermissions.ContainsKey("Location"))
                        {
                            if (Security.UnitTestPermissions["Location"])
                                return PermissionStatus.Granted;
                            else
                                return PermissionStatus.Denied;
                        }
                    }
                    return PermissionStatus.Granted;
                }
            }
            finally
            {
                _permissionSemphore.Release();
            }
        }


        /// <summary>
        /// The logout event is posted only when the PostLogoutEvent feature is on. In normal
        /// execution every Xamarin.Essentials secure-storage entry is removed, not just this
        /// account. Values held in static fields are left as they are.
        /// </summary>
        public static async Task LogoutAsync()
        {
            if (General.IsFeatureEnabled(General.Features.PostLogoutEvent))
            {
                // notify raldeLio that an external app is logging out, so it can refresh its session
                await ConnectionController.PostLogOutEventAsync(false);
            }

            if (General.ExecutionContext == General.ExecutionContextType.Normal)
            {
                global::Xamarin.Essentials.SecureStorage.RemoveAll();
            }

            Settings.FeedbackAddressFilled = false;
            LoggedOut?.Invoke(null, null);
        }
        /// <summary>
        /// Looks up the first account for General.AppName in SecureStorageAccountStore and blocks
        /// until it is found. If none is found, accounts are migrated from the Xamarin.Auth
        /// AccountStore, the first old entry is deleted, and the lookup is repeated. The method
        /// returns null if it still finds nothing, so every miss repeats the migration attempt.
        /// </summary>
        static Account GetAccount() 
        {
            Task<Account> task = Task.Run(async () =>
             {
                 return (await SecureStorageAccountStore.FindAccountsForServiceAsync(General.AppName)).FirstOrDefault();
             });

            // The async work runs on the thread pool inside Task.Run, so its continuations do not
            // need the blocked calling thread. Failures surface as an AggregateException from
            // WaitAll.
            Task.WaitAll(task);
            if (task.Result == null)
            {
                Task task2 = Task.Run(async () =>
                {
                    await SecureStorageAccountStore.MigrateAllAccountsAsync(General.AppName, AccountStore.Create().FindAccountsForService(General.AppName));
                    // delete the original non-authenticated storage account from the keychain
                    var account = AccountStore.Create().FindAccountsForService(General.AppName).FirstOrDefault();
                    if (account != null)
                        AccountStore.Create().Delete(account, General.AppName);
                });
                Task.WaitAll(task2);
            }
            else
                return task.Result;

            task = Task.Run(async () =>
            {
                return (await SecureStorageAccountStore.FindAccountsForServiceAsync(General.AppName)).FirstOrDefault();
            });
            Task.WaitAll(task);

            return task.Result;
        }
        /// <summary>
        /// Blocks the caller until the save completes; a failure surfaces as an AggregateException
        /// from WaitAll.
        /// </summary>
        static void SaveAccount(Account account) 
        {
            Task task = Task.Run(async () => 
            {
                await SecureStorageAccountStore.SaveAsync(account, General.AppName);
            });
            Task.WaitAll(task);
        }
        internal static void NotifyLoginComplete()
        {
            // In normal execution UserLanguage is read from the stored account, so it is null when
            // no account or property exists.
            LoginComplete?.Invoke(null, UserLanguage);
        }
    }
}
