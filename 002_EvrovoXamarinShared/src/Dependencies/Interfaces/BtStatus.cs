/*
 * Bluetooth availability states, implicitly numbered 0 to 3 with None the default.
 */
namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    public enum BtStatus
    {
        None,
        Unsupported,
        Disabled,
        Enabled
    }
}
