/*
 * Wraps the shared string settings store with typed properties; each getter reads a key and parses
 * it, returning a default when the value is missing or invalid.
 */
using System;
using Evrovo.Xamarin.Shared;
using Shared = Evrovo.Xamarin.Shared;

namespace ralriNia
{
    public static class Settings
    {
        #region "system settings"

        public static Version Version
        {
            get
            {
                // An empty value is seeded with Constants.VERSION and then read back, so a fresh
                // install matches the current version and CheckVersion triggers no migration.
                string value = Shared.Settings.GetSetting("VERSION");
                if (string.IsNullOrWhiteSpace(value))
                {
                    //indien leeg, default value instellen
                    Shared.Settings.SetSetting("VERSION", Constants.VERSION.ToString());
                    value = Shared.Settings.GetSetting("VERSION");
                }

                return new Version(value);
            }

            set
            {
                Shared.Settings.SetSetting("VERSION", value.ToString());
            }
        }

        #endregion


        public static DateTime LastSyncDateTime
        {
            get
            {
                string value = Shared.Settings.GetSetting("LASTSYNCDATETIME");
                if (string.IsNullOrWhiteSpace(value))
                {
                    // The 1900 default always lies more than 30 minutes in the past, so a missing
                    // or unreadable value makes SyncDataAsync fetch everything.
                    return new DateTime(1900, 1, 1);
                }
                else
                {
                    try
                    {
                        return Shared.General.ToDateTime(value);
                    }
                    catch
                    {
                        return new DateTime(1900, 1, 1); //afvangen indien data niet serialiseerbaar is
                    }
                }
            }
            set
            {
                // Stored as 14 invariant digits, year through second, so the value does not depend
                // on the device culture.
                Shared.Settings.SetSetting("LASTSYNCDATETIME", value.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Max distance zoom level bij GPS, instelbaar vanaf BackOffice
        /// </summary>
        public static int MaxGPSDistance
        {
            get
            {
                string value = Shared.Settings.GetSetting("MAXGPSDISTANCE");
                int distance = 100;

                // TryParse sets distance to 0 when parsing fails, so the explicit 100 below is
                // needed for missing or non-numeric values.
                if (int.TryParse(value, out distance))
                {
                    return distance;
                }
                else
                {
                    return 100;
                }
            }
            set
            {
                Shared.Settings.SetSetting("MAXGPSDISTANCE", value.ToString());
            }
        }

        /// <summary>
        /// not yet implemented, but was in old ralriNia
        /// </summary>
        public static bool DisableIntroduction
        {
            get
            {
                string value = Shared.Settings.GetSetting("disableIntroduction");
                if (string.IsNullOrWhiteSpace(value))
                {
                    return false;
                }
                else
                {
                    // The flag is stored as a JSON boolean; an empty value reads as false.
                    return JSON.Deserialize<bool>(value);
                }
            }

            set
            {
                Shared.Settings.SetSetting("disableIntroduction", JSON.Serialize(value));
            }
        }
    }
}
