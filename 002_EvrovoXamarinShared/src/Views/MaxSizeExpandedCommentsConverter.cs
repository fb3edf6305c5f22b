using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Views
{
    /// <summary>
    /// The MaxHeight of a comment in the list: -1 (no limit) when it is expanded, else the height
    /// of its first lines.
    /// </summary>
    public class MaxSizeExpandedCommentsConverter : IValueConverter
    {
        /// <summary>
        /// About three lines of the comment text.
        /// </summary>
        const int COLLAPSEDHEIGHT = 60;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? -1 : COLLAPSEDHEIGHT;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
