using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Converters
{
    /// <summary>
    /// Shows a base64-encoded image such as the apps logo; no text gives no image.
    /// </summary>
    public class Base64ToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var base64 = value as string;
            if (string.IsNullOrWhiteSpace(base64))
                return null;

            // A new stream on every load, so the image can be loaded more than once.
            return ImageSource.FromStream(() => General.Base64ToStream(base64));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
