/*
 * A found beacon's identifier with a nullable distance.
 */
namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
	public class FoundBeacon
	{
		public double? Distance { get; set; }

		public string Identifier { get; set; }
	}
}
