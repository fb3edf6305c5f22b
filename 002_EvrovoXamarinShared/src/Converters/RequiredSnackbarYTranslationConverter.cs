/*
 * Turns an int binding into a snackbar Y translation by negating it and shifting it up another
 * 110, so 50 becomes -160. The value must be a boxed int.
 */
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Converters
{
    class RequiredSnackbarYTranslationConverter : IValueConverter
    {
         object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
         {
            return -1 * (int)value - 110;
         }

      object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
