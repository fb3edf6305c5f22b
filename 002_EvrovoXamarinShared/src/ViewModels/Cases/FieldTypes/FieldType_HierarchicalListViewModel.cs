/*
 * Backs a form field in which the user picks one or more items from a tree of list items and
 * stores the picks as the form element's field values. The server items are wrapped lazily into
 * nested ListItem objects, and a fake root is pushed onto a parent stack. Each push or pop swaps
 * the single visible entry of CurrentShowingLevels for that level's children. When GPS suggestions
 * exist, the top level is split into a nearby group and a group for the rest. Selection goes
 * through SelectListItemAsync, which updates the selected list, raises change notices and rewrites
 * FormElement.FieldValues.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Request.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes.SupportClasses;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes
{
    public class FieldType_HierarchicalListViewModel : FieldTypeViewModelBase
    {
        /// <summary>
        /// Always holds one level after each push or pop; the UI binds to it to show the children
        /// of the current parent.
        /// </summary>
        private ObservableCollection<LevelBase> _currentShowingLevels = new ObservableCollection<LevelBase>();
        public Command ShowSelectedItemsCommand { get; }
        public Command NavigateToLevelCommand { get; }
        public Command SelectListItemCommand { get; }
        public Command LevelUpCommand { get; }
        public Command LevelDownCommand { get; }

        public int CurrentLevelListItemID { get; set; }

        public string PopupTitle
        {
            get { return _popupTitle; }
            set
            {
                _popupTitle = value;
                NotifyPropertyChanged(nameof(PopupTitle));
            }
        }

        public ObservableCollection<LevelBase> CurrentShowingLevels
        {
            get
            {
                return _currentShowingLevels;
            }

            set
            {
                _currentShowingLevels = value;
            }
        }

        public Evrovo.Xamarin.Shared.Controls.Cases.FormElement FormElement { get { return _formElement; } }

        public MobileFormElement Element
        {
            get
            {
                return _element;
            }

            set
            {
                _element = value;
                NotifyPropertyChanged("Element");
            }
        }

        /// <summary>
        /// On first read, converts the element's root items into ListItem wrappers, with their
        /// whole subtree, and caches them; assigning null makes the next read rebuild them.
        /// </summary>
        public ListItem[] ListItems
        {
            get
            {
                if (_listItems == null)
                {
                    _listItems = ConvertListItems(GetRootListItems(), this, null);
                }

                return _listItems;
            }
            set
            {
                _listItems = value;
            }
        }


        /// <summary>
        /// Navigation history: the fake root sits at the bottom, and the top is the parent whose
        /// children are shown. Root items have a null Parent rather than the fake root.
        /// </summary>
        private Stack<ListItem> _parentStack = new Stack<ListItem>();

        /// <summary>
        /// Items in the order they were selected; SetFieldValue copies this list, in order, into
        /// the form's field values.
        /// </summary>
        private List<ListItem> _selectedListItems = new List<ListItem>();

        private MobileFormElement _element;

        private FormElement _formElement;

        private ListItem[] _listItems;
        private bool _selectedItemsShowing;
        private bool _currentPathShowing;
        private bool _isBusy;
        private string _popupTitle = "";
        private ListItem[] _gpsSuggestions;
        private Command _extraButtonClickedCommand;
        private View _popupContainer;

        public List<ListItem> SelectedListItems
        {
            get
            {
                return _selectedListItems;
            }
        }

        public List<PathItem> CurrentPath
        {
            get
            {
                // A stack enumerates from top to bottom, so Reverse puts the root first. For a
                // stack of fakeRoot, A, B the result is fakeRoot, A, B, and only B is flagged as
                // last.
                var output = _parentStack.Select(item => new PathItem() { ListItem = item, IsLastItem = false }).Reverse().ToList();
                if(output.Count > 0)
                {
                    output[output.Count - 1].IsLastItem = true;
                }
                return output;
            }
        }

        /// <summary>
        /// False when there is no element or the field has no multi_select value.
        /// </summary>
        public bool MultiSelect
        {
            get
            {
                if(_element != null)
                {
                    if (!_element.@field.multi_select.HasValue)
                        return false;

                    return _element.@field.multi_select.Value;

                }

                return false;

            }
        }

        /// <summary>
        /// When true, SelectListItemAsync throws on any item that has children.
        /// </summary>
        public bool OnlyLeaves
        {
            get
            {
                if (_element != null)
                {
                    if (!_element.@field.only_leaves.HasValue)
                        return false;

                    return _element.@field.only_leaves.Value;

                }

                return false;

            }
        }

        public bool AnyItemsSelected
        {
            get
            {
                return _selectedListItems.Count >= 1;
            }
        }

        public bool SelectedItemsShowing
        {
            get { return _selectedItemsShowing; }
            set
            {
                _selectedItemsShowing = value;
                NotifyPropertyChanged(nameof(SelectedItemsShowing));
            }
        }

        public bool CurrentPathShowing
        {
            get { return _currentPathShowing; }
            set
            {
                _currentPathShowing = value;
                NotifyPropertyChanged(nameof(CurrentPathShowing));
            }
        }

        public int SelectedItemsCount
        {
            get
            {
                return _selectedListItems.Count;
            }
        }

        public int ParentStackCount
        {
            get
            {
                return _parentStack.Count;
            }
        }

        /// <summary>
        /// Raising ChangeCanExecute here disables the selection and navigation commands while a
        /// selection is running, so taps during the delay before moving on are ignored.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyPropertyChanged(nameof(IsBusy));
                SelectListItemCommand.ChangeCanExecute();
                NavigateToLevelCommand.ChangeCanExecute();
                LevelUpCommand.ChangeCanExecute();
                LevelDownCommand.ChangeCanExecute();
            }
        }

        public override Command ExtraButtonClickedCommand => _extraButtonClickedCommand;

        public FieldType_HierarchicalListViewModel(MobileFormElement element, FormElement formElement) : this(element, formElement, null)
        {

        }

        /// <summary>
        /// Wraps a server list item with its parent link, its position among its siblings and its
        /// selected state. The position and parent link feed the derived ParentPath and
        /// OrderTreeCode.
        /// </summary>
        public class ListItem : SupportClasses.ListItem<ListItem>
        {
            public string RootLevelTranslation
            {
                get
                {
                    if (_parentModel != null)
                        return _parentModel.Translations.HierarchicalList_RootLevel;

                    return "";
                }
            }

            private bool _selected;

            private FieldType_HierarchicalListViewModel _parentModel;
            private ListItem _parent;
            private string _orderTreeCode;
            private string _parentPath;
            private bool _isFakeRoot;

            public ListItem(FieldType_HierarchicalListViewModel parentModel, int index, ListItem parent, bool isFakeRoot) : this(null, parentModel, index, parent, isFakeRoot)
            {

            }
            /// <summary>
            /// Children are converted with this item as their parent, so the whole subtree is built
            /// at once. A null source, used for the fake root, leaves TypedChildren for the caller
            /// to set.
            /// </summary>
            public ListItem(MobileFormListItem source, FieldType_HierarchicalListViewModel parentModel, int index, ListItem parent, bool isFakeRoot) : base(source, index)
            {
                if (source != null)
                {
                    TypedChildren = ConvertListItems(source.children, parentModel, this);
                }
                
                _parentModel = parentModel;
                _parent = parent;

                Selected = false;
                _isFakeRoot = isFakeRoot;
            }

            public bool IsFakeRoot { get { return _isFakeRoot; } }


            public bool IsLeaf
            {
                get
                {
                    return TypedChildren == null || TypedChildren.Length == 0;
                }
            }

            /// <summary>
            /// Items with no permission flag count as allowed.
            /// </summary>
            public bool Allowed
            {
                get
                {
                    return has_permissions == null || has_permissions.Value;
                }
            }

            /// <summary>
            /// Built once and cached. It holds the ancestor names from the top down and leaves out
            /// the item's own name. For an item under Mid, where Mid is under Top, it reads "Top
            /// &gt; Mid". A root item gets an empty string.
            /// </summary>
            public string ParentPath
            {
                get
                {
                    if(_parentPath == null)
                    {
                        _parentPath = "";
                        ListItem curr = _parent;
                        while(curr != null)
                        {
                            _parentPath = curr.name + (_parentPath == "" ? "" : " > " + _parentPath);
                            curr = curr.Parent;
                        }
                    }

                    return _parentPath;
                }
            }

            public string ParentName
            {
                get
                {
                    return _parent?.name;
                }
            }

            public ListItem Parent
            {
                get { return _parent; }
            }

            /// <summary>
            /// Joins the zero-padded sibling indexes from the root down to this item. An item at
            /// index 2, under a parent at index 1 that is under a root item at index 0, gets
            /// "000.001.002". The padding keeps string order equal to tree order while every index
            /// stays below 1000.
            /// </summary>
            public string OrderTreeCode
            {
                get
                {
                    if (_orderTreeCode == null)
                    {
                        string code = Index.ToString().PadLeft(3, '0');
                        ListItem curr = Parent;

                        while(curr != null)
                        {
                            code = curr.Index.ToString().PadLeft(3, '0') + "." + code;
                            curr = curr.Parent;
                        }

                        _orderTreeCode = code;
                    }
                    return _orderTreeCode;
                }
            }

            public bool Selected
            {
                get
                {
                    return _selected;
                }
                set
                {
                    // Only a real change raises the notification.
                    if(_selected != value)
                    {
                        _selected = value;
                        NotifyPropertyChanged(nameof(Selected));
                    }
                }
            }

        }

        /// <summary>
        /// The top level used when GPS suggestions exist; it holds grouped items instead of a flat
        /// list.
        /// </summary>
        public class ShowingRootLevel : LevelBase
        {
            public ObservableCollection<ItemsGroup> ListItems { get; set; }

            public override bool HasSuggestions => true;
        }

        public class ShowingLevel : LevelBase
        {
            public ObservableCollection<ListItem> ListItems { get; set; }

            public override bool HasSuggestions => false;

            /// <summary>
            /// True when any shown item has no parent_id on the server side, which marks it as a
            /// top-level item.
            /// </summary>
            public bool IsRootLevel {
                get
                {
                    return ListItems.Where(li => li.parent_id == null).Select(li => 1).Any();
                }
            }
        }

        public class LevelBase
        {
            public virtual bool HasSuggestions { get; }
        }

        /// <summary>
        /// A bindable group carrying a header name and a flag that marks it as the
        /// nearby-suggestions group.
        /// </summary>
        public class ItemsGroup : ObservableCollection<ListItem>
        {
            public string GroupName { get; set; }

            public bool IsSuggestions { get; set; }

            public ItemsGroup(string name, bool isSuggestions, ListItem[] items) : base(items)
            {
                GroupName = name;
                IsSuggestions = isSuggestions;
            }
        }

        public class PathItem
        {
            public ListItem ListItem { get; set; }
            public bool IsLastItem { get; set; }
        }

        /// <summary>
        /// Throws unless the element is a field of the hierarchical list type. Element and popup
        /// container are stored before the commands are built, because the commands read them.
        /// </summary>
        public FieldType_HierarchicalListViewModel(MobileFormElement element, FormElement formElement, View popupContainer) : base(formElement)
        {
            if(element.element_type != ElementType.field) 
                throw new InvalidOperationException("Element was not a field");

            if(element.@field.type != field_type.hierarchical_list)
                throw new InvalidOperationException("Element did not contain a field of hierarchical list type");

            Element = element;
            _formElement = formElement;
            _popupContainer = popupContainer;
            ExtraButtonShowing = true;
            ExtraButtonSource = "NavPathIconSmall.png";

            // The command parameter is passed on as the view for the popup. The flags are switched
            // before the popup is shown, so it opens with the selected-items view and not the path
            // view.
            ShowSelectedItemsCommand = new Command((popup) =>
            {
                CurrentPathShowing = false;
                SelectedItemsShowing = true;


                ShowPopupCommand?.Execute(popup);
                PopupTitle = Translations.HierarchicalList_PopupTitle_SelectedItems;
            });

            _extraButtonClickedCommand = new Command(() =>
            {
                SelectedItemsShowing = false;
                CurrentPathShowing = true;
                ShowPopupCommand?.Execute(_popupContainer);
                PopupTitle = Translations.HierarchicalList_PopupTite_Hierarchy;
            });

            // Selection and level-down go through the async path with navigation allowed. All four
            // guarded commands report they can't run while IsBusy is true.
            SelectListItemCommand = new Command(async (param) =>
            {
                await SelectListItemAsync(param);
            }, (param) =>
            {
                return !IsBusy;
            });

            NavigateToLevelCommand = new Command((param) =>
            {
                NavigateToLevel((ListItem)param);
            }, (param) =>
            {
                return !IsBusy;
            });

            LevelUpCommand = new Command(LevelUp, () =>
            {
                return !IsBusy;
            });

            LevelDownCommand = new Command(async (param) =>
            {
                await LevelDownAsync(param);
            }, (param) =>
            {
                return !IsBusy;
            });
        }

        /// <summary>
        /// The order matters. GPS suggestions must be set before the fake root is pushed, so that
        /// the root level is built grouped. A GPS pre-selection is made only when no values are
        /// saved yet. Selecting an item writes FieldValues, so the later default-value step runs
        /// only when nothing was selected before it.
        /// </summary>
        public override async Task InitAsync()
        {


            bool gpsItemSelected = false;

            if (CheckForGPSItems())
            {

                var result = await GPS.SetupGPSSuggestionsAsync<ListItem>(ListItems, OnlyLeaves);
                _gpsSuggestions = result.GPSSuggestions;
                if(FormElement.FieldValues == null && result.PreSelectedItem != null)
                {
                    SelectListItem(result.PreSelectedItem);
                    gpsItemSelected = true;
                }
            }

            // The fake root has no server source, so its children are set to the real root items.
            // It becomes the bottom of the stack.
            var fakeRoot = new ListItem(this, 0, null, true)
            {
                TypedChildren = ListItems
            };

            PushParent(fakeRoot);

            // Saved ids are parsed with int.Parse, so a non-numeric id throws a FormatException.
            if(!gpsItemSelected && FormElement.FieldValues != null && FormElement.FieldValues.Length > 0)
            {
                //Select based on the fieldvalues
                var items = FindListItemsRecursive(ListItems, FormElement.FieldValues.Select(fv => int.Parse(fv.id)).ToArray());
                foreach(var item in items)
                {
                    SelectListItem(item);
                }
            }

            if(FormElement.FieldValues == null && !string.IsNullOrWhiteSpace(Element.@field.default_value))
            {
                // A default of "3,7" becomes the ids 3 and 7. int.Parse accepts spaces around each
                // number.
                var defaultValues = Element.@field.default_value.Split(',');
                var items = FindListItemsRecursive(ListItems, defaultValues.Select(dv => int.Parse(dv)).ToArray());
                foreach (var item in items)
                {
                    SelectListItem(item);
                }
            }
        }

        /// <summary>
        /// Walks the tree depth-first and returns the matches in tree order, not in the order of
        /// itemsToFind. An id found more than once is added only once within each call, so a
        /// duplicate in the list of ids to find still yields one item.
        /// </summary>
        private List<ListItem> FindListItemsRecursive(ListItem[] items, int[] itemsToFind)
        {
            var output = new List<ListItem>();
            var foundIDs = new HashSet<int>();
            foreach (var li in items)
            {
                if (Array.IndexOf(itemsToFind, li.list_item_id) > -1 && !foundIDs.Contains(li.list_item_id))
                {
                    //It's a match
                    output.Add(li);
                    foundIDs.Add(li.list_item_id);
                }

                var childResult = FindListItemsRecursive(li.TypedChildren, itemsToFind);
                foreach(var child in childResult)
                {
                    if (!foundIDs.Contains(child.list_item_id))
                    {
                        output.Add(child);
                        foundIDs.Add(child.list_item_id);
                    }
                        
                }

            }
            return output;
        }

        private bool CheckForGPSItems()
        {
            return CheckForGPSItems(ListItems);
        }

        /// <summary>
        /// Stops at the first item anywhere in the subtree that has a GPS location.
        /// </summary>
        private bool CheckForGPSItems(ListItem[] parent)
        {
            foreach(var item in parent)
            {
                if (item.gps_location != null)
                    return true;

                if(CheckForGPSItems(item.TypedChildren))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A parent already on the stack is ignored, so a level can't appear twice in the path.
        /// </summary>
        private void PushParent(ListItem parent)
        {
            //Make sure new parent isn't in the stack
            if (_parentStack.Contains(parent))
            {
                return;
            }

            _parentStack.Push(parent);

            // A stack count of 1 means the fake root was just pushed. Only that level shows the
            // nearby group, and Except leaves out of the second group any child equal to a
            // suggestion.
            if(ParentStackCount == 1 && _gpsSuggestions != null && _gpsSuggestions.Length > 0)
            {
                ObservableCollection<ItemsGroup> groups = new ObservableCollection<ItemsGroup>();
                groups.Add(new ItemsGroup(Translations.Lists_NearbyHeaderText, true, _gpsSuggestions));
                groups.Add(new ItemsGroup("", false, parent.TypedChildren.Except(_gpsSuggestions).ToArray()));
                CurrentShowingLevels.Add(new ShowingRootLevel() { ListItems = groups });
            } else
            {
                CurrentShowingLevels.Add(new ShowingLevel()
                {
                    ListItems = new ObservableCollection<ListItem>(parent.TypedChildren)
                });
            }
            
            // The new level is added before the old one is removed, so the collection is never
            // empty in between.
            if (CurrentShowingLevels.Count > 1)
            {
                CurrentShowingLevels.RemoveAt(0);
            }

            NotifyPropertyChanged(nameof(CurrentPath));
        }

        /// <summary>
        /// The fake root is never popped, so a level-up at the root does nothing. The level is
        /// rebuilt from the new top parent, including the GPS grouping when back at the root.
        /// </summary>
        private void PopParent()
        {
            if (_parentStack.Count > 1)
            {
                _parentStack.Pop();

                var newParent = _parentStack.Peek();
                if(ParentStackCount == 1 && _gpsSuggestions != null && _gpsSuggestions.Length > 0)
                {
                    ObservableCollection<ItemsGroup> groups = new ObservableCollection<ItemsGroup>();
                    groups.Add(new ItemsGroup(Translations.Lists_NearbyHeaderText, true, _gpsSuggestions));
                    groups.Add(new ItemsGroup("", false, newParent.TypedChildren.Except(_gpsSuggestions).ToArray()));
                    CurrentShowingLevels.Insert(0, new ShowingRootLevel() { ListItems = groups });
                } else
                {
                    CurrentShowingLevels.Insert(0, new ShowingLevel()
                    {
                        ListItems = new ObservableCollection<ListItem>(newParent.TypedChildren)
                    });
                }
                

                // The restored level was inserted at index 0, so the level being left is now at
                // index 1.
                CurrentShowingLevels.RemoveAt(1);

                NotifyPropertyChanged(nameof(CurrentPath));
            }
        }

        /// <summary>
        /// Runs without navigation; it is used when restoring selections during InitAsync. With
        /// navigation off, nothing is awaited, so the selection completes before this call returns.
        /// </summary>
        private async void SelectListItem(object param)
        {
            await SelectListItemAsync(param, false);
        }

        public async Task SelectListItemAsync(object param)
        {
            await SelectListItemAsync(param, true);
        }

        /// <summary>
        /// Items without permission are ignored silently. A non-leaf under OnlyLeaves throws, and
        /// IsBusy is still cleared by the finally block. Change notices and SetFieldValue run only
        /// for allowed items.
        /// </summary>
        private async Task SelectListItemAsync(object param, bool allowNavigate)
        {
            try
            {

                IsBusy = true;

                bool doNavigate = false;
                ListItem item = (ListItem)param;

                if (item.has_permissions == null || item.has_permissions.Value)
                {

                    if (OnlyLeaves)
                    {
                        //Verify that this isn't a non-leaf selection!
                        if ((item.TypedChildren ?? new ListItem[0]).Length > 0)
                        {
                            throw new InvalidOperationException("Cannot select a non-leaf, when OnlyLeafs == True");
                        }
                    }

                    // Multi-select toggles membership. Selecting A, B, then A again leaves only B.
                    if (MultiSelect)
                    {
                        //Multi select <-> There could be more than one! We don't do negaion checks, we directly negate if it's already added!

                        if (item.Selected)
                        {
                            _selectedListItems.Remove(item);
                        }
                        else
                        {
                            _selectedListItems.Add(item);
                        }

                        //Toggle the selected bool
                        item.Selected = !item.Selected;
                    }
                    else
                    {
                        //Single select <-> If the item is already selected, we unselect it. If another is selected, we unselect that!
                        if (item.Selected)
                        {
                            //Unselect!
                            if (!Element.@field.required)
                            {
                                // A required single-select field keeps its one selection: tapping
                                // the selected item again does nothing.
                                _selectedListItems.Clear();
                                item.Selected = false;
                            }
                        }
                        else
                        {
                            //Not selected - we select this new item!

                            //Unselect existing item!
                            foreach (var oldListItem in _selectedListItems)
                                oldListItem.Selected = false;

                            _selectedListItems.Clear();

                            //Add the new item
                            _selectedListItems.Add(item);

                            //Set it's bool
                            item.Selected = true;

                            //Populate the view based upon the new item
                            if (allowNavigate)
                                doNavigate = true;
                        }
                    }


                    NotifyPropertyChanged(nameof(AnyItemsSelected));
                    NotifyPropertyChanged(nameof(SelectedItemsCount));
                    NotifyPropertyChanged(nameof(SelectedListItems));
                    NotifyPropertyChanged("SelectedPartentStack");

                    SetFieldValue();

                    if (doNavigate)
                    {
                        // The short pause comes after the field value is already stored and before
                        // moving on to the next form element.
                        await Task.Delay(100);
                        GoToNextElementCommand?.Execute(null);
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Replaces the field values with one entry per selected item. No selection gives an empty
        /// array, not null.
        /// </summary>
        public void SetFieldValue()
        {
            FormElement.FieldValues = _selectedListItems.Select(li => new FieldValue()
            {
                id = li.list_item_id.ToString(),
                value = li.name,
                description = null //No description
            }).ToArray();
        }

        /// <summary>
        /// Pops until the top is a child of listItem, and LevelUp then pops once more so that
        /// listItem ends up on top. With a stack of fakeRoot, A, B, C, going to A pops C, stops at
        /// B because its Parent is A, and LevelUp leaves A on top. Root items have a null Parent,
        /// so the fake root uses its own loop down to two entries.
        /// </summary>
        public void NavigateToLevel(ListItem listItem)
        {
            if (_parentStack.Peek() == listItem)
                return; //We're already at this level

            if (listItem.IsFakeRoot)
            {
                //Always goes to root
                while (_parentStack.Count > 2)
                    _parentStack.Pop();
            }
            else
            {
                while (_parentStack.Peek().Parent != listItem)
                    _parentStack.Pop();
            }

            ClosePopup();
            LevelUp();
        }

        /// <summary>
        /// A non-leaf item opens its children. A leaf is selected instead, with navigation to the
        /// next element allowed.
        /// </summary>
        public async Task LevelDownAsync(object param)
        {
            if(param == null)
                throw new InvalidOperationException("No object was given");

            if(param is ListItem listItem)
            {
                if (!listItem.IsLeaf)
                    PushParent(listItem);
                else
                    await SelectListItemAsync(param);
            }
            else
            {
                throw new InvalidOperationException("Given object was no listItem");
            }
        }

        public void LevelUp()
        {
            PopParent();
        }

        #region Utilities

        public MobileFormListItem[] GetRootListItems()
        {
            return Element.@field.list_items;
        }

        /// <summary>
        /// Each item's Index is its position in the source sequence, starting at 0. That index is
        /// what OrderTreeCode pads. A null sequence gives an empty array, so TypedChildren is never
        /// null for converted items.
        /// </summary>
        public static ListItem[] ConvertListItems(IEnumerable<MobileFormListItem> listItems, FieldType_HierarchicalListViewModel parentViewModel, ListItem parent)
        {
            var output = new List<ListItem>();
            if(listItems != null)
            {
                int i = 0;
                foreach(var li in listItems)
                {
                    var listItem = new ListItem(li, parentViewModel, i, parent, false);
                    output.Add(listItem);
                    i++;
                }
            }
            return output.ToArray();
        }

        #endregion
    }
}
