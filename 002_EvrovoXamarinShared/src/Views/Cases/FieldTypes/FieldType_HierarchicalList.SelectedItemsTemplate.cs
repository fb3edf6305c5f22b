#pragma warning disable RECS0145
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GridView = Evrovo.Xamarin.Shared.Controls.GridView;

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

        private sealed partial class SelectedItemsTemplate
        {
            internal FieldType_HierarchicalList root;

            internal object LoadDataTemplate()
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Padding = new Thickness(2)
                };
                layout.SetDynamicResource(VisualElement.BackgroundColorProperty, "BaseColor");

                var pathLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Padding = new Thickness(8)
                };

                var grandParentLabel = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                grandParentLabel.SetBinding(Label.TextProperty, "GrandParentPath");
                grandParentLabel.SetDynamicResource(Label.FontSizeProperty, "Font14");
                grandParentLabel.SetDynamicResource(Label.TextColorProperty, "White");
                grandParentLabel.Margin = new Thickness(0, 0, 0, 0);
                // When there is no grandparent path but a parent name exists, this label shows the
                // root-level caption instead of an empty path.
                grandParentLabel.Triggers.Add(CreatePathTrigger("True", CreateRootLevelTextSetter()));
                // With neither a grandparent path nor a parent name, the label is hidden so the
                // caption appears once, on the parent label below.
                grandParentLabel.Triggers.Add(CreatePathTrigger("False", new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
                pathLayout.Children.Add(grandParentLabel);

                var parentLabel = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                parentLabel.SetBinding(Label.TextProperty, "ParentName");
                parentLabel.SetDynamicResource(Label.FontSizeProperty, "Font22");
                parentLabel.SetDynamicResource(Label.TextColorProperty, "White");
                parentLabel.Margin = new Thickness(5, 0, 0, 0);
                // At the top level (both values empty) the parent label carries the root-level
                // caption in the larger font.
                parentLabel.Triggers.Add(CreatePathTrigger("False", CreateRootLevelTextSetter()));
                pathLayout.Children.Add(parentLabel);

                layout.Children.Add(pathLayout);

                var gridView = new GridView
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // A single column keeps the chosen entries in one vertical list. TileAutoHeight
                // lets each row size to its content.
                gridView.SetValue(GridView.MaxColumnsProperty, 1);
                gridView.SetValue(Grid.RowSpacingProperty, 0d);
                gridView.SetValue(Grid.ColumnSpacingProperty, 0d);
                gridView.SetValue(GridView.TileAutoHeightProperty, true);
                gridView.SetBinding(GridView.ItemsSourceProperty, "SelectedItems");

                // Each selected entry is built by SelectedItemTemplate, which is given the same
                // root so its lookups resolve against this view.
                var itemTemplate = root.CreateSelectedItemTemplate();
                gridView.SetValue(GridView.ItemTemplateProperty, itemTemplate);
                layout.Children.Add(gridView);

                return layout;
            }

            /// <summary>
            /// Adds a trigger that fires only when GrandParentPath is empty (its converted value is
            /// "False"), combined with ParentName emptiness equal to parentNameNotEmpty. Conditions
            /// compare against the converter's output as the strings "True"/"False".
            /// </summary>
            private MultiTrigger CreatePathTrigger(string parentNameNotEmpty, Setter setter)
            {
                var converter = GetStringNotEmptyConverter();

                var trigger = new MultiTrigger(typeof(Label));
                trigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding("GrandParentPath", converter: converter),
                    Value = "False"
                });
                trigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding("ParentName", converter: converter),
                    Value = parentNameNotEmpty
                });
                trigger.Setters.Add(setter);
                return trigger;
            }

            private Setter CreateRootLevelTextSetter()
            {
                return new Setter
                {
                    Property = Label.TextProperty,
                    Value = new Binding("BindingContext.Translations.HierarchicalList_RootLevel", source: root.GridViewSelectedItems)
                };
            }

            /// <summary>
            /// Looks in the root view's resources first and falls back to the application
            /// resources. The cast throws if the resource is not an IValueConverter, and the
            /// indexer throws if the key is absent from both.
            /// </summary>
            private IValueConverter GetStringNotEmptyConverter()
            {
                if (root.Resources.TryGetValue("StringNotEmpty", out var converter))
                    return (IValueConverter)converter;

                return (IValueConverter)Application.Current.Resources["StringNotEmpty"];
            }
        }
    }
}
