/*
 * Describes one controller value to set: the location, the controller, the property and the new
 * value as a string, which matches the property name and string value that SetControllerValue
 * takes.
 */
namespace Evrovo.Xamarin.Shared.Controllers.Mocking
{
    public class SetControllerValueRequest
    {
        public string Location { get; set; }
        public string Controller { get; set; }
        public string Property { get; set; }
        public string Value { get; set; }

        public SetControllerValueRequest()
        {

        }
    }
}
