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
            // The lambda hands back the same Stream every time it is called, so it is
            // rewound to the start first whenever the stream can seek.
            return ImageSource.FromStream(() =>
            {
                var stream = (Stream)value;
                if (stream != null && stream.CanSeek)
                    stream.Position = 0;
                return stream;
            });

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
