/*
 * Form element kinds numbered from 1, so the default value 0 has no name.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Cases
{
    public enum ElementType
    {
        sub_header = 1,
        label = 2,
        horizontal_line = 3,
        field = 4,
        conditionals = 5
    }
}
