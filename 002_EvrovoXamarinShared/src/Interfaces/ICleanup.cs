/*
 * Declares a single Cleanup call with no arguments or result.
 */
namespace Evrovo.Xamarin.Shared.Interfaces
{
    public interface ICleanup
    {
        void Cleanup();
    }
}
