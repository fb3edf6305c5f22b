/*
 * Counts how many of the four location and scan methods (BLE beacon, GPS, NFC, QR) a
 * LocationAndScanFieldInfo has in use, giving a value from 0 to 4 for layout bindings. Any other
 * value, including null, yields null.
 */
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Converters
{
    class NumberOfLocationAndScanFieldsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {  
            LocationAndScanFieldInfo locationAndScanField = value as LocationAndScanFieldInfo;
            if(locationAndScanField == null)
            {
                return null;
            }

            // Each flag adds one on its own; for example, GPS and QR in use with BLE and NFC off
            // gives 2.
            int count = 0;
            if (locationAndScanField.bluetooth_low_energy_beacon_codes_in_use)
            {
                count++;
            }
            if(locationAndScanField.gps_locations_in_use)
            {
                count++;
            }
            if (locationAndScanField.nfc_codes_in_use)
            {
                count++;
            }
            if(locationAndScanField.qr_codes_in_use)
            {
                count++;
            }
            return count;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
