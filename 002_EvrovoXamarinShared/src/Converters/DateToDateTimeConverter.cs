/*
 * Formats a date as the current culture's short date and short time joined by a space. The value
 * must be a non-null string, which is parsed by General.ToDateTime, or a DateTime. Converting back
 * is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Converters
{
    public class DateToDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime dte;
            if (value.GetType() == typeof(string))
            {
                dte = General.ToDateTime(value.ToString());
            }
            else
            {
                dte = (DateTime)value;
            }
         
            return dte.ToShortDateString() + " " + dte.ToShortTimeString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
