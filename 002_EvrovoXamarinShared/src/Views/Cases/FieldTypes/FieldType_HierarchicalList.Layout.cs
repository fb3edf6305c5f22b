using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.Behaviors;
using Evrovo.Xamarin.Shared.Converters;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CarouselViewControl = CarouselView.FormsPlugin.Abstractions.CarouselViewControl;
using CarouselViewOrientation = CarouselView.FormsPlugin.Abstractions.CarouselViewOrientation;
using DynamicResource = Xamarin.Forms.Internals.DynamicResource;
using GridView = Evrovo.Xamarin.Shared.Controls.GridView;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    public partial class FieldType_HierarchicalList : FieldTypeBase
    {
        // Not built: fields, constructors, view model and UI code of another code base (DataSource, ApiClient, Item...); the constructor is FieldType_HierarchicalList.xaml.cs's.
#if false
        private string areaCode;
        private DataSource dataSource;
        private List<string> fieldFilter;
        private bool? reverseLookup;
        private bool restoringCarousel;

        #region net standard constructors

        /// <summary>
        /// reverseLookup defaults to false. A null value behaves the same as false everywhere it is
        /// read.
        /// </summary>
        public FieldType_HierarchicalList(string areaCode, DataSource dataSource, List<string> fieldFilter = null,
            bool? reverseLookup = false)
        {
            InitializeComponent();
            BindingContext = new HierarchicalListViewModel
            {
                CurrentPath = new List<Item>(),
                CurrentPathShowing = false,
                SelectedItems = new List<Item>(),
                AnyItemsSelected = false,
                SelectedItemsShowing = false,
                PopupTitle = areaCode,
                AnySelectableAncestors = false,
                SelectedListItems = new Dictionary<int, ObservableCollection<Item>>()
            };
            this.areaCode = areaCode;
            this.dataSource = dataSource;
            this.fieldFilter = fieldFilter;
            this.reverseLookup = reverseLookup;
        }

        #endregion

        public FieldType_HierarchicalList(ReadSection item)
        {
            InitializeComponent();
            BindingContext = new HierarchicalListViewModel
            {
                CurrentPath = new List<Item>(),
                CurrentPathShowing = false,
                SelectedItems = new List<Item>(),
                AnyItemsSelected = false,
                SelectedItemsShowing = false,
                PopupTitle = item.areaDescription,
                AnySelectableAncestors = false,
                SelectedListItems = new Dictionary<int, ObservableCollection<Item>>()
            };
            areaCode = item.area;
            dataSource = new DataSource(item.dataSource);
            fieldFilter = item.fieldFilter;
            reverseLookup = item.reverseValueLookup;
        }


        /// <summary>
        /// A value can only be saved once at least one item is selected.
        /// </summary>
        public override bool ValueSaveable => SelectedItems.Count > 0;

        internal List<Item> SelectedItems
        {
            get => ViewModel.SelectedItems;
            set
            {
                ViewModel.SelectedItems = value;
                // This keeps AnyItemsSelected in step with the list. An empty list is valid and
                // clears the flag. A null value throws on Count.
                if (value.Count > 0)
                {
                    if (!AnyItemsSelected)
                        AnyItemsSelected = true;
                }
                else
                {
                    AnyItemsSelected = false;
                }
            }
        }

        internal bool AnyItemsSelected
        {
            get => ViewModel.AnyItemsSelected;
            set => ViewModel.AnyItemsSelected = value;
        }

        private HierarchicalListViewModel ViewModel
        {
            get => (HierarchicalListViewModel) BindingContext;
            set => BindingContext = value;
        }

        public override freetextField GetFreeTextFieldForXmlExport()
        {
            return new freetextField
            {
                dataFieldCode = areaCode,
                dataFieldType = "HierarchicalList",
                dataFieldData = SelectedItems.Select(i => i.value).ToArray()
            };
        }

        private async Task LoadInitialLevels()
        {
            var items = await dataSource.GetRootLevelItems();
            var rootLevel = new ObservableCollection<Item>(items);
            CarouselView.ItemsSource = new List<ObservableCollection<Item>>
            {
                rootLevel
            };
            // The handler is attached after the first ItemsSource is set, so only later
            // assignments trigger a restore. Each call to this method adds another handler.
            CarouselView.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "ItemsSource" && !restoringCarousel)
                    RestoreCarouselFromCurrentPath();
            };
            AnySelectableAncestors = rootLevel.Any(i => i.IsSelectable && !i.IsLeaf);
        }

        private async void RestoreCarouselFromCurrentPath()
        {
            // Level 0 is built from the children of CurrentPath[0], or from the root when the path
            // is empty. The loop therefore starts at path index 1, and each further path item adds
            // one level.
            var i = 1;
            var levels = new List<ObservableCollection<Item>>
            {
                ViewModel.CurrentPath.Count > 0 
                    ? new ObservableCollection<Item>(await dataSource.GetChildren(ViewModel.CurrentPath.First().key))
                    : new ObservableCollection<Item>(await dataSource.GetRootLevelItems())
            };
            while (i < ViewModel.CurrentPath.Count)
            {
                var currentPathItemsChildrenFromApi =
                    await dataSource.GetChildren(ViewModel.CurrentPath[i].key);
                levels.Add(new ObservableCollection<Item>(currentPathItemsChildrenFromApi));
                i++;
            }

            restoringCarousel = true;
            try
            {
                CarouselView.ItemsSource = levels;
            }
            finally
            {
                restoringCarousel = false;
            }
            CarouselView.BindingContext = CarouselView.ItemsSource;
            for (var j = 0; j < ViewModel.CurrentPath.Count; j++)
            {
                var experimentalCurrentPath = ViewModel.CurrentPath.GetRange(0, j + 1);
                // This finds the first carousel level that holds any key from the path prefix.
                // First throws if no level holds one, so every path key must appear in some loaded
                // level.
                var levelIndex = ((List<ObservableCollection<Item>>)CarouselView.ItemsSource)
                    .Select((list, index) =>
                        list.Any(levelItem => experimentalCurrentPath.Any(path => path.key == levelItem.key)) ? index :
                        -1)
                    .First(index => index != -1);
                // Only the last path item is scrolled to. When its level is 0, no scroll is done,
                // since the carousel already starts there.
                if (levelIndex == 0 || j + 1 != ViewModel.CurrentPath.Count)
                    continue;
                var item = ViewModel.CurrentPath[j];
                SetPosition(levelIndex, item);
            }
        }

        

        private async void SetPosition(int levelIndex, Item item)
        {
            // The level page is scrolled to first, and then the item inside that level, so the
            // second scroll targets the level now shown.
            await CarouselView.ScrollTo(levelIndex, false);
            var items = (List<ObservableCollection<Item>>) CarouselView.ItemsSource;
            // This takes the item's index in the last level that contains its key. It falls back
            // to 0 when no level has the key.
            var currentItemPosition = items.Aggregate(0,
                (previous, current) => current.Any(i => i.key == item.key) ? current.IndexOf(current.First(i => i.key == item.key)) : previous);
            await CarouselView.ScrollTo(currentItemPosition, levelIndex, false);
        }

        private async Task<BaseApiResponse> PostChoiceAsCurrent(Item item)
        {
            var dataContent = new
            {
                coordinates = item.key,
                multiSelection = reverseLookup.HasValue && reverseLookup.Value
            };
            var postChoiceAsCurrentResponse =
                await ApiClient.GetRestService("ParsedCase").PostDataAsync(
                    $"/parsedCase/{ParsedCase.Reference}/libraryField/{fieldFilter.First()}/value",
                    JsonConvert.SerializeObject(dataContent));
            // On any status other than OK, the case is reloaded so the local copy matches the
            // server. The failed response is still returned to the caller.
            if (postChoiceAsCurrentResponse.httpStatusCode != System.Net.HttpStatusCode.OK)
            {
                var parsedCase = await ApiClient.GetRestService("ParsedCase")
                    .GetDataAsync<ParsedCaseWrapper>($"/parsedCase/{ParsedCase.Reference}");
                ParsedCase = parsedCase.data;
            }

            return postChoiceAsCurrentResponse;
        }

        #region viewmodel

        public class HierarchicalListViewModel : BindableObject
        {
            /// <summary>
            /// this is the keys of the currently selected route
            /// </summary>
            public List<Item> CurrentPath
            {
                get => currentPath;
                set { currentPath = value; OnPropertyChanged(); }
            }

            private List<Item> currentPath;

            /// <summary>
            /// this is the keys of all the items selected by the user
            /// keys are unique
            /// an empty <c>List</c> <see cref="Item"/> is a valid state
            /// </summary>
            public List<Item> SelectedItems { get; set; }

            public Dictionary<int, ObservableCollection<Item>> SelectedListItems { get; set; }

            private bool currentPathShowing;
            private bool anyItemsSelected;
            private bool selectedItemsShowing;

            public bool CurrentPathShowing
            {
                get => currentPathShowing;
                set { currentPathShowing = value; OnPropertyChanged(); }
            }

            public bool AnyItemsSelected
            {
                get => anyItemsSelected;
                set { anyItemsSelected = value; OnPropertyChanged(); }
            }

            public bool SelectedItemsShowing
            {
                get => selectedItemsShowing;
                set { selectedItemsShowing = value; OnPropertyChanged(); }
            }
            public bool AnySelectableAncestors { get; set; }

            public string PopupTitle { get; set; }
        }

        #endregion

        #region UI

        private void ShowCurrentPathPopup(object sender, EventArgs e)
        {
            if (ViewModel.CurrentPath.Count > 0) ShowPopup(ViewModel.CurrentPathShowing);
        }

        private void ShowSelectedItemsPopup(object sender, EventArgs e)
        {
            if (ViewModel.AnyItemsSelected) ShowPopup(ViewModel.SelectedItemsShowing);
        }

        /// <summary>
        /// While a popup is showing, all carousel items are hidden so they do not show through.
        /// ClosePopup makes every item visible again.
        /// </summary>
        private void ShowPopup(bool popupShowing)
        {
            Popup.IsVisible = true;
            ((List<ObservableCollection<Item>>) CarouselView.ItemsSource).ForEach(view =>
            {
                foreach (var item in view)
                {
                    item.IsVisible = !popupShowing;
                }
            });
            InfoPopUpStack.IsVisible = popupShowing;
        }

        private void ClosePopup(object sender, EventArgs e)
        {
            ((List<ObservableCollection<Item>>) CarouselView.ItemsSource).ForEach(view =>
            {
                foreach (var item in view)
                {
                    item.IsVisible = true;
                }
            });
            Popup.IsVisible = false;
        }

        #endregion
