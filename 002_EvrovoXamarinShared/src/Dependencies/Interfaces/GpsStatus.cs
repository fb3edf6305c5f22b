/*
 * GPS availability states numbered 0 to 4, adding Undetermined after Enabled.
 */
namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    public enum GpsStatus
    {
        None,
        Unsupported,
        Disabled,
        Enabled,
        Undetermined
    }
}
