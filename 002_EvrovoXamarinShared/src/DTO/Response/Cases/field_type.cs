/*
 * Case field kinds with explicit codes that have gaps, such as 6 and 15 to 17; casting an unlisted
 * int yields an unnamed value rather than an error. Codes differ from card FieldType.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Cases
{
    public enum field_type
    {
        text = 1,
        formatted_text = 2,
        numeric = 3,
        list = 4,
        date = 5,
        webpage = 7,
        email_address = 8,
        numeric_list = 9,
        formula = 10,
        risk_matrix = 11,
        lookup = 12,
        function = 13,
        user = 14,
        attachments = 18,
        hyperlinks = 19,
        hierarchical_list = 20,
        label = 21,
        boolean = 22,
        autonumber = 23,
        autocomplete = 24,
        idata = 25,
        age = 26,
        time = 27,
        organisation_unit = 28,
        framework_item = 29,
        custom = 99
    }
}
