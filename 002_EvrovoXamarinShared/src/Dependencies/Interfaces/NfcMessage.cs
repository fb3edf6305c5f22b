/*
 * NFC message as an array of records, each with a format, type string and message string; the
 * format enum is short-based, with values 0, 2 and 4.
 */
using System;

namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    public class NfcMessage
    {
        public NfcRecord[] Records { get; set; }

        public class NfcRecord
        {
            public enum NfcRecordFormat : short
            {
                None = 0,
                Media = 2,
                External = 4
            }

            public NfcRecordFormat Format { get; set; }

            public string Type { get; set; }
            public string Message { get; set; }
        }
    }
}
