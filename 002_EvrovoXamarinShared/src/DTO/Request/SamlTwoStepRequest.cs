/*
 * Second-step SAML request pairing a saml_id with a two-factor code.
 */
using System;

namespace Evrovo.Xamarin.Shared.DTO.Request
{
    public class SamlTwoStepRequest
    {
        public Guid saml_id { get; set; }

        public string two_factor_code { get; set; }
    }
}
