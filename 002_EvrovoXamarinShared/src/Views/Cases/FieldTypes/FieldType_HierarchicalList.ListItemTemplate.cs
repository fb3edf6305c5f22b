/*
 * Builds in code the view for one item of the hierarchical list's carousel: a content row with a
 * selection mark area and a navigation area, followed by a separator. Each element's look is set
 * by triggers that combine the item's own properties (Selected, Allowed, IsLeaf, IsGPSSuggestion)
 * with the OnlyLeaves and MultiSelect settings read from the CarouselView's binding context.
 * Tapping the mark area passes the item to SelectListItemCommand. Tapping the navigation area
 * passes it to LevelDownCommand.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    public partial class FieldType_HierarchicalList : FieldTypeBase
    {
        private DataTemplate CreateListItemTemplate()
        {
            // Because the method group is passed, the template calls LoadListItem for each view it
            // needs, so every item gets its own fresh element tree.
            return new DataTemplate(LoadListItem);
        }

        private View LoadListItem()
        {
            // Bindings from this helper use the CarouselView as their source rather than the item.
            // That is why their paths start with BindingContext to reach the list-level settings,
            // and the source is captured each time an item view is built.
            Binding FromCarousel(string path) => new Binding(path, source: CarouselView);
            BindingCondition When(BindingBase binding, bool value) => new BindingCondition { Binding = binding, Value = value };

            // Sets the mark image for one pairing of Selected and MultiSelect. Allowed must also
            // be true, so on rows that are not allowed none of these triggers fire and the image
            // keeps whatever its style gives it. Example: Selected true with MultiSelect false
            // gives RadioButtonSelected.png.
            MultiTrigger MarkImageTrigger(bool selected, bool multiSelect, string imageFile)
            {
                var trigger = new MultiTrigger(typeof(Image));
                trigger.Conditions.Add(When(new Binding("Selected"), selected));
                trigger.Conditions.Add(When(new Binding("Allowed"), true));
                trigger.Conditions.Add(When(FromCarousel("BindingContext.MultiSelect"), multiSelect));
                trigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile(imageFile) });
                return trigger;
            }

            // Used for the navigation arrow and the shadow, which are hidden whenever the item's
            // IsLeaf is true.
            DataTrigger HideOnLeafTrigger()
            {
                var trigger = new DataTrigger(typeof(Image)) { Binding = new Binding("IsLeaf"), Value = true };
                trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                return trigger;
            }

            var root = new StackLayout();
            // Styles are set as dynamic resources, so they are looked up by key and follow changes
            // to the resource dictionary.
            root.SetDynamicResource(VisualElement.StyleProperty, "ListItemStackLayout");

            var content = new StackLayout { BackgroundColor = Color.Transparent };
            content.SetDynamicResource(VisualElement.StyleProperty, "ListContentStackLayout");
            // The row turns blue only in single-select mode limited to leaves, where the mark area
            // is hidden and the background shows the selection.
            var selectedTrigger = new MultiTrigger(typeof(StackLayout));
            selectedTrigger.Conditions.Add(When(FromCarousel("BindingContext.OnlyLeaves"), true));
            selectedTrigger.Conditions.Add(When(FromCarousel("BindingContext.MultiSelect"), false));
            selectedTrigger.Conditions.Add(When(new Binding("Selected"), true));
            selectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Blue") });
            content.Triggers.Add(selectedTrigger);

            // Hidden unless a trigger shows it. It shows when OnlyLeaves is false (every row) or
            // when OnlyLeaves and MultiSelect are both true and the row is a leaf. In
            // single-select, leaf-only mode it stays hidden.
            var markArea = new StackLayout { IsVisible = false };
            markArea.SetDynamicResource(VisualElement.StyleProperty, "MarkAreaStackLayout");
            var allItemsTrigger = new DataTrigger(typeof(StackLayout)) { Binding = FromCarousel("BindingContext.OnlyLeaves"), Value = false };
            allItemsTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            markArea.Triggers.Add(allItemsTrigger);
            var leafMultiSelectTrigger = new MultiTrigger(typeof(StackLayout));
            leafMultiSelectTrigger.Conditions.Add(When(FromCarousel("BindingContext.OnlyLeaves"), true));
            leafMultiSelectTrigger.Conditions.Add(When(FromCarousel("BindingContext.MultiSelect"), true));
            leafMultiSelectTrigger.Conditions.Add(When(new Binding("IsLeaf"), true));
            leafMultiSelectTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            markArea.Triggers.Add(leafMultiSelectTrigger);
            var selectTap = new TapGestureRecognizer();
            selectTap.SetBinding(TapGestureRecognizer.CommandProperty, FromCarousel("BindingContext.SelectListItemCommand"));
            // The "." path binds the parameter to the item itself, so the command receives the
            // tapped item.
            selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            markArea.GestureRecognizers.Add(selectTap);

            var markImage = new Image();
            markImage.SetDynamicResource(VisualElement.StyleProperty, "MarkImage");
            // These four calls cover every Selected/MultiSelect pairing, so at most one trigger
            // matches at a time.
            markImage.Triggers.Add(MarkImageTrigger(true, false, "RadioButtonSelected.png"));
            markImage.Triggers.Add(MarkImageTrigger(true, true, "CheckBoxSelected.png"));
            markImage.Triggers.Add(MarkImageTrigger(false, true, "CheckBoxUnSelected.png"));
            markImage.Triggers.Add(MarkImageTrigger(false, false, "RadioButtonUnSelected.png"));
            markArea.Children.Add(markImage);
            content.Children.Add(markArea);

            var navigateArea = new StackLayout();
            navigateArea.SetDynamicResource(VisualElement.StyleProperty, "NavigateAreaStackLayout");
            // In multi-select, leaf-only mode, non-leaf rows have no visible mark area. This
            // padding shifts their content 80 units to the right, the side where leaf rows show
            // the mark.
            var indentTrigger = new MultiTrigger(typeof(StackLayout));
            indentTrigger.Conditions.Add(When(FromCarousel("BindingContext.OnlyLeaves"), true));
            indentTrigger.Conditions.Add(When(FromCarousel("BindingContext.MultiSelect"), true));
            indentTrigger.Conditions.Add(When(new Binding("IsLeaf"), false));
            indentTrigger.Setters.Add(new Setter { Property = global::Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(80, 0, 0, 0) });
            navigateArea.Triggers.Add(indentTrigger);
            // The tap is attached on leaf rows as well. Whether LevelDownCommand does anything for
            // a leaf is decided by the command, not here.
            var levelDownTap = new TapGestureRecognizer();
            levelDownTap.SetBinding(TapGestureRecognizer.CommandProperty, FromCarousel("BindingContext.LevelDownCommand"));
            levelDownTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            navigateArea.GestureRecognizers.Add(levelDownTap);

            var itemLabel = new Label();
            itemLabel.SetDynamicResource(VisualElement.StyleProperty, "ItemLabel");
            // Binds to the item's lowercase name property.
            itemLabel.SetBinding(Label.TextProperty, "name");
            // Uses the same three conditions as the row highlight, so the text turns bold white
            // exactly when the background is blue.
            var selectedLabelTrigger = new MultiTrigger(typeof(Label));
            selectedLabelTrigger.Conditions.Add(When(FromCarousel("BindingContext.MultiSelect"), false));
            selectedLabelTrigger.Conditions.Add(When(FromCarousel("BindingContext.OnlyLeaves"), true));
            selectedLabelTrigger.Conditions.Add(When(new Binding("Selected"), true));
            selectedLabelTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            selectedLabelTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
            itemLabel.Triggers.Add(selectedLabelTrigger);
            navigateArea.Children.Add(itemLabel);

            var locationImage = new Image { Source = ImageSource.FromFile("LocationIcon.png") };
            locationImage.SetDynamicResource(VisualElement.StyleProperty, "LocationImage");
            // Shown only for items whose IsGPSSuggestion is true. The trigger below swaps in the
            // white icon on a highlighted row.
            locationImage.SetBinding(VisualElement.IsVisibleProperty, "IsGPSSuggestion");
            var selectedLocationTrigger = new MultiTrigger(typeof(Image));
            selectedLocationTrigger.Conditions.Add(When(FromCarousel("BindingContext.MultiSelect"), false));
            selectedLocationTrigger.Conditions.Add(When(FromCarousel("BindingContext.OnlyLeaves"), true));
            selectedLocationTrigger.Conditions.Add(When(new Binding("Selected"), true));
            selectedLocationTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("LocationIconWhite.png") });
            locationImage.Triggers.Add(selectedLocationTrigger);
            navigateArea.Children.Add(locationImage);

            var navigateImage = new Image { Source = ImageSource.FromFile("HierarchicalBackButton.png") };
            navigateImage.SetDynamicResource(VisualElement.StyleProperty, "NavigateImage");
            navigateImage.Triggers.Add(HideOnLeafTrigger());
            navigateArea.Children.Add(navigateImage);

            // A fixed 14 by 80 shadow at the right end of the navigation area. Like the arrow, it
            // is hidden on leaf rows.
            var shadowImage = new Image
            {
                WidthRequest = 14,
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Fill,
                Source = ImageSource.FromFile("ListItemShadowGraphics.png"),
                Margin = new Thickness(0),
                Aspect = Aspect.AspectFill
            };
            shadowImage.Triggers.Add(HideOnLeafTrigger());
            navigateArea.Children.Add(shadowImage);

            content.Children.Add(navigateArea);
            root.Children.Add(content);

            // The separator is a sibling of the content row, so the blue selection background does
            // not cover it.
            var separator = new BoxView();
            separator.SetDynamicResource(VisualElement.StyleProperty, "ListSeparatorBoxView");
            root.Children.Add(separator);

            return root;
        }
    }
}
