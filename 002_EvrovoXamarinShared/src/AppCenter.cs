/*
 * Starts App Center analytics and crash reporting from per-platform app ids. It then logs the
 * raldeLio version and URL from Settings as events when they are set. TrackEvent and TrackError
 * forward directly to App Center.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Evrovo.Xamarin.Shared
{
	public static class AppCenter
    {
        const bool ISDEBUG = false;

		public static void Init(string androidID, string iosID)
		{
			// Both ids go into one platform-keyed secret string, and Analytics and Crashes are the
			// only services started.
			Microsoft.AppCenter.AppCenter.Start("android=" + androidID + ";" + "uwp=" + "" + ";" + "ios=" + iosID, typeof(Analytics), typeof(Crashes));

            // A version is reported only when it is non-null and its Major is above zero, so 0.x
            // versions are skipped.
            if (Settings.raldeLioVersion != null && Settings.raldeLioVersion.Major > 0)
            {
                TrackEvent("raldeLioVersion", new Dictionary<string, string> { { "Version", Settings.raldeLioVersion.ToString() } });
            }
            if (!string.IsNullOrWhiteSpace(Settings.raldeLioURL))
            {
                TrackEvent("raldeLioURL", new Dictionary<string, string> { { "URL", Settings.raldeLioURL.ToString() } });
            }
        }

        public static void TrackEvent(string eventName, IDictionary<string, string> properties = null)
        {
            Analytics.TrackEvent(eventName, properties);
        }

        public static void TrackError(Exception ex, IDictionary<string, string> properties = null)
        {
            Crashes.TrackError(ex);
        }
    }
}
