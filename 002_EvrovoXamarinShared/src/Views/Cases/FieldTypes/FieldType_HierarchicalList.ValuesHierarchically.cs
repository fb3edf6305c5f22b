/*
 * Picks the field's selection items whose parent value matches one of the given parent values,
 * falling back to the top-level items when none match.
 */
using Evrovo.Shared.Objects.FormFields;
using Evrovo.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

using Evrovo.Xamarin.Shared.Utils;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldType_HierarchicalList : FieldTypeBase
    {
        public List<CaseFormFieldSelectionItem> GetValuesHierarchically(object[] parentValues)
        {
            lock (this)
            {
                var retList = new List<CaseFormFieldSelectionItem>();
                var root = this;
                // Elements that are not strings become null and so match items with a null parent
                // value; for example, {"A"} keeps only items whose parent is "A".
                retList= root.field.Values.Where(x => parentValues.Any(s => x.ParentValue == s as string)).ToList();
                if (retList.Count() == 0)
                {
                    // An empty parentValues array also ends up here.
                    retList= root.field.Values.Where(x => x.ParentValue == null || x.ParentValue == "").ToList();
                }
                return retList;
            }
        }
    }
}
