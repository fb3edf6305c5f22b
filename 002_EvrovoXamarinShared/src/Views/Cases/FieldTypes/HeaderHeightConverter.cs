/*
 * Maps a bool binding value to a header height, which is larger when true, and that larger height
 * depends on the runtime platform.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    public class HeaderHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed bool or the cast throws; true gives 26 on iOS and 28
            // elsewhere, and false gives 16 on every platform.
            if (Device.RuntimePlatform.Equals(Device.iOS))
                return (bool)value ? 26 : 16;
            return (bool)value ? 28 : 16;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always throws, so only source-to-target binding works.
            throw new NotImplementedException();
        }
    }
}
