/*
 * Loads the options of a hierarchical list and the current choice for one form field, then hands
 * both to a shared view builder. SetPostings keeps the postings for this field, and for each one
 * fetches the related form from cache, finds the related field and downloads its raw JSON options.
 * It stores the field's title, separator and options on the posting, and blocks until every fetch
 * has finished. OnBindingContextChanged_Custom relies on those filled postings: it asks for the
 * related object's current value through the first posting, matches it against the options, and
 * passes the result to FieldTypeBase_HierarchicalList.ShowView.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Evrovo.Standard.ApiCalls.Cases;
using Evrovo.Standard.Models;
using Evrovo.Standard.Models.Dynamic;
using Evrovo.Xamarin.Shared.Models.Dynamic;
using Evrovo.Xamarin.Shared.Utility;
using Evrovo.Xamarin.Shared.ViewModels.Cases;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TinyIoC;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldType_HierarchicalList : FieldTypeBase
    {
        public FieldType_HierarchicalList()
        {
            InitializeComponent();
        }

        protected override void SetPostings(DynamicFormPosting[] allPostings)
        {
            // Only postings outside any field group that target this field are kept.
            Postings = allPostings.Where(p => p.FieldGroup == null && p.FieldID == FieldID).ToArray();

            var tasks = Postings.Select(async (p) =>
            {
                var form = await MasterDetailViewModel.GetFormFromCache(p.RelatedFormType);
                // First throws if the cached form has no field with the posting's RelatedFieldID.
                var field = form.DynamicFormFields.First(f => f.ID == p.RelatedFieldID);

                var data = await WebApiCalls_Field.GetDynamicFormField_RawJSON(field);
                // The title falls back to the field name, and the separator defaults to "|" when
                // no hierarchical-list settings exist.
                p.RelatedField_HierarchyPath = field.DisplaySettings?.AppSettings_HierarchicalList?.Title ?? field.Name;
                p.RelatedField_HierarchicalListSeparatorCharacter =
                    field.DisplaySettings?.AppSettings_HierarchicalList?.SeparatorCharacter ?? "|";

                // An array gives one option per element. A single object is used only if it has a
                // "key" property; any other token type leaves SchemaObject unchanged.
                if (data is JArray jArray)
                {
                    p.SchemaObject = jArray.ToObject<DynamicObject_Generic_HierarchicalList[]>();
                }
                else if (data is JObject jObject)
                {
                    // Probably an error
                    if (!jObject.ContainsKey("key"))
                        throw new Exception(field.Name + ": " + jObject);
                    
                    p.SchemaObject = new[] { jObject.ToObject<DynamicObject_Generic_HierarchicalList>() };
                }
            });

            // Blocks the calling thread; a failure in any task is rethrown wrapped in an
            // AggregateException.
            Task.WaitAll(tasks.ToArray());
        }

        protected override async Task OnBindingContextChanged_Custom()
        {
            // Index 0 receives the matched option's Key and index 1 its Value; they stay null and
            // "" when nothing matches.
            string[] parentValue = { null, "" };

            {
                // First throws when no postings were kept for this field.
                var first = Postings.First();
                var response = await WebApiCalls_Form.GetDynamicFormPostingRelatedObjects(first.RelatedFormType,
                    first.RelatedObjectID,
                    new[] { first.RelatedFieldID });

                // A plain string response is used as both the key and the value.
                if (response[0] is string s)
                {
                    parentValue[0] = s;
                    parentValue[1] = s;
                }
                else
                {
                    var json = (JToken) response[0];

                    if (json.Type != JTokenType.Null)
                    {
                        foreach (var item in Postings.SelectMany(p => p.SchemaObject))
                        {
                            var value = item.Value;
                            
                            // The response's "key" is compared with each option's Value across all
                            // postings; if several match, the last one wins.
                            if (json["key"].ToString() == value)
                            {
                                parentValue[0] = item.Key;
                                parentValue[1] = value;
                            }
                        }
                    }
                }
            }
            
            FieldTypeBase_HierarchicalList.ShowView(this, Postings, parentValue, IsRequired, IsDisabled);
        }
    }
}
