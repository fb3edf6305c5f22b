using System.Globalization;

namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    /// <summary>
    /// Interface for localization retrieving the locale directly from the device.
    /// </summary>
    public interface ILocalize
    {
        /// <summary>
        /// Device locale; SetLocale applies a chosen culture.
        /// </summary>
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
