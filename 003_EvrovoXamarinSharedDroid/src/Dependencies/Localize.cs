/*
 * Maps the device's Java locale to a .NET CultureInfo, and applies a chosen culture to both the
 * .NET thread and the Java default locale. The lookup tries the converted locale name first, then
 * a language-only fallback, then "nl" when .NET knows neither.
 */
using System;
using System.Globalization;
using Android.OS;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Evrovo.Xamarin.Shared.Languages;
using Xamarin.Forms;

[assembly: Dependency(typeof(Evrovo.Xamarin.Shared.Droid.Dependencies.Localize))]

namespace Evrovo.Xamarin.Shared.Droid.Dependencies
{

    public class Localize : ILocalize
    {

        public CultureInfo GetCurrentCultureInfo()
        {
            var netLanguage = "nl";
            var javaLocale = Java.Util.Locale.Default;

            // Java writes locales as "en_US"; replacing the underscore gives the .NET form "en-US"
            // before the special cases are mapped.
            netLanguage = AndroidToDotnetLanguage(javaLocale.ToString().Replace("_", "-"));

            CultureInfo ci = null;

            try
            {
                ci = new CultureInfo(netLanguage);
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    // Reached when the full name is not a .NET culture; the fallback uses the
                    // LanguageCode that PlatformCulture takes from the name.
                    ci = new CultureInfo(ToDotnetFallbackLanguage(new PlatformCulture(netLanguage)));
                }
                catch (CultureNotFoundException)
                {
                    ci = new CultureInfo("nl");
                }
            }

            return ci;
        }

        public void SetLocale(CultureInfo ci)
        {
            // Both properties are set so that formatting and resource lookup on this thread follow
            // ci.
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

            Java.Util.Locale locale;

            // Locale.ForLanguageTag exists from API 21; older versions pass the .NET name to the
            // Locale constructor unchanged.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                locale = Java.Util.Locale.ForLanguageTag(ci.Name);
            }
            else
            {
                locale = new Java.Util.Locale(ci.Name);
            }

            // From API 24 only the Format category of the Java default is changed; earlier
            // versions replace the single default locale.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                Java.Util.Locale.SetDefault(Java.Util.Locale.Category.Format, locale);
            else
                Java.Util.Locale.Default = locale;
        }

        private string AndroidToDotnetLanguage(string androidLanguage)
        {
            string toLanguage = androidLanguage;

            switch (androidLanguage)
            {
                case "ms-BN":
                case "ms-MY":
                case "ms-SG":
                    toLanguage = "ms"; // Malaysian (Bahasa Melayu)
                    break;
                case "in-ID":
                    toLanguage = "id-ID"; // Indonesian
                    break;
                case "gsw-CH":
                    toLanguage = "de-CH"; // Swiss German is not a .NET culture, so use German (Switzerland)
                    break;
            }

            return toLanguage;
        }

        /// <summary>
        /// Returns the bare language code, apart from the one mapped case below.
        /// </summary>
        private string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            var dotnetLanguage = platCulture.LanguageCode; //use the language code as default.

            switch (platCulture.LanguageCode)
            {
                case "gsw":
                    dotnetLanguage = "de-CH"; // Swiss German is not a .NET culture, so use German (Switzerland)
                    break;
            }

            return dotnetLanguage;
        }

    }

}
