using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evrovo.Xamarin.Shared.Controls;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    public partial class FieldType_HierarchicalList : FieldTypeBase
    {
        // Not built: a repeat of the parameterless constructor of another code base; the constructor is FieldType_HierarchicalList.xaml.cs's.
#if false
		public FieldType_HierarchicalList()
        {
            InitializeComponent();
        }
#endif

        /// <summary>
        /// Builds one carousel page per hierarchy level; each page's BindingContext is that level,
        /// so page bindings resolve against level properties such as IsRootLevel, ListItems and
        /// HasSuggestions.
        /// </summary>
        private object LoadLevelTemplate()
        {
            var levelLayout = new StackLayout();
            levelLayout.SetDynamicResource(VisualElement.StyleProperty, "CarouselViewStackLayout");

            var previousLayout = new StackLayout { IsVisible = false };
            previousLayout.SetDynamicResource(VisualElement.StyleProperty, "PreviousNavigationStackLayout");

            var levelUpTap = new TapGestureRecognizer();
            // The command and translations sit on the carousel's context, not the level's, so
            // these bindings take the CarouselView as their source.
            levelUpTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.LevelUpCommand", source: CarouselView));
            previousLayout.GestureRecognizers.Add(levelUpTap);

            // The value is the string "False", which the trigger matches against the bound
            // IsRootLevel; the back row stays hidden unless the level is not the root.
            var notRootTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsRootLevel"),
                Value = "False"
            };
            notRootTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            previousLayout.Triggers.Add(notRootTrigger);

            var backImage = new Image { Source = "BackButton.png" };
            backImage.SetDynamicResource(VisualElement.StyleProperty, "PreviousNavigationImage");
            previousLayout.Children.Add(backImage);

            var backLabel = new Label();
            backLabel.SetDynamicResource(VisualElement.StyleProperty, "PreviousNavigationLabel");
            backLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.Translations.Back", source: CarouselView));
            previousLayout.Children.Add(backLabel);

            levelLayout.Children.Add(previousLayout);

            var list = new CollectionView { StyleId = "List" };
            list.SetDynamicResource(VisualElement.StyleProperty, "widgetListView");
            list.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ListItems"));
            list.SelectionMode = SelectionMode.None;
            // Grouping follows HasSuggestions, so when it is true ListItems must hold groups for
            // the suggestion headers.
            list.SetBinding(GroupableItemsView.IsGroupedProperty, new Binding("HasSuggestions"));
            list.ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems;
            list.GroupHeaderTemplate = CreateGroupHeaderTemplate();
            list.ItemTemplate = CreateListItemTemplate();

            var footer = new BoxView();
            footer.SetDynamicResource(VisualElement.StyleProperty, "ListRoomSelectorButton");
            list.Footer = footer;

            levelLayout.Children.Add(list);

            return levelLayout;
        }
    }
}
