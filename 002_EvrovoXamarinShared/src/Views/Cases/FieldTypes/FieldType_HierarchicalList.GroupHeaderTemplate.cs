using Evrovo.Xamarin.Shared.Behaviors;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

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
        /// Builds the group header for the grouped list: a bold group name over a 1-unit divider
        /// when IsSuggestions is true, else a centred 100-wide separator bar. Each item's binding
        /// context must expose IsSuggestions and GroupName.
        /// </summary>
        private DataTemplate CreateGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                object headerHeight = null;
                // The page's own resources win; the application resources are only consulted when
                // the page has none or lacks the key. If neither holds it, headerHeight stays
                // null.
                if (Resources == null || !Resources.TryGetValue("HeaderHeight", out headerHeight))
                {
                    Application.Current?.Resources?.TryGetValue("HeaderHeight", out headerHeight);
                }

                var root = new StackLayout();
                // The HeaderHeight resource is used as a converter from IsSuggestions to a height.
                // If it is missing or not an IValueConverter, the converter is null and the raw
                // bool is bound to HeightRequest.
                root.SetBinding(VisualElement.HeightRequestProperty,
                    new Binding("IsSuggestions", converter: headerHeight as IValueConverter));

                var content = new StackLayout();

                var suggestionsHeader = new StackLayout { Spacing = 0 };
                suggestionsHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSuggestions"));
                suggestionsHeader.SetDynamicResource(VisualElement.BackgroundColorProperty, "White");

                var titleContainer = new StackLayout { Padding = new Thickness(3) };

                var groupNameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                groupNameLabel.SetBinding(Label.TextProperty, new Binding("GroupName"));
                groupNameLabel.SetDynamicResource(Label.TextColorProperty, "LightBlue");
                groupNameLabel.SetDynamicResource(Label.FontSizeProperty, "Font16");
                titleContainer.Children.Add(groupNameLabel);
                suggestionsHeader.Children.Add(titleContainer);

                var divider = new StackLayout
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                divider.SetDynamicResource(VisualElement.BackgroundColorProperty, "Grey500");
                suggestionsHeader.Children.Add(divider);

                content.Children.Add(suggestionsHeader);

                var separatorHeader = new StackLayout
                {
                    IsVisible = false,
                    Padding = new Thickness(6)
                };
                separatorHeader.SetDynamicResource(VisualElement.BackgroundColorProperty, "White");

                // The string "False" is compared against the bound bool, so the trigger relies on
                // the value being converted to bool before matching; the bar shows only when
                // IsSuggestions is false.
                var noSuggestionsTrigger = new DataTrigger(typeof(StackLayout))
                {
                    Binding = new Binding("IsSuggestions"),
                    Value = "False"
                };
                noSuggestionsTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.IsVisibleProperty,
                    Value = true
                });
                separatorHeader.Triggers.Add(noSuggestionsTrigger);

                var separatorBar = new StackLayout
                {
                    HeightRequest = 3,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 100
                };
                separatorBar.SetDynamicResource(VisualElement.BackgroundColorProperty, "Grey500");
                separatorHeader.Children.Add(separatorBar);

                content.Children.Add(separatorHeader);

                root.Children.Add(content);
                return root;
            });
        }
    }
}
