using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    /// <summary>
    /// Interface for the device's current GPS status.
    /// </summary>
    public interface IGps
    {
        /// <summary>
        /// Checks if the GPS Location Services are enabled.
        /// </summary>
        /// <returns>A promise, that could return a status-enum</returns>
        Task<GpsStatus> GetGpsStatus();

        /// <summary>
        /// Opens the GPS settings.
        /// </summary>
        void OpenGpsSettings();
    }
}