#endif

        #region layout

        private CarouselViewControl CarouselView;
        private StackLayout Popup;
        private GridView GridViewCurrentPath;
        private GridView GridViewSelectedItems;

        private void InitializeComponent()
        {
            var locationImageStyle = StyleFor(typeof(Image),
                SetterFor(View.MarginProperty, new Thickness(10, 10, 0, 10)),
                SetterFor(View.HorizontalOptionsProperty, LayoutOptions.End),
                SetterFor(VisualElement.HeightRequestProperty, 40d),
                SetterFor(VisualElement.WidthRequestProperty, 40d));
            var leafTrigger = new DataTrigger(typeof(Image)) {Binding = new Binding("IsLeaf"), Value = true};
            leafTrigger.Setters.Add(SetterFor(View.MarginProperty, new Thickness(10)));
            locationImageStyle.Triggers.Add(leafTrigger);

            Resources = new ResourceDictionary
            {
                {"StringNotEmpty", new StringNotEmptyConverter()},
                {"SelectedItemArrayToItemLevels", new SelectedItemArrayToItemLevelsConverter()},
                {"HeaderHeight", new HeaderHeightConverter()},
                {
                    "CarouselView", StyleFor(typeof(CarouselViewControl),
                        SetterFor(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(1, 1, 1, 1)),
                        SetterFor(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All),
                        SetterFor(CarouselViewControl.OrientationProperty, CarouselViewOrientation.Horizontal))
                },
                {
                    "PreviousNavigationStackLayout", StyleFor(typeof(StackLayout),
                        SetterFor(StackLayout.OrientationProperty, StackOrientation.Horizontal),
                        SetterFor(VisualElement.BackgroundColorProperty, new DynamicResource("Grey700")))
                },
                {
                    "PreviousNavigationImage", StyleFor(typeof(Image),
                        SetterFor(VisualElement.HeightRequestProperty, 20d),
                        SetterFor(VisualElement.WidthRequestProperty, 20d),
                        SetterFor(View.MarginProperty, new Thickness(10, 10, 0, 10)))
                },
                {
                    "PreviousNavigationLabel", StyleFor(typeof(Label),
                        SetterFor(View.MarginProperty, new Thickness(5, 10, 0, 10)),
                        SetterFor(Label.FontSizeProperty, new DynamicResource("Font20")),
                        SetterFor(Label.TextColorProperty, new DynamicResource("White")))
                },
                {
                    "CarouselViewStackLayout", StyleFor(typeof(StackLayout),
                        SetterFor(StackLayout.SpacingProperty, 0d))
                },
                {
                    "widgetListView", StyleFor(typeof(ListView),
                        SetterFor(VisualElement.BackgroundColorProperty, new DynamicResource("Grey200")))
                },
                {
                    "ListItemStackLayout", StyleFor(typeof(StackLayout),
                        SetterFor(StackLayout.OrientationProperty, StackOrientation.Vertical),
                        SetterFor(VisualElement.HeightRequestProperty, 80d),
                        SetterFor(StackLayout.SpacingProperty, 0d),
                        SetterFor(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(0)))
                },
                {
                    "ListContentStackLayout", StyleFor(typeof(StackLayout),
                        SetterFor(StackLayout.OrientationProperty, StackOrientation.Horizontal),
                        SetterFor(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand),
                        SetterFor(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand),
                        SetterFor(StackLayout.SpacingProperty, 0d),
                        SetterFor(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(0)))
                },
                {
                    "MarkAreaStackLayout", StyleFor(typeof(StackLayout),
                        SetterFor(VisualElement.HeightRequestProperty, 79.5),
                        SetterFor(VisualElement.WidthRequestProperty, 80d),
                        SetterFor(StackLayout.OrientationProperty, StackOrientation.Horizontal),
                        SetterFor(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand),
                        SetterFor(View.HorizontalOptionsProperty, LayoutOptions.Start),
                        SetterFor(VisualElement.BackgroundColorProperty, new DynamicResource("Grey300")),
                        SetterFor(StackLayout.SpacingProperty, 0d),
                        SetterFor(View.MarginProperty, new Thickness(0)))
                },
                {
                    "NavigateAreaStackLayout", StyleFor(typeof(StackLayout),
                        SetterFor(VisualElement.HeightRequestProperty, 79.5),
                        SetterFor(StackLayout.OrientationProperty, StackOrientation.Horizontal),
                        SetterFor(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand),
                        SetterFor(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand),
                        SetterFor(StackLayout.SpacingProperty, 0d),
                        SetterFor(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(0)),
                        SetterFor(View.MarginProperty, new Thickness(0)))
                },
                {
                    "MarkImage", StyleFor(typeof(Image),
                        SetterFor(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand),
                        SetterFor(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand),
                        SetterFor(VisualElement.HeightRequestProperty, 20d),
                        SetterFor(VisualElement.WidthRequestProperty, 20d))
                },
                {
                    "ItemLabel", StyleFor(typeof(Label),
                        SetterFor(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand),
                        SetterFor(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand),
                        SetterFor(View.MarginProperty, new Thickness(10, 0, 0, 0)),
                        SetterFor(Label.FontSizeProperty, new DynamicResource("Font20")),
                        SetterFor(Label.TextColorProperty, new DynamicResource("Black")))
                },
                {"LocationImage", locationImageStyle},
                {
                    "NavigateImage", StyleFor(typeof(Image),
                        SetterFor(View.HorizontalOptionsProperty, LayoutOptions.End),
                        SetterFor(VisualElement.HeightRequestProperty, 20d),
                        SetterFor(VisualElement.WidthRequestProperty, 20d),
                        SetterFor(View.MarginProperty, new Thickness(10)))
                },
                {
                    "ListSeparatorBoxView", StyleFor(typeof(BoxView),
                        SetterFor(VisualElement.BackgroundColorProperty, new DynamicResource("Grey700")),
                        SetterFor(VisualElement.HeightRequestProperty, 0.5),
                        SetterFor(View.VerticalOptionsProperty, LayoutOptions.End),
                        SetterFor(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand))
                },
                {
                    "ListRoomSelectorButton", StyleFor(typeof(BoxView),
                        SetterFor(VisualElement.HeightRequestProperty, 80d))
                },
                {
                    "SelectorFrame", StyleFor(typeof(Frame),
                        SetterFor(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.99, 0.99, 70, 70)),
                        SetterFor(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.PositionProportional),
                        SetterFor(VisualElement.BackgroundColorProperty, new DynamicResource("Blue")),
                        SetterFor(Frame.CornerRadiusProperty, 35f))
                },
                {
                    "SelectorLabel", StyleFor(typeof(Label),
                        SetterFor(Label.FontSizeProperty, new DynamicResource("Font18")),
                        SetterFor(Label.FontAttributesProperty, FontAttributes.Bold),
                        SetterFor(Label.TextColorProperty, new DynamicResource("White")),
                        SetterFor(Label.HorizontalTextAlignmentProperty, TextAlignment.Center),
                        SetterFor(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand),
                        SetterFor(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand))
                }
            };

            Popup = new StackLayout();

            CarouselView = new CarouselViewControl();
            CarouselView.SetDynamicResource(VisualElement.StyleProperty, "CarouselView");
            CarouselView.SetBinding(CarouselViewControl.ItemsSourceProperty, "CurrentShowingLevels");
            CarouselView.SetValue(CarouselViewControl.ShowArrowsProperty, false);
            CarouselView.SetValue(CarouselViewControl.ShowIndicatorsProperty, false);
            CarouselView.SetValue(CarouselViewControl.IsSwipeEnabledProperty, false);
            CarouselView.SetValue(CarouselViewControl.ItemTemplateProperty, new DataTemplate(LoadLevelTemplate));

            var selectorLabel = new Label();
            selectorLabel.SetDynamicResource(VisualElement.StyleProperty, "SelectorLabel");
            selectorLabel.SetBinding(HighLightTextChangeBehavior.AnimateTextProperty, "SelectedItemsCount");
            selectorLabel.Behaviors.Add(new HighLightTextChangeBehavior());

            var selectorFrame = new Frame();
            selectorFrame.SetDynamicResource(VisualElement.StyleProperty, "SelectorFrame");
            selectorFrame.SetValue(FadeBehavior.FadeIsVisibleProperty, (bool?) false);
            var selectorTap = new TapGestureRecognizer {CommandParameter = Popup};
            selectorTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowSelectedItemsCommand");
            selectorFrame.GestureRecognizers.Add(selectorTap);
            var selectorTrigger = new MultiTrigger(typeof(Frame));
            selectorTrigger.Conditions.Add(new BindingCondition {Binding = new Binding("AnyItemsSelected"), Value = true});
            selectorTrigger.Conditions.Add(new BindingCondition {Binding = new Binding("MultiSelect"), Value = true});
            selectorTrigger.Setters.Add(SetterFor(FadeBehavior.FadeIsVisibleProperty, (bool?) true));
            selectorFrame.Triggers.Add(selectorTrigger);
            selectorFrame.Behaviors.Add(new FadeBehavior());
            selectorFrame.Content = selectorLabel;

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            titleLabel.SetBinding(Label.TextProperty, "PopupTitle");
            titleLabel.SetDynamicResource(Label.FontSizeProperty, "Font16");

            var closeButton = new Button {Text = "X"};
            closeButton.SetDynamicResource(VisualElement.StyleProperty, "PopUpCloseButton");
            closeButton.SetBinding(Button.CommandProperty, "ClosePopupCommand");

            var titleBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(6),
                Children = {titleLabel, closeButton}
            };
            titleBar.SetDynamicResource(VisualElement.BackgroundColorProperty, "Grey200");

            GridViewCurrentPath = new GridView();
            GridViewCurrentPath.SetValue(GridView.MaxColumnsProperty, 1);
            GridViewCurrentPath.SetValue(Grid.RowSpacingProperty, 10d);
            GridViewCurrentPath.SetValue(Grid.ColumnSpacingProperty, 0d);
            GridViewCurrentPath.SetValue(GridView.TileAutoHeightProperty, true);
            GridViewCurrentPath.SetBinding(GridView.ItemsSourceProperty, "CurrentPath");
            GridViewCurrentPath.SetValue(GridView.ItemTemplateProperty, CreateCurrentPathItemTemplate());

            var currentPathStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {GridViewCurrentPath}
            };
            currentPathStack.SetBinding(VisualElement.IsVisibleProperty, "CurrentPathShowing");

            GridViewSelectedItems = new GridView();
            GridViewSelectedItems.SetValue(GridView.MaxColumnsProperty, 1);
            GridViewSelectedItems.SetValue(Grid.RowSpacingProperty, 10d);
            GridViewSelectedItems.SetValue(Grid.ColumnSpacingProperty, 0d);
            GridViewSelectedItems.SetValue(GridView.TileAutoHeightProperty, true);
            GridViewSelectedItems.SetBinding(GridView.ItemsSourceProperty, new Binding("SelectedListItems",
                converter: (IValueConverter) Resources["SelectedItemArrayToItemLevels"]));
            GridViewSelectedItems.SetValue(GridView.ItemTemplateProperty, new DataTemplate(new SelectedItemsTemplate { root = this }.LoadDataTemplate));

            var selectedItemsStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {GridViewSelectedItems}
            };
            selectedItemsStack.SetBinding(VisualElement.IsVisibleProperty, "SelectedItemsShowing");

            var popupContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0, 10, 0, 0),
                Children = {currentPathStack, selectedItemsStack}
            };
            var popupContentStack = new StackLayout {Children = {popupContent}};
            popupContentStack.SetDynamicResource(VisualElement.StyleProperty, "PopupContentStack");

            var popupStack = new StackLayout {Children = {titleBar, new ScrollView {Content = popupContentStack}}};
            popupStack.SetDynamicResource(VisualElement.StyleProperty, "PopUpStack");

            var popupFrame = new Frame
            {
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Children = {popupStack}
                }
            };
            popupFrame.SetDynamicResource(VisualElement.StyleProperty, "PopUpFrame");

            Popup.SetDynamicResource(VisualElement.StyleProperty, "InfoPopUpStack");
            Popup.SetBinding(VisualElement.IsVisibleProperty, "PopupShowing");
            Popup.Children.Add(popupFrame);

            Content = new AbsoluteLayout
            {
                Children = {CarouselView, selectorFrame, Popup}
            };
        }

        private static Setter SetterFor(BindableProperty property, object value)
        {
            return new Setter {Property = property, Value = value};
        }

        private static Style StyleFor(Type targetType, params Setter[] setters)
        {
            var style = new Style(targetType);
            foreach (var setter in setters)
            {
                style.Setters.Add(setter);
            }
            return style;
        }

        #endregion

        // Not built (to the end of the class): data source, parsed-case and posting code of another code base.
