/*
 * Helpers for beacon readings: a power-law estimate from transmit power and signal strength, and a
 * text identifier built from two hexadecimal strings.
 */
using System;

namespace Evrovo.Xamarin.Shared.Bluetooth
{
    public static class Utils
    {
        public static double CalculateBeaconAccuracy(int txPower, int rssi)
        {
            // For example, txPower -59 and rssi -75 give a ratio of -75 / -100 = 0.75. That is
            // below 1, so the result is 0.75^10, about 0.056.
            var ratio = (rssi * 1.0) / (txPower - 41);
            if (ratio < 1.0)
            {
                return Math.Pow(ratio, 10);
            }
            else
            {
                double accuracy = (0.89976) * Math.Pow(ratio, 7.7095) + 0.111;
                return accuracy;
            }
        }

        public static string DetermineBeaconIdentifier(string @namespace, string instance)
        {
            string result = "";

            // Each pair of hex digits becomes one character, so "4142" gives "AB"; an odd-length
            // string makes Substring throw.
            for(int i = 0; i < @namespace.Length; i += 2)
            {
                char character = Convert.ToChar(System.Convert.ToInt32(@namespace.Substring(i, 2), 16));
                result += character;
            }

            result += "-";

            for (int i = 0; i < instance.Length; i += 2)
            {
                char character = Convert.ToChar(System.Convert.ToInt32(instance.Substring(i, 2), 16));
                result += character;
            }

            return result;
        }
    }
}
