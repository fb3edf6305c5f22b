using System;

namespace Evrovo.Xamarin.Shared.Languages
{
    /// <summary>
    /// A platform culture name such as "gsw-CH" or "en_US", split into its parts.
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            if (string.IsNullOrEmpty(platformCultureString))
                throw new ArgumentException("Expected culture identifier", nameof(platformCultureString));

            var name = platformCultureString.Replace("_", "-");
            var dashIndex = name.IndexOf("-", StringComparison.Ordinal);
            LanguageCode = dashIndex > 0 ? name.Substring(0, dashIndex) : name;
        }

        /// <summary>
        /// The part before the first dash, e.g. "gsw" for "gsw-CH".
        /// </summary>
        public string LanguageCode { get; }
    }
}
