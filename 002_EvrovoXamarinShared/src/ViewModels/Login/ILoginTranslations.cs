/*
 * Declares the login screen strings: welcome text and method choices, raldeLio URL label and
 * value, two-factor prompts, old QR code and camera-disabled notices, and errors. With the QR
 * scanner and hybrid web view members it inherits, implementers supply 32 strings. Its OK is a
 * separate member from IApiTranslations' Ok.
 */
using Evrovo.Xamarin.Shared.Controls;

namespace Evrovo.Xamarin.Shared.ViewModels.Login
{
    public interface ILoginTranslations : IQRScannerTranslations, Evrovo.Xamarin.Shared.Controls.IHybridWebViewTranslations
    {
        string WelcomeTextLabel { get; }
        string LoginTextLabel { get; }
        string ViaQR { get; }
        string ViaCredentials { get; }
        string raldeLioURLLabel { get; }
        string raldeLioURL { get; }
        string LoginButton { get; }
        string OK { get; }

        string InvalidQRCodeText { get; }
        string TwoFactorCode { get; }
        string TwoFactorCodeInstruction { get; }
        string Continue { get; }
        string TypeHereTextPlaceholder { get; }
        string OldQRCodeTitle { get; }
        string OldQRCodeDescription { get; }
        string NoHttpsUrl { get; }
        string CameraDisabledTitle { get; }
        string CameraDisabledDescription { get; }
        string Settings { get; }
        string DeniedAdministratorAccount { get; }
    }
}
