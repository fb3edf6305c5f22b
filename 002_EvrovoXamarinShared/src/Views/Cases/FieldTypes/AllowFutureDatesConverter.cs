using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    /// <summary>
    /// The latest date a date field offers: today when future dates are not allowed, else the date
    /// picker's own upper bound.
    /// </summary>
    public class AllowFutureDatesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? new DateTime(2100, 12, 31) : DateTime.Today;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
