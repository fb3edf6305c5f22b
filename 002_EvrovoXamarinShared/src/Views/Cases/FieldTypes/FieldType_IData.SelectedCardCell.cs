using System;
using System.Collections.Generic;
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.Effects;
using Evrovo.Xamarin.Shared.Views.Cases.FieldTypes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    public partial class FieldType_IData : FieldTypeBase
    {
        // Not built: a constructor and handler of another code base (ResourcesProvider, MainSearchBar, ViewCardModel).
#if false
        public FieldType_IData()
        {
            InitializeComponent();

            // The search placeholder and the selection-mode handler are only set up when a
            // ResourcesProvider is available.
            if (ResourcesProvider != null)
            {
                SelectedCardsListView.BindingContextChanged += SelectedCardsListView_BindingContextChanged;

                MainSearchBar.Placeholder = ResourcesProvider.Replace("obytania:Field.IDataSearchPlaceHolder");
            }
        }

        private void SelectedCardsListView_BindingContextChanged(object sender, EventArgs e)
        {
            // The binding context is read by property name, so it must expose
            // IsCheckBoxMultiSelectType, SelectedItems and AllCardList.
            if (!SelectedCardsListView.BindingContext.GetPropertyValue<bool>("IsCheckBoxMultiSelectType"))
            {
                _ = SelectedCardsListView.BindingContext.GetPropertyValue<IEnumerable<ViewCardModel>>("SelectedItems");

                var cardModel = SelectedCardsListView.BindingContext.GetPropertyValue<IEnumerable<ViewCardModel>>("AllCardList");

                // In single-select mode every card is made visible again, so cards hidden earlier
                // show up in the list once more.
                foreach (var modif in cardModel)
                {
                    modif.IsVisible = true;
                }
            }
        }
#endif

        private NoHighlightViewCell CreateSelectedCardCell()
        {
            // Each row has a fixed height of 80 so the two-line name and the picture fit.
            var cell = new NoHighlightViewCell { Height = 80d };

            var itemLayout = new StackLayout();
            itemLayout.SetDynamicResource(VisualElement.StyleProperty, "ListItemStackLayout");

            var itemSelectedTrigger = new MultiTrigger(typeof(StackLayout));
            // The row is highlighted with the Blue resource while the card's Selected value is
            // true.
            itemSelectedTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Selected"), Value = "True" });
            itemSelectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Blue") });
            itemLayout.Triggers.Add(itemSelectedTrigger);

            var contentLayout = new StackLayout();
            contentLayout.SetDynamicResource(VisualElement.StyleProperty, "listContentStackLayout");

            var cardImage = new Image();
            cardImage.SetDynamicResource(VisualElement.StyleProperty, "CardItemImage");
            // The Base64ToImageSource converter is looked up in page resources first, then
            // application resources.
            cardImage.SetBinding(Image.SourceProperty, new Binding("Card.image_base64", converter: (IValueConverter)FindStaticResource("Base64ToImageSource")));
            // Picture visibility is bound to the list's context, not the row's, so all rows show
            // or hide pictures together.
            cardImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ListHasImage", source: SelectedCardsListView));
            contentLayout.Children.Add(cardImage);

            var nameLabel = new Label();
            nameLabel.SetDynamicResource(VisualElement.StyleProperty, "listItemLabel");
            nameLabel.SetBinding(Label.TextProperty, new Binding("DisplayName"));
            nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
            // The attached value sets the line limit, and the effect added below applies it; the
            // name needs both to stop at two lines.
            nameLabel.SetValue(MaxLinesEffect.MaxLinesProperty, 2);

            var labelSelectedTrigger = new MultiTrigger(typeof(Label));
            // Selected rows get white text so the name stays readable on the blue highlight.
            labelSelectedTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Selected"), Value = "True" });
            labelSelectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("White") });
            nameLabel.Triggers.Add(labelSelectedTrigger);

            nameLabel.Effects.Add(new MaxLinesEffect());
            contentLayout.Children.Add(nameLabel);

            itemLayout.Children.Add(contentLayout);

            var separator = new BoxView();
            separator.SetDynamicResource(VisualElement.StyleProperty, "ListSeparatorBoxView");
            itemLayout.Children.Add(separator);

            cell.View = itemLayout;
            return cell;
        }

        /// <summary>
        /// Page resources win over application resources with the same key; null comes back when
        /// neither has it.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
