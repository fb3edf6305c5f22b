using Xamarin.Forms;
using System;
using System.IO;
using System.Globalization;

namespace Evrovo.Xamarin.Shared.Converters
{
	/// <summary>
	/// Wraps a Stream in an ImageSource so a binding can show an image from a stream.
	/// </summary>
	public class StreamToImageSourceConverter : IValueConverter
	{
     
        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The lambda hands back the same Stream every time it is called, so an image that
            // loads twice reads from wherever the first load left it.
            return ImageSource.FromStream(() => (Stream)value);

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
