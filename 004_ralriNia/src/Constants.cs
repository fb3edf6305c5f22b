/*
 * Holds app-wide constants: the name and id passed to shared initialization, link and QR-rescan
 * limits, the version that CheckVersion compares against the stored one, and the app-setting key
 * for the GPS distance.
 */
using System;
using Evrovo.Xamarin.Shared.DBClasses;

namespace ralriNia
{
    public static class Constants
    {
        public const string APPNAME = "raldeLio Assist";
        public const string APPID = "00000000-0000-0000-0000-000000000000";

        public const string MRGESTURESLICENSE = "YOUR-MRGESTURES-LICENSE-KEY";
        public const int MAXNUMBEROFLINKEDDOCUMENTS = 50;
        /// <summary>
        /// Number of milliseconds to wait before an invalid QR Code is rescanned
        /// </summary>
        public const int INVALIDQRCODETIMERLENGTH = 2000;

        /// <summary>
        /// Raising this number makes CheckVersion run VersionUpdated once on the next start.
        /// </summary>
        public static readonly Version VERSION = new Version(2, 5, 1, 0);


        public static class AppSettings
        {
            public const string GPSMAXDISTANCE = "GPSMAXDISTANCE";
        }
    }
}
