using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Converters
{
    /// <summary>
    /// Turns a ListView ItemTapped event into the tapped item, so a command receives the item
    /// itself. ItemTappedEventArgsToTappedCardConverter does the same for NearbyCard rows.
    /// </summary>
    public class ItemTappedEventArgsToTappedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as ItemTappedEventArgs)?.Item;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
