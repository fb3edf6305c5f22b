/*
 * View model for a list-type form field: it builds selectable entries from the element's list
 * items, plus a synthetic "other" entry when allowed, and keeps the chosen entries in
 * FormElement.FieldValues. The constructor needs a fixed order: the Element setter builds the
 * entries, then the commands are created, then stored answers or default ids are preselected.
 * InitAsync can later regroup the entries into a nearby-suggestions group and a group of the rest,
 * based on GPS. Selection changes go through SelectListItemAsync, which updates _selectedListItems
 * and each item's Selected flag and then calls SetFieldValue. In single-select mode a user pick
 * may then advance to the next element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Xamarin.Forms;
using Evrovo.Xamarin.Shared.DTO.Request.Cases;
using static Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes.SupportClasses.GPS;
using System.Windows;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes
{
    public partial class FieldType_ListViewModel : FieldTypeViewModelBase
    {
        #region fields

        private MobileFormElement _element;
        private FormElement _formElement;
        /// <summary>
        /// The chosen entries in the order they were picked. SelectListItemAsync keeps this list in
        /// step with each item's Selected flag, and SetFieldValue builds FieldValues from it.
        /// </summary>
        private List<ListItem> _selectedListItems = new List<ListItem>();
        /// <summary>
        /// Holds plain ListItem objects, or ItemsGroup objects once GPS suggestions have been set
        /// up.
        /// </summary>
        private ObservableCollection<IItemBase> _listItems;
        private string _otherAnswer;

        private bool _isBusy;
        private bool _hasSuggestions;
        #endregion

        #region properties

        public Command SelectListItemCommand { get; }
        public Command SetOtherOptionCommand { get; }

        public bool HasSuggestions
        {
            get { return _hasSuggestions; }
            set
            {
                _hasSuggestions = value;
                NotifyPropertyChanged();
            }
        }

        public MobileFormElement Element
        {
            get { return _element; }
            set
            {
                _element = value;
                // Rebuilds the entries, including "other", from the new element;
                // _selectedListItems is left as it is.
                _listItems = ConvertListItems(GetListItems());
                NotifyPropertyChanged();
            }
        }

        public FormElement FormElement
        {
            get { return _formElement; }
            set { _formElement = value; }
        }

        public string OtherAnswer
        {
            get { return _otherAnswer; }
            set
            {
                _otherAnswer = value;
                NotifyPropertyChanged();
            }
        }

        public bool OtherOptionShowing
        {
            // True when the id -1 "other" entry is selected. Because the value is computed,
            // SelectListItemAsync raises its change notification by hand.
            get { return _selectedListItems.Where(i => i.IsOtherViz).Select(i => 1).Any(); }
        }

        public bool MultiSelect
        {
            get
            {

                // A null multi_select counts as single-select.
                return _element != null && _element.field.multi_select.HasValue && _element.field.multi_select.Value;
            }
        }

        public bool AllowOther
        {
            get
            {

                return _element != null && _element.field.allow_other_viz.HasValue && _element.field.allow_other_viz.Value;
            }
        }

        public ObservableCollection<IItemBase> ListItems
        {
            get
            {
                // With no element, each read returns a new empty collection rather than null.
                if (_element == null)
                {
                    return new ObservableCollection<IItemBase>();
                }
                return _listItems;
            }
            set
            {
                _listItems = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyPropertyChanged();
                // Re-evaluates CanExecute so selection is disabled while a selection is being
                // processed.
                SelectListItemCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Lets a header group sit in the same IItemBase collection as plain entries once
        /// SetupGPSSuggestionsAsync regroups them.
        /// </summary>
        public class ItemsGroup : ObservableCollection<ListItem>, IItemBase
        {
            public string GroupName { get; set; }
            public bool IsSuggestions { get; set; }

            public ItemsGroup(string name, bool isSuggestions, ListItem[] items) : base(items)
            {
                GroupName = name;
                IsSuggestions = isSuggestions;
            }
        }

        public class ListItem : SupportClasses.ListItem<ListItem>, IItemBase
        {
            private bool _selected;
            private FieldType_ListViewModel _parentModel;

            public ListItem() : base (null, -1) { }

            public ListItem(MobileFormListItem source, FieldType_ListViewModel parentModel, int index) : base(source, index)
            {
                Selected = false;
                _parentModel = parentModel;
            }

            public bool IsOtherViz
            {
                // GetListItems gives the synthetic "other" entry the id -1.
                get { return this.list_item_id == -1; }
            }

            public bool Selected
            {
                get { return this._selected; }
                set
                {
                    if (_selected != value)
                    {
                        _selected = value;
                        NotifyPropertyChanged();
                    }
                }
            }
        }
        #endregion

        #region constructors

        public FieldType_ListViewModel(MobileFormElement element, FormElement formElement) : base(formElement)
        {
            if (element.element_type != ElementType.field) throw new InvalidOperationException("Element was not a field");
            if (element.field.type != field_type.list && element.field.type != field_type.numeric_list) throw new InvalidOperationException("Element did not contain a field of a list type (list or numeric list)");

            Element = element;
            _formElement = formElement;
            // User taps pass allowNavigate true and are refused while IsBusy is set.
            SelectListItemCommand = new Command(async param => await SelectListItemAsync(param, true), param => { return !IsBusy; });
            // Only rewrites FieldValues, so text typed into OtherAnswer is picked up.
            SetOtherOptionCommand = new Command(SetFieldValue);

            // Preselecting items
            if (FormElement.FieldValues != null && FormElement.FieldValues.Length > 0)
            {
                // Stored ids are parsed as ints and matched to entry ids; an id that is not
                // numeric throws a FormatException. For example, stored ids "3" and "-1" select
                // item 3 and, when AllowOther is set, the "other" entry.
                IItemBase[] selectedItems = ListItems.Where(li => FormElement.FieldValues.Where(fv => int.Parse(fv.id) == ((ListItem)li).list_item_id).Select(fv => 1).Any()).ToArray();
                string otherValue = FormElement.FieldValues.Where(fv => fv.id == "-1").Select(fv => (string) fv.value).FirstOrDefault();
                
                foreach (ListItem selectedItem in selectedItems)
                {
                    // Navigation is off here, so no await is reached and each call completes
                    // before the next. In single-select mode each call replaces the last, so only
                    // the last match in list order stays selected.
                    SelectListItem(selectedItem);
                }

                // Selecting "other" above wrote FieldValues while OtherAnswer was still empty,
                // which dropped the entry. Restoring the text and rewriting FieldValues puts it
                // back.
                foreach(ListItem item in _selectedListItems)
                {
                    if (item.IsOtherViz)
                    {
                        OtherAnswer = otherValue;
                        SetFieldValue();
                    }
                }
            }

            // Defaults apply only when FieldValues is null; an empty array gets neither stored nor
            // default selections.
            if (FormElement.FieldValues == null && !string.IsNullOrWhiteSpace(Element.field.default_value))
            {
                // default_value is a comma-separated list of ids, so "2,5" selects items 2 and 5
                // in multi-select mode.
                var defaultValues = Element.field.default_value.Split(',');
                var defaultItems = ListItems.Where(li => defaultValues.Where(dv => int.Parse(dv) == ((ListItem)li).list_item_id).Select(dv => 1).Any()).ToArray();
                foreach (ListItem defaultItem in defaultItems)
                {
                    SelectListItem(defaultItem);
                }
            }
        }
        #endregion

        #region methods

        public override async Task InitAsync()
        {
            // GPS preselection runs only when no answer is stored, so a saved answer is not
            // overridden.
            if (FormElement.FieldValues != null)
            {
                await SetupGPSSuggestionsAsync(false);
            }
            else
            {
                await SetupGPSSuggestionsAsync(true);
            }
        }

        public async Task SetupGPSSuggestionsAsync(bool preSelectItem)
        {
            // Runs only if at least one entry has a gps_location.
            if (ListItems.Where(li => ((ListItem) li).gps_location != null).Select(li => 1).Any())
            {
                GPSSuggestionResult<ListItem> gpsResult =
                    await SupportClasses.GPS.SetupGPSSuggestionsAsync<ListItem>(
                        ListItems.Select(li => (ListItem) li).ToArray(), false);
                if (gpsResult.GPSSuggestions.Length > 0)
                {
                    // Takes a copy of the flat entries before the collection is replaced.
                    var prevItems = ListItems.Select(li => (ListItem) li).ToArray();
                    // Assigning through the setter raises the change notification for the new
                    // collection.
                    ListItems = new ObservableCollection<IItemBase>();
                    ListItems.Add(new ItemsGroup(Translations.Lists_NearbyHeaderText, true, gpsResult.GPSSuggestions));
                    // The second group has no header and holds every entry not suggested.
                    ListItems.Add(new ItemsGroup("", false, prevItems.Except(gpsResult.GPSSuggestions).ToArray()));
                    HasSuggestions = true;
                }
                else
                {
                    HasSuggestions = false;
                }

                if (preSelectItem && gpsResult.PreSelectedItem != null)
                {
                    // Selects without navigation, so setting up the view does not move past this
                    // element.
                    SelectListItem(gpsResult.PreSelectedItem);
                }
            }
        }

        public List<MobileFormListItem> GetListItems()
        {
            // Works on a copy, so adding "other" leaves the element's own list unchanged.
            List<MobileFormListItem> items = Element.field.list_items.ToList();
            if (AllowOther)
            {
                MobileFormListItem other = new MobileFormListItem()
                {
                    children = null,
                    gps_location = null,
                    name = Translations.List_Other,
                    unique_export_identifier = null,
                    list_item_id = -1
                };
                items.Add(other);
            }
            return items;
        }     

        private ObservableCollection<IItemBase> ConvertListItems(List<MobileFormListItem> listItems)
        {
            ObservableCollection<IItemBase> items = new ObservableCollection<IItemBase>();
            for (int i = 0; i < listItems.Count; i++)
            {
                // The index is the entry's position in the list, with "other" last when present.
                items.Add(new ListItem(listItems[i], this, i));
            }

            return items;
        }

        /// <summary>
        /// Fire-and-forget wrapper with navigation disabled, used for preselection.
        /// </summary>
        private async void SelectListItem(object param)
        {
            await SelectListItemAsync(param, false);
        }

        /// <summary>
        /// Public entry point that allows navigation, as the command does.
        /// </summary>
        public async Task SelectListItemAsync(object param)
        {
            await SelectListItemAsync(param, true);
        }

        private async Task SelectListItemAsync(object param, bool allowNavigate)
        {
            try
            {
                // The finally block clears IsBusy even if the cast below throws.
                IsBusy = true;
                var navigate = false;
                // param must be a ListItem; anything else throws InvalidCastException.
                ListItem item = (ListItem)param;
                // In multi-select mode a tap toggles the entry in or out of the selection.
                if (MultiSelect)
                {
                    if (item.Selected)
                    {
                        _selectedListItems.Remove(item);
                    }
                    else
                    {
                        _selectedListItems.Add(item);
                    }
                    item.Selected = !item.Selected;
                }
                else if (item.Selected)
                {
                    // In single-select mode, tapping the chosen entry clears it only when the
                    // field is not required.
                    if (!Element.field.required)
                    {
                        _selectedListItems.Clear();
                        item.Selected = false;
                    }
                }
                else
                {
                    // A new single choice replaces the whole previous selection.
                    foreach (var listitem in _selectedListItems)
                    {
                        listitem.Selected = false;
                    }
                    _selectedListItems.Clear();
                    _selectedListItems.Add(item);
                    item.Selected = true;

                    // Handles navigation if a list item is selected
                    if (allowNavigate && item.list_item_id != -1)
                    {
                        navigate = true;
                    }
                }

                NotifyPropertyChanged("OtherOptionShowing");
                SetFieldValue();
                if (navigate)
                {
                    // Waits a little bit before navigating so the delay effect is noticable
                    await Task.Delay(100);
                    // Null-conditional, so nothing happens when no next-element command is set.
                    GoToNextElementCommand?.Execute(null);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void SetFieldValue()
        {
            // The "other" entry is left out until OtherAnswer has non-blank text, and every entry
            // written gets OtherAnswer as its value. For example, item 3 and "other" with text "x"
            // give ids "3" and "-1", both with value "x".
            this.FormElement.FieldValues = _selectedListItems
                .Where(li => !li.IsOtherViz || !string.IsNullOrWhiteSpace(OtherAnswer))
                .Select(li => new FieldValue()
            {
                id = li.list_item_id.ToString(),
                value = string.IsNullOrEmpty(OtherAnswer) ? null : OtherAnswer,
                description = null
            }).ToArray();
        }

        #endregion

    }
}
