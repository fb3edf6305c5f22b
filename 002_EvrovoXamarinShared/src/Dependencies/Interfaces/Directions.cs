/*
 * Four double insets, one for each edge: top, right, bottom, left.
 */
namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    public class Directions
    {
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double Left { get; set; }
    }
}
