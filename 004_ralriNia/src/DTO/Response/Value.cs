/*
 * Pairs a string id and description with an untyped value, whose runtime type callers must check.
 */
namespace ralriNia.DTO.Response
{
    public class Value
    {
        public string id { get; set; }
        public object value { get; set; }
        public string description { get; set; }
    }
}
