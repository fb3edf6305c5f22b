/*
 * Login credentials; Type names the kind, and an unset Type reads as None = 0, the enum default.
 */
using System;

namespace Evrovo.Xamarin.Shared.DTO.Request
{
	public class Credentials
	{
		public CredentialType Type { get; set; }
		public Guid TokenID { get; set; }
		public string LoginCode { get; set; }
		public string Password { get; set; }
		public string BearerToken { get; set; }

		public enum CredentialType
		{
			None = 0,
			TokenID = 1,
			LoginCodeAndPassword = 2,
			Anonymous = 3,
			BearerToken = 4
		}
	}
}
