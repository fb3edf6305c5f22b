/*
 * Form kinds with none as 0, the default value.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Cases
{
    public enum FormType
    {
        none = 0,
        all = 1,
        coordinator_form = 2,
        extra_form = 3,
        reporter_form = 4,
        mobile_form = 5
    }
}
