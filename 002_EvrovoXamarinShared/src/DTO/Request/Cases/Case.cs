/*
 * Case submission request: a form id plus saved fields, where each field id carries FieldValue
 * entries with an id, an untyped value, a description and a file name.
 */
using System.Collections.Generic;

namespace Evrovo.Xamarin.Shared.DTO.Request.Cases
{
    public class Case
    {
        public int form_id { get; set; }

        public IEnumerable<SavedField> fields { get; set; }
    }
    
    public class FieldValue
    {
        public string id { get; set; }
        public object value { get; set; }
        public string description { get; set; }
        public string file_name { get; set; }
    }

    public class SavedField
    {
        public int field_id { get; set; }
        public FieldValue[] values { get; set; }
    }
}
