/*
 * Groups a flat collection of selected hierarchical list items into one group per parent, for
 * display in Xamarin.Forms. Convert puts each item in a bucket keyed by its parent_id, builds each
 * group's display path with GetGrandParentTreePath, then sorts items within each group and sorts
 * the groups. ConvertBack throws, so the binding works one way only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using static Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes.FieldType_HierarchicalListViewModel;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    public class SelectedItemsInLevel
    {
        public int ParentID { get; set; }
        public string GrandParentPath { get; set; }
        public string ParentName { get; set; }
        public List<ListItem> SelectedItems { get; set; } = new List<ListItem>();
    }

    public class SelectedItemArrayToItemLevelsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // A null value passes this cast but makes the foreach throw.
            IEnumerable<ListItem> selectedItems = (IEnumerable<ListItem>)value;
            List<SelectedItemsInLevel> selectedItemsInLevel
                = new List<SelectedItemsInLevel>();

            foreach (var selectedItem in selectedItems)
            {
                // Items without a parent_id share the key -1, so all root-level items land in one
                // group.
                var selectedItemInLevel = selectedItemsInLevel.Find(i => i.ParentID 
                    == (selectedItem.parent_id.HasValue ? 
                    selectedItem.parent_id.Value : -1));
                if (selectedItemInLevel == null)
                {
                    // The group's path and parent name come from whichever item with this parent
                    // is seen first.
                    selectedItemInLevel = new SelectedItemsInLevel()
                    {
                        ParentID = selectedItem.parent_id.HasValue ? selectedItem.parent_id.Value : -1,
                        GrandParentPath = GetGrandParentTreePath(selectedItem),
                        ParentName = selectedItem.ParentName
                    };
                    selectedItemsInLevel.Add(selectedItemInLevel);
                }
                selectedItemInLevel.SelectedItems.Add(selectedItem);
            }

            // Sort the items in every level based on their index
            foreach (SelectedItemsInLevel level in selectedItemsInLevel)
                level.SelectedItems.Sort((a, b) => a.Index.CompareTo(b.Index));

            // Sort the level based on the first item in the level
            selectedItemsInLevel.Sort((a, b) => {
                // No group is empty, because a group is created only just before an item is added
                // to it.
                var firstOfA = a.SelectedItems[0];
                var firstOfB = b.SelectedItems[0];
                // Groups whose first item has no Parent sort before all others, and the remaining
                // groups follow OrderTreeCode.
                if (firstOfA.Parent == null) return -1;
                if (firstOfB.Parent == null) return 1;
                return firstOfA.OrderTreeCode.CompareTo(firstOfB.OrderTreeCode);
            });

            return selectedItemsInLevel;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Drops the last segment of ParentPath and prefixes RootLevelTranslation. For example, "A
        /// &gt; B &gt; C" with root "Root" becomes "Root \n ↳ A \n ↳ B". A null path or a path
        /// without a separator gives "".
        /// </summary>
        public string GetGrandParentTreePath(ListItem listItem)
        {
            var grandParentPath = "";
            if (listItem.ParentPath != null) {
                var lastSeparatorIndex = listItem.ParentPath.LastIndexOf(" > ");
                if (lastSeparatorIndex > -1)
                {
                    grandParentPath = listItem.ParentPath.Remove(lastSeparatorIndex);
                    grandParentPath = listItem.RootLevelTranslation + " > " + grandParentPath;
                    grandParentPath = grandParentPath.Replace(" > ", " \n ↳ ");
                }
                else grandParentPath = "";
            }
            return grandParentPath;
        }
    }
}
