/*
 * Turns a list tap's event args into the Card held by the tapped NearbyCard, so a tap can hand the
 * card itself to a command. The tapped item must be a NearbyCard, and the conversion is one-way
 * only.
 */
using System;
using System.Globalization;
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Converters
{
    public class ItemTappedEventArgsToTappedCardConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((value as ItemTappedEventArgs).Item as CardScannerViewModel.NearbyCard).Card;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
