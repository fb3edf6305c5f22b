/*
 * Turns the scanner view model's field mode into a localized top-bar title for a binding. Each
 * known mode maps to one AppResources string, and any other value gives an empty title. The
 * converter is one-way only.
 */
using System;
using System.Globalization;
using Evrovo.Xamarin.Shared.Controls;
using Xamarin.Forms;
using ralriNia.Languages;

namespace ralriNia.Converters
{
    class ModeToTopbarTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // Unboxing requires value to be this exact enum; a null value throws
            // NullReferenceException, and any other type throws InvalidCastException.
            switch ((CardScannerViewModel.ScanAndLocationFieldMode)value)
            {
                case CardScannerViewModel.ScanAndLocationFieldMode.QRCodeScanner:
                    return AppResources.QRScannerTitle;
                case CardScannerViewModel.ScanAndLocationFieldMode.NFC:
                    return AppResources.NFCScannerTitle;
                case CardScannerViewModel.ScanAndLocationFieldMode.Location:
                    return AppResources.locationScannerTitle;
                case CardScannerViewModel.ScanAndLocationFieldMode.Lookup:
                    return AppResources.Search;
                // Any mode not listed, such as a value added to the enum later, shows as a blank
                // title rather than failing.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Throws, so any binding using this converter must stay OneWay.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
