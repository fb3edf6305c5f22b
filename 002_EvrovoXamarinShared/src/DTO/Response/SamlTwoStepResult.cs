/*
 * Result of the second SAML step: an outcome enum and a bearer token string.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response
{
    public class SamlTwoStepResult
    {
        public SamlTwoStepResultType result { get; set; }

        public string bearer_token { get; set; }

        public enum SamlTwoStepResultType
        {
            none = 0,
            success = 1,
            invalid_two_factor_code = 2
        }
    }
}
