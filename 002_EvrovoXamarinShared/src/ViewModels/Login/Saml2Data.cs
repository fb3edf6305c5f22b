/*
 * Request data for the SAML page, passed to Saml2.init as JSON.
 */
namespace Evrovo.Xamarin.Shared.ViewModels.Login
{
    public class Saml2Data
    {

        public string URL { get; set; }
        public string PostData { get; set; }
        public string Method { get; set; }
    }
}
