using System.Collections.Generic;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Evrovo.Xamarin.Shared.ViewModels;
using Evrovo.Xamarin.Shared.ViewModels.Cases;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    public partial class FieldType_HierarchicalList : FieldTypeBase
    {
        // Not built: a Fields list of another code base (HierarchicaListField) and a repeat of the parameterless constructor; the constructor is FieldType_HierarchicalList.xaml.cs's.
#if false
        public List<HierarchicaListField> Fields { get; set; } = new List<HierarchicaListField>();

        public FieldType_HierarchicalList()
        {
            InitializeComponent();
        }
#endif

        /// <summary>
        /// Builds the breadcrumb button template for the current-path grid.
        /// </summary>
        private DataTemplate CreateCurrentPathItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var button = new Button
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 60d,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                button.SetBinding(Button.TextProperty, "ListItem.name");
                button.SetDynamicResource(Button.FontSizeProperty, "Font14");
                button.SetDynamicResource(VisualElement.BackgroundColorProperty, "Grey700");
                button.SetDynamicResource(Button.TextColorProperty, "White");
                // Each breadcrumb's binding context is a path item, so the command is read from
                // the GridViewCurrentPath's context; the tapped item's ListItem becomes the
                // parameter, letting the view model jump back to that level.
                button.SetBinding(Button.CommandProperty, new Binding("BindingContext.NavigateToLevelCommand", source: GridViewCurrentPath));
                button.SetBinding(Button.CommandParameterProperty, "ListItem");

                // When the item has no name the trigger swaps the text for the translated root
                // label; comparing against the string "False" relies on the StringNotEmpty
                // converter's result being matched as text.
                var rootLevelTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = new Binding("ListItem.name", converter: FindConverter("StringNotEmpty")),
                    Value = "False"
                };
                rootLevelTrigger.Setters.Add(new Setter
                {
                    Property = Button.TextProperty,
                    Value = new Binding("BindingContext.Translations.HierarchicalList_RootLevel", source: GridViewCurrentPath)
                });
                button.Triggers.Add(rootLevelTrigger);

                // Only the item flagged IsLastItem gets BaseColor, marking the current level; all
                // others keep Grey700.
                var lastItemTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = new Binding("IsLastItem"),
                    Value = "True"
                };
                lastItemTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = new DynamicResource("BaseColor")
                });
                button.Triggers.Add(lastItemTrigger);

                return button;
            });
        }

        /// <summary>
        /// Looks in this view's resources first, then the application's; returns null if the key is
        /// absent or the resource is not an IValueConverter.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            object value = null;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            if (Application.Current?.Resources != null)
                Application.Current.Resources.TryGetValue(key, out value);
            return value as IValueConverter;
        }
    }
}
