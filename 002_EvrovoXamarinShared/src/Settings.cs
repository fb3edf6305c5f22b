/*
 * Key/value settings backed by Xamarin.Essentials Preferences in normal execution and by an
 * in-memory dictionary in other contexts. Every write raises SettingUpdated with its key. The
 * typed properties convert values to and from strings and fall back to defaults when the stored
 * value is blank.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;


namespace Evrovo.Xamarin.Shared
{
    public static class Settings
    {
        /// <summary>
        /// Raised after every SetSetting call, in both contexts, even when the value did not
        /// change.
        /// </summary>
        public static event EventHandler<string> SettingUpdated;

        static Dictionary<string, string> _unitTestSettings = new Dictionary<string, string>();

        public static void SetSetting(string key, string value)
        {
            if (General.ExecutionContext == General.ExecutionContextType.Normal)
                Preferences.Set(key, value);
            else
                _unitTestSettings[key] = value;

            SettingUpdated?.Invoke(null, key);
        }
        /// <summary>
        /// A missing key yields an empty string in both branches, so callers test for blank rather
        /// than for null.
        /// </summary>
        public static string GetSetting(string key)
        {
            if (General.ExecutionContext == General.ExecutionContextType.Normal)
            { 
                var value = Preferences.Get(key, "");
                return value;
            }
            else
            {
                if (!_unitTestSettings.ContainsKey(key))
                    return "";
                else
                    return _unitTestSettings[key];
            }
        }

        public static string raldeLioURL
        {
            get
            {
                // A non-empty value gets a trailing slash, so "abc" becomes "abc/"; an empty value
                // stays empty.
                var url = GetSetting("raldeLioURL");
                if (url != "" && !url.EndsWith("/"))
                    url += "/";
                return url;
            }
        }
        public static Version raldeLioVersion
        {
            get 
            {
                var version = GetSetting("raldeLioVersion");
                // A blank value gives new Version(), which is 0.0; malformed text makes
                // Version.Parse throw.
                if (string.IsNullOrWhiteSpace(version))
                    return new Version();

                return Version.Parse(version);                
            }
            set 
            {
                Version version = value;
                if (version != null && version.MinorRevision == -1)
                    version = new Version(version.Major, version.Minor, Math.Max(version.Build, 0), 0);
                SetSetting("raldeLioVersion", version?.ToString());
            }
        }
        public static string PrivacyPolicy
        {
            get { return GetSetting("PrivacyPolicy"); }
            set { SetSetting("PrivacyPolicy", value); }
        }
        public static int CaseIDLength
        {
            get
            {
                var length = GetSetting("CaseIDLength");
                // The default is 5; non-numeric text makes int.Parse throw.
                if (string.IsNullOrWhiteSpace(length))
                    return 5;
                else
                    return int.Parse(length);
            }
            set
            {
                SetSetting("CaseIDLength", value.ToString());
            }
        }
        public static bool FeedbackAddressFilled
        {
            get
            {
                var result = GetSetting("FeedbackAddressFilled");
                // Only "1" reads as true; blank or any other text reads as false.
                if (string.IsNullOrWhiteSpace(result))
                    return false;
                else
                    return result == "1";
            }
            set
            {
                SetSetting("FeedbackAddressFilled", value ? "1" : "0");
            }
        }
        public static string AppsLogo
        {
            get
            {
                return GetSetting("AppsLogo");
            }
            set
            {
                SetSetting("AppsLogo", value);
            }
        }
        public static bool DisableTableGestureTip
        {
            get
            {
                var value = GetSetting("disableTableGestureTip");
                if (string.IsNullOrWhiteSpace(value))
                    return false;
                else
                    return JSON.Deserialize<bool>(value);

            }
            set
            {
                // Stored as a JSON literal, so values read back as true or false through
                // JSON.Deserialize.
                SetSetting("disableTableGestureTip", JSON.Serialize(value));
            }
        }
        public static string iBeaconUUID
        {
            get
            {
                return GetSetting("ibeaconuuid");
            }
            set
            {
                SetSetting("ibeaconuuid", value);
            }
        }
        public static int GPSSuggestionsMaxDistance
        {
            get 
            {
                string distance = GetSetting("GPSSUGGESTIONSMAXDISTANCE");
                // The first read of a blank value persists the default "1000" and therefore raises
                // SettingUpdated; later reads find the stored value.
                if (string.IsNullOrWhiteSpace(distance))
                {
                    // Default value
                    SetSetting("GPSSUGGESTIONSMAXDISTANCE", "1000");
                    distance = GetSetting("GPSSUGGESTIONSMAXDISTANCE");
                }

                return int.Parse(distance);
            }
            set
            { 
                SetSetting("GPSSUGGESTIONSMAXDISTANCE", value.ToString());
            }
        }
        public static int MaxGPSDistance
        {
            get
            {
                string distance = GetSetting("MAXGPSDISTANCE");
                int retval = 100;
                // TryParse covers both blank and malformed text with the default 100, and nothing
                // is written back.
                if (int.TryParse(distance, out retval))
                    return retval;
                else
                    return 100;
            }
            set
            {
                SetSetting("MAXGPSDISTANCE", value.ToString());
            }
        }
    }
}
