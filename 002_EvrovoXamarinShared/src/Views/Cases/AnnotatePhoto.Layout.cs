/*
 * Builds the photo-annotation page in code. It registers styles that controls look up by key, and
 * binds a drawing surface, a three-button bar and a line-colour pop-up to the view model; the
 * pop-up is layered over the page.
 */
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.Converters;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases
{
    public partial class AnnotatePhoto : ContentPage
    {
        /// <summary>
        /// The drawing surface hands its clear and save commands back to the view model through
        /// OneWayToSource bindings.
        /// </summary>
        private PhotoAnnotation PhotoAnnotation;
        private GridView GridView;

        public AnnotatePhoto ()
		{
			this.InitializeComponent ();
        }

        private void InitializeComponent()
        {
            var streamToImageSource = new StreamToImageSourceConverter();
            var itemTappedEventArgsToTappedItem = new ItemTappedEventArgsToTappedItemConverter();

            var fillAndExtendStack = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand }
                }
            };

            var pageContainer = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = AbsoluteLayout.LayoutBoundsProperty, Value = new Rectangle(0, 0, 1, 1) },
                    new Setter { Property = AbsoluteLayout.LayoutFlagsProperty, Value = AbsoluteLayoutFlags.SizeProportional },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Black") }
                }
            };

            var loadingIndicator = new Style(typeof(ActivityIndicator))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = ActivityIndicator.ColorProperty, Value = new DynamicResource("BaseColor") }
                }
            };

            var buttonsStack = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End }
                }
            };

            var photoButton = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Grey300") },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 75d },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0) }
                }
            };

            var photoSeparator = new Style(typeof(StackLayout))
            {
                BasedOn = photoButton,
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Grey400") }
                }
            };

            var buttonImage = new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 28d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 28d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand }
                }
            };

            var buttonLabel = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Grey700") },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Label.FontSizeProperty, Value = new DynamicResource("Font12") }
                }
            };

            var buttonContentStack = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Vertical },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand }
                }
            };

            var colorButtonFrame = new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 9f },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 32d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 32d },
                    new Setter { Property = Frame.HasShadowProperty, Value = false },
                    new Setter { Property = global::Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand }
                }
            };

            var colorButtonStack = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand }
                }
            };

            var lineColorPopUpStack = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = AbsoluteLayout.LayoutBoundsProperty, Value = new Rectangle(0, 0, 1, 1) },
                    new Setter { Property = AbsoluteLayout.LayoutFlagsProperty, Value = AbsoluteLayoutFlags.All },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Vertical }
                }
            };

            var lineColorPopUpBackgroundStack = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.EndAndExpand },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 75) },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 160d },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("VeryGrey") },
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Vertical }
                }
            };

            var colorItemStack = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 80d }
                }
            };

            var colorItemOuterFrame = new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 9f },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Grey500") },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 32d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 32d },
                    new Setter { Property = Frame.HasShadowProperty, Value = true },
                    new Setter { Property = global::Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand }
                }
            };

            var colorItemInnerFrame = new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 8f },
                    new Setter { Property = Frame.HasShadowProperty, Value = true },
                    new Setter { Property = global::Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 30d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 30d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand }
                }
            };

            Resources = new ResourceDictionary
            {
                { "StreamToImageSource", streamToImageSource },
                { "ItemTappedEventArgsToTappedItem", itemTappedEventArgsToTappedItem },
                { "FillAndExtendStack", fillAndExtendStack },
                { "PageContainer", pageContainer },
                { "LoadingIndicator", loadingIndicator },
                { "ButtonsStack", buttonsStack },
                { "PhotoButton", photoButton },
                { "PhotoSeparator", photoSeparator },
                { "ButtonImage", buttonImage },
                { "ButtonLabel", buttonLabel },
                { "ButtonContentStack", buttonContentStack },
                { "ColorButtonFrame", colorButtonFrame },
                { "ColorButtonStack", colorButtonStack },
                { "LineColorPopUpStack", lineColorPopUpStack },
                { "LineColorPopUpBackgroundStack", lineColorPopUpBackgroundStack },
                { "ColorItemStack", colorItemStack },
                { "ColorItemOuterFrame", colorItemOuterFrame },
                { "ColorItemInnerFrame", colorItemInnerFrame }
            };

            var appearingBehavior = new EventToCommandBehavior { EventName = "Appearing" };
            appearingBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("AppearingCommand"));
            Behaviors.Add(appearingBehavior);

            // Drawing area
            PhotoAnnotation = new PhotoAnnotation
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                StrokeWidth = 3f,
                BackgroundImageAspect = Aspect.AspectFit,
                BackgroundImageOpacity = 1d
            };
            PhotoAnnotation.SetDynamicResource(VisualElement.BackgroundColorProperty, "Black");
            PhotoAnnotation.SetBinding(SignaturePad.Forms.SignaturePadView.StrokeColorProperty, new Binding("LineColor"));
            PhotoAnnotation.SetBinding(SignaturePad.Forms.SignaturePadView.BackgroundImageProperty, new Binding("PhotoStream", converter: streamToImageSource));
            PhotoAnnotation.SetBinding(PhotoAnnotation.ImageWidthProperty, new Binding("ImageWidth"));
            PhotoAnnotation.SetBinding(PhotoAnnotation.ImageHeightProperty, new Binding("ImageHeight"));
            PhotoAnnotation.SetBinding(PhotoAnnotation.ClearCommandProperty, new Binding("ClearCommand", BindingMode.OneWayToSource));
            PhotoAnnotation.SetBinding(PhotoAnnotation.SaveImageWithBackgroundCommandProperty, new Binding("SaveImageWithBackgroundCommand", BindingMode.OneWayToSource));
            PhotoAnnotation.SetBinding(PhotoAnnotation.AnnotatedPhotoStreamProperty, new Binding("AnnotatedPhotoStream"));

            var annotationStack = new StackLayout();
            annotationStack.SetDynamicResource(VisualElement.StyleProperty, "FillAndExtendStack");
            annotationStack.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsBusy"),
                Value = true,
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                }
            });
            annotationStack.Children.Add(PhotoAnnotation);

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetDynamicResource(VisualElement.StyleProperty, "LoadingIndicator");
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));

            // Button bar
            var buttonsGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(1) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(1) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var clearButton = new StackLayout();
            clearButton.SetDynamicResource(VisualElement.StyleProperty, "PhotoButton");
            var clearTap = new TapGestureRecognizer();
            clearTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ClearCommand"));
            clearButton.GestureRecognizers.Add(clearTap);
            var clearContent = new StackLayout();
            clearContent.SetDynamicResource(VisualElement.StyleProperty, "ButtonContentStack");
            var clearImage = new Image { Source = "RestoreIcon.png" };
            clearImage.SetDynamicResource(VisualElement.StyleProperty, "ButtonImage");
            clearContent.Children.Add(clearImage);
            var clearLabel = new Label();
            clearLabel.SetBinding(Label.TextProperty, new Binding("Translations.Annotate_ClearAnnotationButtonText"));
            clearLabel.SetDynamicResource(VisualElement.StyleProperty, "ButtonLabel");
            clearContent.Children.Add(clearLabel);
            clearButton.Children.Add(clearContent);
            buttonsGrid.Children.Add(clearButton, 0, 0);

            var firstSeparator = new StackLayout();
            firstSeparator.SetDynamicResource(VisualElement.StyleProperty, "PhotoSeparator");
            buttonsGrid.Children.Add(firstSeparator, 1, 0);

            var lineColorButton = new StackLayout();
            lineColorButton.SetDynamicResource(VisualElement.StyleProperty, "PhotoButton");
            lineColorButton.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("ColorSelectorOpen"),
                Value = true,
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("VeryGrey") }
                }
            });
            var lineColorTap = new TapGestureRecognizer();
            lineColorTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenColorSelectorCommand"));
            lineColorButton.GestureRecognizers.Add(lineColorTap);
            var lineColorContent = new StackLayout();
            lineColorContent.SetDynamicResource(VisualElement.StyleProperty, "ButtonContentStack");
            lineColorContent.HorizontalOptions = LayoutOptions.FillAndExpand;
            var lineColorFrame = new Frame();
            lineColorFrame.SetDynamicResource(VisualElement.StyleProperty, "ColorButtonFrame");
            lineColorFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("LineColor"));
            lineColorContent.Children.Add(lineColorFrame);
            var lineColorLabel = new Label();
            lineColorLabel.SetBinding(Label.TextProperty, new Binding("Translations.Annotate_LineColorButtonText"));
            lineColorLabel.SetDynamicResource(VisualElement.StyleProperty, "ButtonLabel");
            lineColorContent.Children.Add(lineColorLabel);
            lineColorButton.Children.Add(lineColorContent);
            buttonsGrid.Children.Add(lineColorButton, 2, 0);

            var secondSeparator = new StackLayout();
            secondSeparator.SetDynamicResource(VisualElement.StyleProperty, "PhotoSeparator");
            buttonsGrid.Children.Add(secondSeparator, 3, 0);

            var doneButton = new StackLayout();
            doneButton.SetDynamicResource(VisualElement.StyleProperty, "PhotoButton");
            var doneTap = new TapGestureRecognizer();
            doneTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SaveAnnotationCommand"));
            doneButton.GestureRecognizers.Add(doneTap);
            var doneContent = new StackLayout();
            doneContent.SetDynamicResource(VisualElement.StyleProperty, "ButtonContentStack");
            var doneImage = new Image { Source = "ConfirmIcon.png" };
            doneImage.SetDynamicResource(VisualElement.StyleProperty, "ButtonImage");
            doneContent.Children.Add(doneImage);
            var doneLabel = new Label();
            doneLabel.SetBinding(Label.TextProperty, new Binding("Translations.Annotate_DoneAnnotatingButtonText"));
            doneLabel.SetDynamicResource(VisualElement.StyleProperty, "ButtonLabel");
            doneContent.Children.Add(doneLabel);
            doneButton.Children.Add(doneContent);
            buttonsGrid.Children.Add(doneButton, 4, 0);

            var buttonsContainer = new StackLayout();
            buttonsContainer.SetDynamicResource(VisualElement.StyleProperty, "ButtonsStack");
            buttonsContainer.Children.Add(buttonsGrid);

            var pageStack = new StackLayout();
            pageStack.SetDynamicResource(VisualElement.StyleProperty, "PageContainer");
            pageStack.Children.Add(annotationStack);
            pageStack.Children.Add(busyIndicator);
            pageStack.Children.Add(buttonsContainer);

            // Line colour pop-up
            GridView = new GridView
            {
                HorizontalOptions = LayoutOptions.End,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            GridView.SetValue(GridView.MaxColumnsProperty, 5);
            GridView.SetBinding(GridView.ItemsSourceProperty, new Binding("LineColors"));
            GridView.SetBinding(GridView.ItemTappedCommandProperty, new Binding("SetLineColorCommand"));
            GridView.SetValue(GridView.TileAutoHeightProperty, true);
            GridView.SetValue(GridView.ItemTemplateProperty, new DataTemplate(LoadColorItemTemplate));

            var lineColorPopUpBackground = new StackLayout();
            lineColorPopUpBackground.SetDynamicResource(VisualElement.StyleProperty, "LineColorPopUpBackgroundStack");
            Grid.SetColumn(lineColorPopUpBackground, 0);
            Grid.SetRow(lineColorPopUpBackground, 1);
            lineColorPopUpBackground.Children.Add(GridView);

            var lineColorPopUp = new StackLayout();
            lineColorPopUp.SetDynamicResource(VisualElement.StyleProperty, "LineColorPopUpStack");
            lineColorPopUp.SetBinding(VisualElement.IsVisibleProperty, new Binding("ColorSelectorOpen"));
            var closeColorSelectorTap = new TapGestureRecognizer();
            closeColorSelectorTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CloseColorSelectorCommand"));
            lineColorPopUp.GestureRecognizers.Add(closeColorSelectorTap);
            lineColorPopUp.Children.Add(lineColorPopUpBackground);

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(pageStack);
            rootLayout.Children.Add(lineColorPopUp);

            Content = rootLayout;
        }
    }
}
