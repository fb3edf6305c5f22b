/*
 * Declares the read-only strings a hybrid web view login needs: titles, SSL error text, field
 * labels and buttons. ILoginTranslations and ICardDocumentTranslations inherit it.
 */
namespace Evrovo.Xamarin.Shared.Controls
{
    public interface IHybridWebViewTranslations
    {
        string generalLoginTitle { get; }
        string Login { get; }
        string SslErrorMessage { get; }
        string SslErrorTitle { get; }
        string Back { get; }
        string Username { get; }
        string Password { get; }
        string UsernameLabel { get; }
        string PasswordLabel { get; }
        string Cancel { get; }
    }
}
