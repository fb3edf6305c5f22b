/*
 * Declares getting a Xamarin.Forms element's coordinates as a System.Drawing PointF.
 */
using System.Drawing;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    public interface ILocationFetcher
    {
        PointF GetCoordinates(VisualElement element);
    }
}
