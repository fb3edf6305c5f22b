/*
 * Drives the login screen: a server address is typed in or read from a QR code, checked by
 * CheckiProvaURLAsync, and the reply decides whether a credentials form or a SAML web page is
 * shown. Credentials go through the static Login.PerformLogin, which checks the address again
 * before trying them, and its ResultType picks which flag or message the view model sets. The SAML
 * page calls back through Saml2JavascriptActions, either finishing with a bearer token or
 * switching to a two-factor step that PerformLoginAsync completes using SamlID. Every successful
 * path ends in LoginCompleteAsync, and IsBusy brackets each server call so the bound commands stay
 * disabled meanwhile.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Evrovo.Xamarin.Shared.Alerting;
using Evrovo.Xamarin.Shared.Controllers;
using static Evrovo.Xamarin.Shared.Controllers.Instances;
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.DTO;
using Evrovo.Xamarin.Shared.DTO.Response;
using Evrovo.Xamarin.Shared.Interfaces;
using Evrovo.Xamarin.Shared.Views;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Login
{
    /// <summary>
    /// Outcome of Login.PerformLogin; ErrorDescription is only filled when Result is
    /// raldeLioUnReachable.
    /// </summary>
    public class LoginResult
    {
        public ResultType Result { get; set; }
        public string ErrorDescription { get; set; }

    }
    /// <summary>
    /// Static entry points used by LoginViewModel; each forwards to General or Security and
    /// translates the reply into this namespace's result types.
    /// </summary>
    public static class Login
    {
        /// <summary>
        /// Checks the server address first and only tries the credentials when that check succeeds,
        /// so every address failure is reported as raldeLioUnReachable.
        /// </summary>
        public static async Task<LoginResult> PerformLogin(string userName, string password, string raldeLioURL, string twoFactorCode, ILoginTranslations loginTranslations)
        {
            // Result starts as Success and keeps that value unless one of the two checks below
            // replaces it.
            LoginResult result = new LoginResult();
            result.Result = ResultType.Success;
            ValidateiProvaURLResult validationResult = await General.SetiProvaURL(raldeLioURL);
            // Any address failure becomes raldeLioUnReachable; only the message differs by failure
            // kind.
            if (validationResult.Result != raldeLioURLResult.Success)
            {
                result.Result = ResultType.raldeLioUnReachable;
                if (validationResult.Result == raldeLioURLResult.NoInternetConnection)
                {
                    result.ErrorDescription = Translations.ApiTranslations.NoInternetMessageLogin;
                }
                else if (validationResult.Result == raldeLioURLResult.HostUnreachable)
                {
                    result.ErrorDescription = Translations.ApiTranslations.RaldeLioUnReachableText;
                }
                else
                {
                    // Failure kinds other than the two above pass the checker's own FailureReason
                    // through unchanged.
                    result.ErrorDescription = validationResult.FailureReason;
                }
            }
            // Because Result was changed on any address failure, the credentials are sent only
            // after the address was accepted.
            if (result.Result == ResultType.Success)
            {
                Security.LoginResult loginResult = await Security.Login(userName, password, twoFactorCode);
                // Any Security.LoginResult value not matched in this chain leaves Result at
                // Success.
                if (loginResult == Security.LoginResult.Failed)
                {
                    result.Result = ResultType.InvalidCredentials;
                }
                else if (loginResult == Security.LoginResult.TwoFactorRequired)
                {
                    result.Result = ResultType.TwoFactorRequired;
                }
                else if (loginResult == Security.LoginResult.TwoFactorInvalid)
                {
                    result.Result = ResultType.TwoFactorInvalid;
                }
                else if (loginResult == Security.LoginResult.DeniedAdministratorAccount)
                {
                    result.Result = ResultType.DeniedAdministratorAccount;
                }
            }
            return result;
        }
        /// <summary>
        /// Records a login from a SAML bearer token; the token replaces a password, which is passed
        /// as null.
        /// </summary>
        public static void PerformLogin(string bearerToken)
        {
            if (Settings.raldeLioVersion < new System.Version("5.6.1.0"))
            {
                Settings.raldeLioVersion = new System.Version("5.6.1.0");
            }
            Security.SaveLogin("saml2", null, bearerToken);
        }
        /// <summary>
        /// Same address check that PerformLogin runs first, used alone when only the address is
        /// entered.
        /// </summary>
        public static async Task<ValidateiProvaURLResult> ValidateiProvaURL(string raldeLioURL)
        {
            return await General.SetiProvaURL(raldeLioURL);
        }
        /// <summary>
        /// Finishes a SAML login that stopped for a second factor, pairing the id the SAML page
        /// reported with the typed code.
        /// </summary>
        internal static async Task<SamlTwoStepResult.SamlTwoStepResultType> PerformSamlTwoStepLogin(string samlID, string twoFactorCode)
        {
            return await Security.LoginSamlTwoFactor(samlID, twoFactorCode);
        }
    }

   
    /// <summary>
    /// Holds the login screen state as bindable properties; the flags ScanOptionModeEnabled,
    /// ManualDataEnterModeEnabled, raldeLioURLOKNoSaml2, raldeLioURLOkSaml2 and TwoFactorRequired
    /// pick the visible panel and are switched together by the methods below, so a change to one
    /// step usually needs the matching flags in the others.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        string _userName = "";
        string _password = "";
        string _raldelioURL = "";
        string _raldelioURLError = "";

        string _twoFactorCode = "";

        string _saml2HtmlSource = "";



        ILoginTranslations _loginTranslations;
        /// <summary>
        /// Called once a login has fully succeeded, in LoginCompleteAsync.
        /// </summary>
        ILoginExecutor _executor;
        string _backgroundImage;


        bool _manualDataEnterModeEnabled;
        bool _scanOptionModeEnabled;
        bool _isBusy;

        bool _missingUserName;
        bool _missingPassword;
        bool _missingiProvaURL;

        bool _twoFactorRequired;
        bool _missingTwoFactorCode;

        bool _raldeLioURLOKNoSaml2;
        bool _raldeLioURLOkSaml2;

        bool _validatingiProvaURL;

        /// <summary>
        /// Non-blank only after the SAML page asked for a two-step code; it sends PerformLoginAsync
        /// and NavigateToCredentialsPage down their SAML branches, and NavigateToChangeiProvaURL
        /// clears it.
        /// </summary>
        string _samlID;

        /// <summary>
        /// True only while InitViewModelAsync tries the stored login.
        /// </summary>
        bool _reLoginMode;

        /// <summary>
        /// Makes InitViewModelAsync run its body once, however often the page appears.
        /// </summary>
        bool _initialized;

        bool _isDebug;

        public bool IsDebug
        {
            get
            {
                return _isDebug;
            }
            set
            {
                _isDebug = value;
                NotifyPropertyChanged(nameof(IsDebug));
            }
        }
        /// <summary>
        /// A new array is built on each read; the web view runs the callback whose ActionName
        /// matches the name the page script invokes.
        /// </summary>
        public HybridWebView.JavascriptAction[] Saml2JavascriptActions
        {
            get
            {
                return new HybridWebView.JavascriptAction[]
                {
                    new HybridWebView.JavascriptAction()
                    {
                        ActionName = "Saml2Complete",
                        Callback = _OnSaml2Complete
                    },
                    new HybridWebView.JavascriptAction()
                    {
                        ActionName = "Saml2TwoStep",
                        Callback = _OnSaml2TwoStep
                    },
                };
            }
        }
        /// <summary>
        /// The web view may call this off the UI thread, so the work is posted to the main thread;
        /// the finally block clears IsBusy even when LoginCompleteAsync throws.
        /// </summary>
        private void _OnSaml2Complete(string token)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    IsBusy = true;
                    Login.PerformLogin(token);
                    await LoginCompleteAsync();
                }
                finally
                {
                    IsBusy = false;
                }
            });

        }
        /// <summary>
        /// Hides the SAML page and shows the code field; the next PerformLoginAsync sees the
        /// non-blank SamlID and sends the code with it.
        /// </summary>
        private void _OnSaml2TwoStep(string samlID)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                TwoFactorRequired = true;
                raldeLioURLOkSaml2 = false;
                SamlID = samlID;
            });
        }

        public string SamlID
        {
            get
            {
                return _samlID;
            }
            set
            {
                _samlID = value;
                NotifyPropertyChanged(nameof(SamlID));
            }
        }

        public ImageSource BackgroundImageSource
        {
            get
            {
                // Creates a new ImageSource from the file name given to the constructor on each
                // read.
                return ImageSource.FromFile(_backgroundImage);
            }
        }

        public ILoginTranslations Translations
        {
            get
            {
                return _loginTranslations;
            }
        }

        public Command EnterManuallyCommand { get; }
        public Command SwitchToQRScanModeCommand { get; }
        public Command PerformLoginCommand { get; }
        public Command ScanQRCodeCommand { get; }
        public Command CheckiProvaURLCommand { get; }
        public Command ChangeiProvaURLCommand { get; }
        public Command AppearingCommand { get; }
        public Command CancelVerificationCodeCommand { get; }

        public string Saml2HtmlSource
        {
            get
            {
                return _saml2HtmlSource;
            }
            set
            {
                _saml2HtmlSource = value;
                NotifyPropertyChanged(nameof(Saml2HtmlSource));
            }
        }

        public bool raldeLioURLOkSaml2
        {
            get
            {
                return _raldeLioURLOkSaml2;
            }
            set
            {
                _raldeLioURLOkSaml2 = value;
                NotifyPropertyChanged(nameof(raldeLioURLOkSaml2));
            }
        }

        public bool raldeLioURLOKNoSaml2
        {
            get
            {
                return _raldeLioURLOKNoSaml2;
            }
            set
            {
                _raldeLioURLOKNoSaml2 = value;
                NotifyPropertyChanged(nameof(raldeLioURLOKNoSaml2));
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                NotifyPropertyChanged(nameof(UserName));
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                NotifyPropertyChanged(nameof(Password));
            }
        }
        public bool ReLoginMode
        {
            get
            {
                return _reLoginMode;
            }
            set
            {
                _reLoginMode = value;
                NotifyPropertyChanged(nameof(ReLoginMode));
            }
        }
        public string raldeLioURL
        {
            get
            {
                return _raldelioURL;
            }
            set
            {
                _raldelioURL = value;
                // Editing the address clears any error left from the previous check.
                raldeLioURLError = "";
                NotifyPropertyChanged(nameof(raldeLioURL));
            }
        }

        public bool ManualDataEnterModeEnabled
        {
            get
            {
                return _manualDataEnterModeEnabled;
            }
            set
            {
                _manualDataEnterModeEnabled = value;
                NotifyPropertyChanged(nameof(ManualDataEnterModeEnabled));
            }
        }

        public bool ScanOptionModeEnabled
        {
            get
            {
                return _scanOptionModeEnabled;
            }
            set
            {
                _scanOptionModeEnabled = value;
                NotifyPropertyChanged(nameof(ScanOptionModeEnabled));
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            private set
            {
                _isBusy = value;
                NotifyPropertyChanged(nameof(IsBusy));
                // The three commands built with a !IsBusy guard are refreshed here so bound
                // buttons enable and disable as work starts and ends.
                PerformLoginCommand.ChangeCanExecute();
                CheckiProvaURLCommand.ChangeCanExecute();
                ScanQRCodeCommand.ChangeCanExecute();
            }
        }

        public bool ValidatingiProvaURL
        {
            get
            {
                return _validatingiProvaURL;
            }
            set
            {
                _validatingiProvaURL = value;
                NotifyPropertyChanged(nameof(ValidatingiProvaURL));
            }
        }



        public bool MissingUserName
        {
            get
            {
                return _missingUserName;
            }
            private set
            {
                _missingUserName = value;
                NotifyPropertyChanged(nameof(MissingUserName));
            }
        }

        public bool MissingPassword
        {
            get
            {
                return _missingPassword;
            }
            private set
            {
                _missingPassword = value;
                NotifyPropertyChanged(nameof(MissingPassword));
            }
        }

        public bool MissingiProvaURL
        {
            get
            {
                return _missingiProvaURL;
            }
            private set
            {
                _missingiProvaURL = value;
                NotifyPropertyChanged(nameof(MissingiProvaURL));
            }
        }

        public string raldeLioURLError
        {
            get
            {
                return _raldelioURLError;
            }
            private set
            {
                _raldelioURLError = value;
                NotifyPropertyChanged(nameof(raldeLioURLError));
            }
        }

        public bool TwoFactorRequired
        {
            get
            {
                return _twoFactorRequired;
            }
            set
            {
                _twoFactorRequired = value;
                NotifyPropertyChanged(nameof(TwoFactorRequired));
            }
        }

        public string TwoFactorCode
        {
            get
            {
                return _twoFactorCode;
            }
            set
            {
                _twoFactorCode = value;
                NotifyPropertyChanged(nameof(TwoFactorCode));
            }
        }

        public bool MissingTwoFactorCode
        {
            get
            {
                return _missingTwoFactorCode;
            }
            set
            {
                _missingTwoFactorCode = value;
                NotifyPropertyChanged(nameof(MissingTwoFactorCode));
            }
        }

        public LoginViewModel(ILoginTranslations translations, ILoginExecutor executor, string backgroundImage)
        {
            _loginTranslations = translations;
            // Sets the field, not the property, so no change event is raised and raldeLioURLError
            // stays untouched.
            _raldelioURL = _loginTranslations.TypeHereTextPlaceholder + ".raldelio.nl";
            _executor = executor;
            _backgroundImage = backgroundImage;
            EnterManuallyCommand = new Command(SwitchToManualDataEnterMode);
            SwitchToQRScanModeCommand = new Command(SwitchToQRScanMode);
            // Commands with a !IsBusy predicate cannot start while another server call is running.
            PerformLoginCommand = new Command(async () => await PerformLoginAsync(), () => !IsBusy);
            ScanQRCodeCommand = new Command(async () => await ScanQRCodeAsync(), () => !IsBusy);
            CheckiProvaURLCommand = new Command(async () => await CheckiProvaURLAsync(false), () => !IsBusy);
            ChangeiProvaURLCommand = new Command(NavigateToChangeiProvaURL);
            // Appearing can fire many times; InitViewModelAsync itself does its work only once.
            AppearingCommand = new Command(async () => await InitViewModelAsync());
            CancelVerificationCodeCommand = new Command(() => CancelVerificationCode(), () => !IsBusy);
            ManualDataEnterModeEnabled = false;
            ScanOptionModeEnabled = true;
            IsDebug = false;
        }
        /// <summary>
        /// On first appearance with a saved address, refills the address and, if online, checks it;
        /// when the server needs no SAML and a stored user name exists, it logs in again with the
        /// stored credentials.
        /// </summary>
        public async Task InitViewModelAsync()
        {
            if (!_initialized)
            {
                // Set before the first await, so an appearance during the awaits below does not
                // start a second attempt.
                _initialized = true;
                if (Security.raldeLioURLSet)
                {
                    raldeLioURL = Settings.raldeLioURL;
                    if (General.HasInternetConnection)
                    {
                        ReLoginMode = true;
                        await CheckiProvaURLAsync(false);
                        // Automatic login is skipped when the check failed or selected SAML, since
                        // raldeLioURLOKNoSaml2 is then false.
                        if (raldeLioURLOKNoSaml2 && !string.IsNullOrWhiteSpace(Security.UserName))
                        {
                            UserName = Security.UserName;
                            Password = Security.Password;
                            await PerformLoginAsync();
                        }
                    }
                    // Reset whether or not an attempt was made, also when there was no internet
                    // connection.
                    ReLoginMode = false;
                }
            }
        }

        /// <summary>
        /// Returns to address entry, clearing the two-factor step, the SAML page, the SAML id and
        /// any address error.
        /// </summary>
        public void NavigateToChangeiProvaURL()
        {
            TwoFactorRequired = false;
            MissingiProvaURL = false;
            ManualDataEnterModeEnabled = true;
            raldeLioURLOKNoSaml2 = false;
            raldeLioURLOkSaml2 = false;
            Saml2HtmlSource = "";
            SamlID = "";
            raldeLioURLError = "";
            TwoFactorCode = "";
        }

        public void SwitchToManualDataEnterMode()
        {
            ManualDataEnterModeEnabled = true;
            ScanOptionModeEnabled = false;
        }

        public void CancelVerificationCode()
        {
            NavigateToCredentialsPage();
        }

        public void NavigateToCredentialsPage()
        {
            // A SAML login has no credentials form to return to, so it falls back to address
            // entry.
            if (!string.IsNullOrWhiteSpace(SamlID))
            {
                NavigateToChangeiProvaURL();
            }
            else
            {
                TwoFactorCode = "";
                TwoFactorRequired = false;
                ManualDataEnterModeEnabled = false;
                // Shows the credentials form again and leaves the two-factor step.
                raldeLioURLOKNoSaml2 = true;
                ReLoginMode = false;
            }
        }

        public void SwitchToQRScanMode()
        {
            ManualDataEnterModeEnabled = false;
            ScanOptionModeEnabled = true;
        }

        /// <summary>
        /// Validates the fields, then logs in either through the SAML two-step call when SamlID is
        /// set or through Login.PerformLogin with the typed credentials, setting flags for each
        /// failure.
        /// </summary>
        public async Task PerformLoginAsync()
        {
            // Flags from an earlier attempt are cleared so only this attempt's problems are shown.
            ResetErrors();
            if (!string.IsNullOrWhiteSpace(SamlID))
            {
                if (TwoFactorRequired && string.IsNullOrWhiteSpace(TwoFactorCode))
                {
                    MissingTwoFactorCode = true;
                }
                // A blank code only raises the flag; no server call is made.
                if (!MissingTwoFactorCode)
                {
                    try
                    {
                        IsBusy = true;
                        var result = await Login.PerformSamlTwoStepLogin(SamlID, TwoFactorCode);
                        switch (result)
                        {
                            case SamlTwoStepResult.SamlTwoStepResultType.success:
                                await LoginCompleteAsync();
                                break;
                            // Result values other than these two change nothing here apart from
                            // IsBusy.
                            case SamlTwoStepResult.SamlTwoStepResultType.invalid_two_factor_code:
                                MissingTwoFactorCode = true;
                                break;
                        }
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(UserName))
                {
                    MissingUserName = true;
                }
                if (string.IsNullOrWhiteSpace(Password))
                {
                    MissingPassword = true;
                }

                if (TwoFactorRequired && string.IsNullOrWhiteSpace(TwoFactorCode))
                {
                    MissingTwoFactorCode = true;
                }
                // The server is contacted only when every missing-field flag is clear.
                if (!MissingUserName && !MissingPassword && !MissingiProvaURL && !MissingTwoFactorCode)
                {
                    try
                    {
                        IsBusy = true;
                        // raldeLioURL is validated again inside PerformLogin before the
                        // credentials are sent.
                        var result = await Login.PerformLogin(UserName, Password, raldeLioURL, TwoFactorCode, this.Translations);
                        switch (result.Result)
                        {
                            case ResultType.Success:
                                await LoginCompleteAsync();
                                break;
                            // Switches to code entry; the next call sends the same UserName and
                            // Password together with TwoFactorCode.
                            case ResultType.TwoFactorRequired:
                                TwoFactorRequired = true;
                                ScanOptionModeEnabled = false;
                                ManualDataEnterModeEnabled = false;
                                raldeLioURLOKNoSaml2 = false;
                                break;
                            case ResultType.raldeLioUnReachable:
                                raldeLioURLError = result.ErrorDescription;
                                break;
                            case ResultType.InvalidCredentials:
                                // Wrong credentials are shown through the password field's flag.
                                MissingPassword = true;
                                break;
                            case ResultType.TwoFactorInvalid:
                                MissingTwoFactorCode = true;
                                break;
                            case ResultType.DeniedAdministratorAccount:
                                await AlertService.DisplayAlert("", _loginTranslations.DeniedAdministratorAccount, _loginTranslations.OK);
                                UserName = "";
                                Password = "";
                                // SamlID is blank on this branch, so this returns to the now empty
                                // credentials form.
                                NavigateToCredentialsPage();
                                break;
                            default:
                                // Any other result is shown as an alert with ErrorDescription.
                                await AlertService.DisplayAlert("", result.ErrorDescription, _loginTranslations.OK);
                                break;
                        }
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// Normalizes and checks raldeLioURL and, on success, shows either the credentials form or
        /// the SAML page; fromScan is true when the address came from a QR code, which turns inline
        /// errors into alerts and returns to scan mode on failure.
        /// </summary>
        public async Task CheckiProvaURLAsync(bool fromScan)
        {
            try
            {

                IsBusy = true;
                ValidatingiProvaURL = true;
                ResetErrors();
                if (string.IsNullOrWhiteSpace(raldeLioURL))
                {
                    MissingiProvaURL = true;
                }
                if (!MissingiProvaURL)
                {
                    if (!raldeLioURL.Contains("://"))
                    {
                        raldeLioURL = "https://" + raldeLioURL;
                    }
                    if (!IsDebug && !raldeLioURL.StartsWith("https://"))
                    {
                        await AlertService.DisplayAlert("", _loginTranslations.NoHttpsUrl + " (HttpUrl)", _loginTranslations.OK);
                        // Returning here still runs the finally block, so IsBusy and
                        // ValidatingiProvaURL are cleared.
                        return;
                    }
                    var result = await Login.ValidateiProvaURL(raldeLioURL);
                    // The result name, plus the status code's name when one is set, e.g.
                    // HostUnreachable with NotFound gives "HostUnreachable - NotFound"; a
                    // StatusCode of 0 adds nothing.
                    string errorNumber = result.Result.ToString();
                    if (result.StatusCode != 0)
                    {
                        errorNumber += " - " + result.StatusCode.ToString();
                    }
                    switch (result.Result)
                    {
                        case raldeLioURLResult.Success:
                            // Clears credentials from any earlier server; processQRCodeAsync sets
                            // UserName only after this method returns, so a scanned user name
                            // survives.
                            UserName = "";
                            Password = "";
                            ScanOptionModeEnabled = false;
                            ManualDataEnterModeEnabled = false;
                            // A null Saml2Data selects the credentials form; otherwise the SAML
                            // page is built and shown in the web view.
                            if (result.Saml2Data == null)
                            {
                                raldeLioURLOKNoSaml2 = true;
                            }
                            else
                            {
                                raldeLioURLOkSaml2 = true;
                                string javascriptData = "Saml2.init(" + JSON.Serialize(result.Saml2Data) + ");";
                                // HtmlAttributeEncode keeps the quotes in the JSON from ending the
                                // onload attribute early.
                                Saml2HtmlSource = "<html><head><script src=\"Js/Saml2.js\"></script><script src=\"Js/HybridWebViewBridge.js\"></script></head><body style=\"padding:0;margin:0\" onload=\"" + HttpUtility.HtmlAttributeEncode(javascriptData) + "\"></body></html>";
                            }
                            break;
                        case raldeLioURLResult.HostUnreachable:
                            // From a scan there is no address field to mark, so the error is an
                            // alert and the scanner option returns; typed addresses get an inline
                            // error instead.
                            if (fromScan)
                            {
                                await AlertService.DisplayAlert("", result.FailureReason + " (" + errorNumber + ")", _loginTranslations.OK);

                                ManualDataEnterModeEnabled = false;
                                ScanOptionModeEnabled = true;
                            }
                            else
                            {
                                raldeLioURLError = result.FailureReason + " (" + errorNumber + ")";
                            }
                            break;
                        default:
                            // Every other failure is an alert in both modes.
                            await AlertService.DisplayAlert("", result.FailureReason + " (" + errorNumber + ")", _loginTranslations.OK);
                            if (fromScan)
                            {
                                ManualDataEnterModeEnabled = false;
                                ScanOptionModeEnabled = true;
                            }
                            break;
                    }
                }
            }
            finally
            {
                IsBusy = false;
                ValidatingiProvaURL = false;
            }
        }

        /// <summary>
        /// After the camera permission is granted, pushes a modal scanner page; an accepted code
        /// closes it and is handed to processQRCodeAsync.
        /// </summary>
        public async Task ScanQRCodeAsync()
        {
            try
            {
                IsBusy = true;
                var permissionStatus = await Security.CheckPermissions(Plugin.Permissions.Abstractions.Permission.Camera, true);
                if (permissionStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    ZXing.Net.Mobile.Forms.ZXingScannerPage scanPage = null;
                    // Created but not started; Appearing starts it, and by then scanPage is
                    // assigned. It refocuses the camera every two seconds until scanning stops.
                    System.Threading.Tasks.Task focusTask = new System.Threading.Tasks.Task(() =>
                    {
                        while (scanPage.IsScanning)
                        {
                            System.Threading.Thread.Sleep(2000);
                            scanPage.AutoFocus(0, 0);

                        }
                    });
                    // Under unit tests the page is built without the QR overlay.
                    if (General.ExecutionContext != General.ExecutionContextType.UnitTest)
                    {
                        scanPage = new ZXing.Net.Mobile.Forms.ZXingScannerPage(null, new QRScannerOverlay(_loginTranslations));
                    }
                    else
                    {
                        scanPage = new ZXing.Net.Mobile.Forms.ZXingScannerPage(null);
                    }
                    NavigationPage.SetHasNavigationBar(scanPage, false);
                    bool finishedScan = false;
                    scanPage.IsScanning = true;
                    scanPage.OnScanResult += (result) =>
                    {
                        // Once a code is accepted, further scan results are ignored.
                        if (!finishedScan)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // An eight-character alphanumeric text is treated as an old code:
                                // an alert is shown and scanning goes on.
                                if (result.Text.Length == 8 && Regex.IsMatch(result.Text, @"^[a-zA-Z0-9]+$"))
                                {
                                    await General.DisplayAlertAsync(_loginTranslations.OldQRCodeTitle, _loginTranslations.OldQRCodeDescription, _loginTranslations.OK);
                                }
                                else
                                {
                                    finishedScan = true;
                                    scanPage.IsScanning = false;

                                    // The scanner is closed before processing so the alerts and
                                    // panels that follow appear on the login page.
                                    await NavigationService.GoBackAsync();
                                    processQRCodeAsync(result.Text);
                                }
                            });
                        }
                    };

                    scanPage.Appearing += (sender, e) =>
                    {
                        focusTask.Start();
                    };

                    // Returns once the page is pushed, so IsBusy is cleared while the scanner is
                    // still open.
                    await NavigationService.PushModalAsync(scanPage);
                }
                else
                {
                    await AlertService.DisplayAlert(Translations.CameraDisabledTitle, Translations.CameraDisabledDescription, Translations.OK);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        async void processQRCodeAsync(string result)
        {
            try
            {
                byte[] data = Convert.FromBase64String(result);
                string qrText = Encoding.UTF8.GetString(data, 0, data.Length);
                // Empty pieces are dropped, so "a||||b" gives ["a", "b"].
                string[] splitted = qrText.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                raldeLioURL = splitted[0];
                await CheckiProvaURLAsync(true);
                // A payload with only one piece fails here, after the address check already ran.
                UserName = splitted[1];
            }
            catch
            {
                // Bad Base64, a missing user name or a throw from the address check all end here,
                // back in scan mode.
                await AlertService.DisplayAlert("", _loginTranslations.InvalidQRCodeText, _loginTranslations.OK);
                ManualDataEnterModeEnabled = false;
                ScanOptionModeEnabled = true;
            }
        }

        /// <summary>
        /// The executor runs before Security is told that login is complete.
        /// </summary>
        async Task LoginCompleteAsync()
        {
            await _executor.LoginCompleteAsync();
            Security.NotifyLoginComplete();
        }

        /// <summary>
        /// Clears only the missing-field flags; raldeLioURLError is left as it is.
        /// </summary>
        void ResetErrors()
        {
            MissingUserName = false;
            MissingPassword = false;
            MissingiProvaURL = false;
            MissingTwoFactorCode = false;
        }
    }
}
