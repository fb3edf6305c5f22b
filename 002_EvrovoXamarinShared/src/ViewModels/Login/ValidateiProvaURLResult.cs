/*
 * Reply of an address check; a null Saml2Data selects the credentials form, and StatusCode 0 is
 * left out of error texts.
 */
namespace Evrovo.Xamarin.Shared.ViewModels.Login
{
    public class ValidateiProvaURLResult
    {
        public raldeLioURLResult Result { get; set; }
        public string FailureReason { get; set; }
        public Saml2Data Saml2Data { get; set; }
        public System.Net.HttpStatusCode StatusCode { get; set; }
    }
}