#if false
        internal void SetDataSource(DataSource dataSource)
        {
            this.dataSource = dataSource;
            // API responses can arrive off the UI thread, so closing the popups is marshalled to
            // the main thread.
            dataSource.ApiResponse += (sender, args) => { Device.BeginInvokeOnMainThread(CloseAllPopus); };
            if (InfoFieldTypes == null) return;
            var tasks = InfoFieldTypes.Select(t => t.LoadItlDescription()).ToArray();
            Task.WhenAll(tasks);
        }

        internal async Task SetInitialItems()
        {
            var parsedCase = await ApiClient.GetRestService("ParsedCase")
                .GetDataAsync<ParsedCaseWrapper>($"/parsedCase/{ParsedCase.Reference}");
            // If there is no saved value for the first filter field, there is nothing to restore,
            // and the carousel keeps whatever it had.
            if (string.IsNullOrEmpty(parsedCase.data.GetLibraryFieldValueForFieldId(fieldFilter.First()))) return;
            // The saved library value is appended as a bracketed segment. Later requests strip
            // that segment with the same regex to get back the bare library URL.
            dataSource = new DataSource(dataSource.Url + $"/library[{parsedCase.data.GetLibraryFieldValueForFieldId(fieldFilter.First())}]");
            await LoadInitialLevels();
            #region get parent locations in order for the selecteditems in currentpath with unique keys
            
            // The saved instruction value is split on "key=" into one key per ancestor. Ordering
            // by length and then joining with this Aggregate puts the longest key first, because
            // each step prepends the next key to the running text. For keys "a", "ab" and "abc"
            // the body is "[abc,ab,a]".
            var keyList = parsedCase.data.freetextfield.libraryField.ToList().First(fd => fd.fieldID == fieldFilter.First()).InstructionCollection.First().instructionValue
                .Split(new[] { "key=" }, StringSplitOptions.RemoveEmptyEntries);
            // The first bracketed segment is stripped from the URL, so ".../library[5]" is posted
            // to as ".../library". Only the first match is removed.
            var response = await ApiClient.GetRestService("library").PostDataAsync(dataSource.Url.Replace(Regex.Match(dataSource.Url, @"\[(.*?)\]").Captures[0].Value, ""), $"[{keyList.OrderBy(key => key.Length).Aggregate((next, acc) => acc + "," + next)}]");
            var list = new List<string>(JsonConvert.DeserializeObject<ResponseWrapper<List<string>>>(response.Content).data);
            dataSource = new DataSource(dataSource.Url);

            var itemList = new List<Item>();
            foreach (var key in list)
            {
                // One request is made per key, in the order the server returned them. That order
                // becomes the order of CurrentPath, which the carousel restore relies on.
                var item = new Item(await ApiClient.GetRestService("library").GetDataAsync<string>(dataSource.Url.Replace(Regex.Match(dataSource.Url, @"\[(.*?)\]").Captures[0].Value, "") + $"/key[{key}]")); // Gets the dropdownitem
                itemList.Add(item);
            }
            #endregion
            // CurrentPath must be set before the restore runs, because the restore reads it to
            // decide which child levels to fetch.
            ViewModel.CurrentPath = itemList;
            RestoreCarouselFromCurrentPath();
            // The same list is used as both the path and the selection, so every ancestor on the
            // path also counts as selected.
            SelectedItems = itemList;
        }
        

        private void SetChoices(Item item)
        {
            // A null reverseLookup is treated like false, so choices are narrowed to the picked
            // item. With reverse lookup on, all items stay as they are.
            if (reverseLookup == null || !reverseLookup.Value)
            {
                CarouselView.ItemsSource = ((List<ObservableCollection<Item>>)CarouselView.ItemsSource)
                    .Select(view =>
                    {
                        // Items are compared by reference here, not by key.
                        if (view.Any(i => i == item))
                        {
                            foreach (var viewItem in view)
                            {
                                viewItem.IsVisible = viewItem == item;
                            }
                        }
                        else
                        {
                            foreach (var viewItem in view)
                            {
                                viewItem.IsVisible = false;
                            }
                        }
                        return view;
                    }).ToList();
                // BindingContext is pointed at the new list so the level templates bind to the
                // rebuilt levels.
                CarouselView.BindingContext = CarouselView.ItemsSource;
            }
        }

        private void HideAllButAChildPath(Item itemAdded)
        {
            // itemAdded must be in CurrentPath. Otherwise IndexOf gives -1, the range is empty,
            // and First below throws.
            var experimentalCurrentPath = ViewModel.CurrentPath.GetRange(0, ViewModel.CurrentPath.IndexOf(itemAdded) + 1);
            var levelIndex = ((List<ObservableCollection<Item>>)CarouselView.ItemsSource)
                .Select((list, index) =>
                    list.Any(item => experimentalCurrentPath.Any(path => path.key == item.key)) ? index :
                    -1)
                .First(index => index != -1);
            ((List<ObservableCollection<Item>>)CarouselView.ItemsSource)
                .Select((view, index) =>
                {
                    // Only the level that holds the path shows anything, and at most itemAdded
                    // within it. Every other level is fully hidden.
                    if (index == levelIndex)
                    {
                        if (view.Any(i => i == itemAdded))
                        {
                            view.ToList().ForEach(item => { item.IsVisible = item == itemAdded; });
                        }
                        else
                        {
                            view.ToList().ForEach(item => { item.IsVisible = false; });
                        }
                    }
                    else
                    {
                        view.ToList().ForEach(item => { item.IsVisible = false; });
                    }
                    return view;
                }).ToList();
        }
#endif
    }
}
