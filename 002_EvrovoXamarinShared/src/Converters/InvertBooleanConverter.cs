using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Converters
{
    /// <summary>
    /// Turns true into false and false into true, in both directions.
    /// </summary>
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
