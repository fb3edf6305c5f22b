/*
 * Builds this list field's styles and view in code: a CollectionView bound to ListItems, grouped
 * when HasSuggestions is set, with a footer entry for an extra answer.
 */
using System.Collections.Generic;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Evrovo.Xamarin.Shared.Converters;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;
using Evrovo.Xamarin.Shared.Views.Cases;
using Evrovo.Xamarin.Shared.Behaviors;
using Xamarin.Forms.BehaviorsPack;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    public partial class FieldType_List : FieldTypeBase
    {
        private CollectionView List;
        /// <summary>
        /// Its text binds to OtherAnswer; OtherOptionShowing both shows it and focuses it, and
        /// losing focus runs SetOtherOptionCommand.
        /// </summary>
        private Entry additionalEntry;

        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            resources.Add("ItemTappedEventArgsToTappedItemConverter", new ItemTappedEventArgsToTappedItemConverter());
            resources.Add("HeaderHeight", new HeaderHeightConverter());

            var widgetListView = new Style(typeof(ListView));
            widgetListView.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            widgetListView.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Grey200") });
            widgetListView.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            widgetListView.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            resources.Add("widgetListView", widgetListView);

            var listItemStackLayout = new Style(typeof(StackLayout));
            listItemStackLayout.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 80d });
            listItemStackLayout.Setters.Add(new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Vertical });
            listItemStackLayout.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            listItemStackLayout.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            resources.Add("ListItemStackLayout", listItemStackLayout);

            var listContentStackLayout = new Style(typeof(StackLayout));
            listContentStackLayout.Setters.Add(new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal });
            listContentStackLayout.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            listContentStackLayout.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            listContentStackLayout.Setters.Add(new Setter { Property = StackLayout.SpacingProperty, Value = 0d });
            resources.Add("listContentStackLayout", listContentStackLayout);

            var listItemImage = new Style(typeof(Image));
            listItemImage.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            listItemImage.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 20d });
            listItemImage.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 20d });
            listItemImage.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(30, 0, 30, 0) });
            resources.Add("listItemImage", listItemImage);

            var locationImage = new Style(typeof(Image));
            locationImage.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.EndAndExpand });
            locationImage.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 40d });
            locationImage.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 40d });
            locationImage.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(10) });
            resources.Add("locationImage", locationImage);

            var listItemLabel = new Style(typeof(Label));
            listItemLabel.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            listItemLabel.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            listItemLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new DynamicResource("Font20") });
            listItemLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Black") });
            resources.Add("listItemLabel", listItemLabel);

            var listSeparatorBoxView = new Style(typeof(BoxView));
            listSeparatorBoxView.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Grey700") });
            listSeparatorBoxView.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 0.5 });
            listSeparatorBoxView.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End });
            listSeparatorBoxView.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            resources.Add("ListSeparatorBoxView", listSeparatorBoxView);

            var additionalEntryMargin = new OnPlatform<Thickness>();
            additionalEntryMargin.Platforms.Add(new On { Platform = new[] { "iOS" }, Value = new Thickness(5, 10, 10, 10) });
            additionalEntryMargin.Platforms.Add(new On { Platform = new[] { "Android" }, Value = new Thickness(10, -10, 10, 10) });
            resources.Add("AdditionalEntryMargin", additionalEntryMargin);

            var additionalEntryHeight = new OnPlatform<double>();
            additionalEntryHeight.Platforms.Add(new On { Platform = new[] { "iOS" }, Value = 24d });
            additionalEntryHeight.Platforms.Add(new On { Platform = new[] { "Android" }, Value = -1d });
            resources.Add("AdditionalEntryHeight", additionalEntryHeight);

            var additionalEntryStyle = new Style(typeof(Entry));
            additionalEntryStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            additionalEntryStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            additionalEntryStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = resources["AdditionalEntryMargin"] });
            additionalEntryStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = resources["AdditionalEntryHeight"] });
            resources.Add("AdditionalEntry", additionalEntryStyle);

            var footerStack = new Style(typeof(StackLayout));
            footerStack.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            footerStack.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 60d });
            resources.Add("FooterStack", footerStack);

            var footerSeparatorStack = new Style(typeof(StackLayout));
            footerSeparatorStack.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            resources.Add("FooterSeparatorStack", footerSeparatorStack);

            List = new CollectionView();
            List.SetDynamicResource(VisualElement.StyleProperty, "widgetListView");
            List.SetBinding(ItemsView.ItemsSourceProperty, "ListItems");
            List.SelectionMode = SelectionMode.None;
            List.SetBinding(GroupableItemsView.IsGroupedProperty, "HasSuggestions");
            List.ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems;

            var groupHeaderTemplate = new DataTemplate(CreateGroupHeader);
            List.GroupHeaderTemplate = groupHeaderTemplate;

            var itemTemplate = new DataTemplate(CreateListItem);
            List.ItemTemplate = itemTemplate;

            var footer = new StackLayout();

            var otherOptionStack = new StackLayout();
            otherOptionStack.SetDynamicResource(VisualElement.StyleProperty, "FooterStack");
            otherOptionStack.SetBinding(VisualElement.IsVisibleProperty, "OtherOptionShowing");

            additionalEntry = new Entry();
            additionalEntry.SetDynamicResource(VisualElement.StyleProperty, "AdditionalEntry");
            additionalEntry.SetBinding(Entry.PlaceholderProperty, "Translations.Text_QuestionPlaceholder");
            additionalEntry.SetBinding(FocusBehavior.IsFocusedProperty, "OtherOptionShowing");
            additionalEntry.SetBinding(Entry.TextProperty, "OtherAnswer");

            var unfocusedBehavior = new EventToCommandBehavior { EventName = "Unfocused" };
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SetOtherOptionCommand");
            additionalEntry.Behaviors.Add(unfocusedBehavior);
            additionalEntry.Behaviors.Add(new FocusBehavior());
            otherOptionStack.Children.Add(additionalEntry);

            var separatorStack = new StackLayout();
            separatorStack.SetDynamicResource(VisualElement.StyleProperty, "FooterSeparatorStack");

            var separator = new BoxView();
            separator.SetDynamicResource(VisualElement.StyleProperty, "ListSeparatorBoxView");
            separatorStack.Children.Add(separator);
            otherOptionStack.Children.Add(separatorStack);

            footer.Children.Add(otherOptionStack);
            List.Footer = footer;

            Content = List;
        }
    }
}
