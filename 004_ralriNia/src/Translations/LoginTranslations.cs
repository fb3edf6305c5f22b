/*
 * Gathers the login, QR scanner and hybrid web view texts in one object. It inherits HintLabel and
 * QRScannerTitle from QRScannerOverlayTranslations, which already satisfy IQRScannerTranslations.
 * The remaining properties each read an AppResources entry on access.
 */
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.ViewModels.Login;
using ralriNia.Languages;

namespace ralriNia.Translations
{
    /// <summary>
    /// Listing IQRScannerTranslations again adds no members; the base class provides its
    /// implementation.
    /// </summary>
    public class LoginTranslations : QRScannerOverlayTranslations, ILoginTranslations, IQRScannerTranslations, IHybridWebViewTranslations
    {
        public string WelcomeTextLabel => AppResources.welcomeTextLabel;
        public string LoginTextLabel => AppResources.loginTextLabel;
        public string ViaQR => AppResources.ViaQR;
        public string ViaCredentials => AppResources.ViaCredentials;
        public string Back => AppResources.Back;
        public string UsernameLabel => AppResources.usernameLabel;
        public string Username => AppResources.username;
        public string PasswordLabel => AppResources.passwordLabel;
        public string Password => AppResources.password;
        public string raldeLioURLLabel => AppResources.raldeLioURLLabel;
        public string raldeLioURL => AppResources.raldeLioURL;
        public string LoginButton => AppResources.loginButton;
        /// <summary>
        /// Reads the same Ok key that the other translation classes use.
        /// </summary>
        public string OK => AppResources.Ok;
        public string InvalidQRCodeText => AppResources.InvalidQRCodeText;
        public string TwoFactorCode => AppResources.TwoFactorCode;
        public string TwoFactorCodeInstruction => AppResources.TwoFactorCodeInstruction;
        public string Continue => AppResources.Continue;
        public string TypeHereTextPlaceholder => AppResources.TypeHereTextPlaceholder;
        public string OldQRCodeTitle => AppResources.OldQRCodeTitle;
        public string OldQRCodeDescription => AppResources.OldQRCodeDescription;
        /// <summary>
        /// Shows the general invalid-URL text rather than a message specific to HTTPS.
        /// </summary>
        public string NoHttpsUrl => AppResources.InvalidURL;
        /// <summary>
        /// The camera-disabled texts go with the Settings and Cancel captions below.
        /// </summary>
        public string CameraDisabledTitle => AppResources.CameraDisabledTitle; 
        public string CameraDisabledDescription => AppResources.CameraDisabledDescription;
        public string Settings => AppResources.settings;
        public string Cancel => AppResources.Cancel;
        public string generalLoginTitle => AppResources.GeneralLoginTitle;
        /// <summary>
        /// Login and LoginButton both read the loginButton key, so they always show the same text.
        /// </summary>
        public string Login => AppResources.loginButton;
        /// <summary>
        /// The SSL error title and message are separate entries, both read from AppResources.
        /// </summary>
        public string SslErrorMessage => AppResources.SslErrorMessage;
        public string SslErrorTitle => AppResources.SslErrorTitle;
        public string DeniedAdministratorAccount => AppResources.DeniedAdministratorAccount;
    }
}
