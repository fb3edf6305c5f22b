// Stand-in for SignaturePad.Forms.SignaturePadView (package Xamarin.Controls.SignaturePad.Forms, not served): a pad to
// draw strokes on, over a background image, with a caption, a signature line, a prompt and a clear label. The strokes
// are drawn on the platform's view of its SignaturePadCanvasView; Clear asks it to erase them through Cleared.
using System;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public class SignaturePadView : Grid
    {
        public static readonly BindableProperty BackgroundImageProperty = BindableProperty.Create(nameof(BackgroundImage), typeof(ImageSource), typeof(SignaturePadView), null);
        public static readonly BindableProperty BackgroundImageAspectProperty = BindableProperty.Create(nameof(BackgroundImageAspect), typeof(Aspect), typeof(SignaturePadView), Aspect.AspectFit);
        public static readonly BindableProperty BackgroundImageOpacityProperty = BindableProperty.Create(nameof(BackgroundImageOpacity), typeof(double), typeof(SignaturePadView), 1.0);
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        public SignaturePadView()
        {
            var backgroundImage = new Image();
            backgroundImage.SetBinding(Image.SourceProperty, new Binding(nameof(BackgroundImage), source: this));
            backgroundImage.SetBinding(Image.AspectProperty, new Binding(nameof(BackgroundImageAspect), source: this));
            backgroundImage.SetBinding(OpacityProperty, new Binding(nameof(BackgroundImageOpacity), source: this));

            SignatureLine = new BoxView { HeightRequest = 1, Color = Color.Gray, VerticalOptions = LayoutOptions.End, Margin = new Thickness(12, 0, 12, 40) };
            SignaturePrompt = new Label { Text = "X", VerticalOptions = LayoutOptions.End, Margin = new Thickness(12, 0, 0, 42) };
            CaptionLabel = new Label { Text = "Sign here", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, Margin = new Thickness(0, 0, 0, 16) };
            ClearLabel = new Label { Text = "Clear", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 8, 12, 0) };
            ClearLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Clear) });

            Children.Add(backgroundImage);
            Children.Add(new SignaturePadCanvasView());
            Children.Add(SignatureLine);
            Children.Add(SignaturePrompt);
            Children.Add(CaptionLabel);
            Children.Add(ClearLabel);
        }

        public event EventHandler Cleared;

        public ImageSource BackgroundImage
        {
            get => (ImageSource)GetValue(BackgroundImageProperty);
            set => SetValue(BackgroundImageProperty, value);
        }

        public Aspect BackgroundImageAspect
        {
            get => (Aspect)GetValue(BackgroundImageAspectProperty);
            set => SetValue(BackgroundImageAspectProperty, value);
        }

        public double BackgroundImageOpacity
        {
            get => (double)GetValue(BackgroundImageOpacityProperty);
            set => SetValue(BackgroundImageOpacityProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public BoxView SignatureLine { get; }

        public Label SignaturePrompt { get; }

        public Label CaptionLabel { get; }

        public Label ClearLabel { get; }

        public void Clear()
        {
            // Here Clear only raises Cleared and erases nothing itself; the library's Clear erases
            // the drawn strokes and then raises Cleared.
            Cleared?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The area the strokes are drawn on, over the background image: the pad's colour and width are the strokes'.</summary>
    public class SignaturePadCanvasView : View
    {
    }
}
