/*
 * Mobile form definition from the server: the form holds a design of elements and conditions,
 * elements wrap text or a field, fields may carry nested list items, and SendFormResult returns
 * what a submission created plus coded messages.
 */
using static Evrovo.Xamarin.Shared.DTO.Response.Cards.CardFile;

namespace Evrovo.Xamarin.Shared.DTO.Response.Cases
{
    public class MobileForm
    {
        public int form_id { get; set; }

        public string language { get; set; }

        public string title { get; set; }

        public string description { get; set; }

        public string icon_base64 { get; set; }

        public MobileFormDesign design { get; set; }

        public string thankyou_message { get; set; }

        public bool contains_fields { get; set; }
    }

    /// <summary>
    /// Ties list item ids of one source field to a set of target field ids, all by integer id.
    /// </summary>
    public class MobileFormCondition
    {
        public int source_field_id { get; set; }
        public int[] list_item_ids { get; set; }
        public int[] target_field_ids { get; set; }
    }

    public class MobileFormDesign
    {
        public MobileFormElement[] elements { get; set; }

        public MobileFormCondition[] conditions { get; set; }
    }

    public class MobileFormElement
    {
        public ElementType element_type { get; set; }

        public string text { get; set; }

        public MobileFormField field { get; set; }
    }

    /// <summary>
    /// A form field with its type, id, required flag and default value; its nullable members, such
    /// as numeric bounds, length and card file id, are null unless set.
    /// </summary>
    public class MobileFormField
    {
        public MobileFormListItem[] list_items { get; set; }
        public field_type type { get; set; }
        public int field_id { get; set; }
        public bool required { get; set; }
        public string default_value { get; set; }
        public string definition { get; set; }
        public bool? allow_future_dates { get; set; }
        public bool? only_leaves { get; set; }
        public bool? multi_select { get; set; }
        public bool? allow_other_viz { get; set; }
        public decimal? min_numeric_value { get; set; }
        public decimal? max_numeric_value { get; set; }
        public bool? only_integers { get; set; }
        public int? text_lines { get; set; }
        public int? max_length { get; set; }
        public int? card_file_id { get; set; }
    }

    /// <summary>
    /// Items nest through children, and parent_id is nullable; each can also carry a GPS location
    /// and a permission flag.
    /// </summary>
    public class MobileFormListItem
    {
        public int? parent_id { get; set; }
        public MobileFormListItem[] children { get; set; }
        public int list_item_id { get; set; }
        public string name { get; set; }
        public string unique_export_identifier { get; set; }
        public MobileFormGPSLocation gps_location { get; set; }
        public bool? has_permissions { get; set; }
    }

    /// <summary>
    /// Latitude and longitude as doubles, unlike the decimal coordinates on cards.
    /// </summary>
    public class MobileFormGPSLocation
    {
        public double latitude { get; set; }

        public double longitude { get; set; }
    }

    /// <summary>
    /// Submission reply: the identifier created and messages, each with a code, text and
    /// identifier.
    /// </summary>
    public class SendFormResult
    {
        public string created_identifier { get; set; }
        public Message[] messages { get; set; }

        public class Message
        {
            public string code { get; set; }
            public string message { get; set; }
            public string identifier { get; set; }
        }
    }
}
