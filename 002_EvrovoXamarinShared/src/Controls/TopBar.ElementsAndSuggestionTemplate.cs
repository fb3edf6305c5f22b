/*
 * Declares the set of elements a TopBar can show, as combinable flags, and builds the row template
 * for search suggestions. Each row shows the item's Text next to a delete image whose tap runs the
 * item's RemoveSuggestionCommand with the item itself as the parameter.
 */
using Evrovo.Xamarin.Shared.Effects;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Controls
{
    public partial class TopBar : ContentView
    {
        /// <summary>
        /// Each member is a distinct power of two, so values combine with bitwise OR; for example
        /// BackButton | Title | MoreButton is 2 + 8 + 16 = 26, and None (0) selects nothing.
        /// </summary>
        [Flags]
        public enum Elements
        {
            None = 0,
            Hamburger = 1,
            BackButton = 2,
            SearchBar = 4,
            Title = 8,
            MoreButton = 16,
            FavoriteImage = 32,
            CloseButton = 64,
            LinkButton = 128,
            SendImage = 256,
            searchButton = 512,
            HelpImage = 1024,
            SaveButton = 2048,
            titleBar = 4096,
            CustomButton = 8192
        }

        private static DataTemplate CreateSuggestionItemTemplate()
        {
            // The lambda runs once per created cell, so every suggestion row gets its own label,
            // frame and gesture recognizer.
            return new DataTemplate(() =>
            {
                var suggestionLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    AutomationId = "SuggestionItemLabel"
                };
                // A dynamic resource follows the "suggestionText" key, so the style updates if the
                // resource dictionary entry is replaced.
                suggestionLabel.SetDynamicResource(VisualElement.StyleProperty, "suggestionText");
                suggestionLabel.SetBinding(Label.TextProperty, "Text");

                var removeTap = new TapGestureRecognizer();
                // Bindings resolve against the row's binding context, so the command is looked up
                // on the suggestion item; "." passes that same item as the parameter.
                removeTap.SetBinding(TapGestureRecognizer.CommandProperty, "RemoveSuggestionCommand");
                removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var removeImage = new Image
                {
                    Source = "DeleteButton.png",
                    AutomationId = "DeleteSuggestionButton"
                };
                removeImage.SetDynamicResource(VisualElement.StyleProperty, "suggestionRemoveCross");

                // The 5-unit padding enlarges the tap target around the image, and EndAndExpand
                // pushes it to the row's far end after the label.
                var removeFrame = new Frame
                {
                    HasShadow = false,
                    Padding = new Thickness(5),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    CornerRadius = 0f,
                    BorderColor = Color.Transparent,
                    Content = removeImage
                };
                // The recognizer sits on the frame rather than the image, so taps on the padding
                // also count.
                removeFrame.GestureRecognizers.Add(removeTap);

                var suggestionLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                suggestionLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "White");
                suggestionLayout.Children.Add(suggestionLabel);
                suggestionLayout.Children.Add(removeFrame);

                return new ViewCell { View = suggestionLayout };
            });
        }
    }
}
