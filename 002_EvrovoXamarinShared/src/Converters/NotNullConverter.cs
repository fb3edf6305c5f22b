using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Converters
{
    /// <summary>
    /// True when the bound value is set, e.g. to show a view only while there is something in it.
    /// </summary>
    public class NotNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
