/*
 * Declares setting a named property's value, both given as strings.
 */
namespace Evrovo.Xamarin.Shared.Controllers.Interfaces
{
    public interface ISetControllerValue
    {
        void SetControllerValue(string propertyName, string value);
    }
}
