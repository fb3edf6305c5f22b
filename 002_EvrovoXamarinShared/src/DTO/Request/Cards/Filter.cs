/*
 * Card filter request holding rules, each pairing a field id with an array of string values.
 */
namespace Evrovo.Xamarin.Shared.DTO.Request.Cards
{
    public class Filter
    {
        public FilterRule[] rules { get; set; }

        public class FilterRule
        {
            public int field_id { get; set; }
            public string[] values { get; set; }
        }
    }
}
