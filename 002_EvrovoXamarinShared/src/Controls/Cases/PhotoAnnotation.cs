/*
 * Turns a signature pad into a drawing surface over a photo by hiding the pad's prompt, signature
 * line, caption and clear label. It creates a clear command and a save command in its constructor.
 * Both are pushed outward through one-way-to-source bindings, so a bound view model can run them.
 * The save command calls the SaveImageWithBackground delegate, which the owner must assign first,
 * rewinds the resulting stream and publishes it through the two-way AnnotatedPhotoStream property.
 * Whenever BackgroundImage changes, the view resizes itself so its shape matches the image's
 * aspect ratio, using the ImageWidth and ImageHeight values.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.Views.Cases;
using SignaturePad.Forms;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Controls.Cases
{
    public class PhotoAnnotation : SignaturePadView
    {
        /// <summary>
        /// -1 means the size is unknown; ResetSize changes nothing unless both this and ImageHeight
        /// are above zero.
        /// </summary>
        public static BindableProperty ImageWidthProperty = BindableProperty.Create(
            nameof(ImageWidth),
            typeof(int),
            typeof(PhotoAnnotation),
            -1,
            propertyChanged: null
        );

        public static BindableProperty ImageHeightProperty = BindableProperty.Create(
            nameof(ImageHeight),
            typeof(int),
            typeof(PhotoAnnotation),
            -1,
            propertyChanged: null
        );

        /// <summary>
        /// OneWayToSource means the command assigned in the constructor is written to the bound
        /// source, not read from it.
        /// </summary>
        public static BindableProperty ClearCommandProperty = BindableProperty.Create(
            nameof(ClearCommand),
            typeof(Command),
            typeof(PhotoAnnotation),
            default(Command),
            BindingMode.OneWayToSource,
            propertyChanged: null
        );

        public static BindableProperty SaveImageWithBackgroundCommandProperty = BindableProperty.Create(
            nameof(SaveImageWithBackgroundCommand),
            typeof(Command),
            typeof(PhotoAnnotation),
            default(Command),
            BindingMode.OneWayToSource,
            propertyChanged: null
        );

        public static BindableProperty AnnotatedPhotoStreamProperty = BindableProperty.Create(
            nameof(AnnotatedPhotoStream),
            typeof(System.IO.Stream),
            typeof(PhotoAnnotation),
            default(System.IO.Stream),
            BindingMode.TwoWay
        );

        public System.IO.Stream AnnotatedPhotoStream
        {
            get => (System.IO.Stream) GetValue(AnnotatedPhotoStreamProperty);
            set => SetValue(AnnotatedPhotoStreamProperty, value);
        }

        /// <summary>
        /// Supplied from outside; it must be set before SaveImageWithBackgroundCommand executes,
        /// because the command invokes it directly.
        /// </summary>
        public Func<System.IO.Stream> SaveImageWithBackground;

        public Command SaveImageWithBackgroundCommand
        {
            get => (Command) GetValue(SaveImageWithBackgroundCommandProperty);
            set => SetValue(SaveImageWithBackgroundCommandProperty, value);
        }

        public Command ClearCommand
        {
            get => (Command)GetValue(ClearCommandProperty);
            set => SetValue(ClearCommandProperty, value);
        }

        public int ImageWidth
        {
            get => (int) GetValue(ImageWidthProperty);
            set => SetValue(ImageWidthProperty, value);
        }

        public int ImageHeight
        {
            get => (int) GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        public PhotoAnnotation()
        {
            SignaturePrompt.IsVisible = false;
            SignatureLine.IsVisible = false;
            CaptionLabel.IsVisible = false;
            ClearLabel.IsVisible = false;

            // Any property change on the clear label hides it again, so the built-in clear label
            // stays hidden even if the pad later changes it.
            ClearLabel.PropertyChanged += ClearLabel_PropertyChanged;

            ClearCommand = new Command(() =>
            {
                Clear();
            });

            SaveImageWithBackgroundCommand = new Command(() =>
            {
                var stream = SaveImageWithBackground();
                // The stream is rewound so whoever reads AnnotatedPhotoStream starts at the first
                // byte, not where the writer stopped.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                AnnotatedPhotoStream = stream;
            });
        }

        private void  ClearLabel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ClearLabel.IsVisible = false;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(BackgroundImage))
                ResetSize();
        }

        /// <summary>
        /// First releases the size requests and forces a layout, then waits 100 ms so Width and
        /// Height reflect the full available area. It then pins that size and shrinks one side to
        /// match the image's ratio, centring along that axis. Example: image 400x300 in a 360x600
        /// area gives a ratio of 0.75; since 600/360 is more than 0.75, HeightRequest becomes
        /// 360*0.75 = 270 and the view centres vertically.
        /// </summary>
        private async void ResetSize()
        {
            if (ImageWidth > 0 && ImageHeight > 0)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand;
                VerticalOptions = LayoutOptions.FillAndExpand;

                WidthRequest = -1;
                HeightRequest = -1;
                ForceLayout();

                await Task.Delay(100);

                var width = Width;
                var height = Height;

                WidthRequest = Width;
                HeightRequest = Height;

                if (ImageWidth > ImageHeight)
                {
                    var heightToWidth = (double) ImageHeight / (double) ImageWidth;
                    if (height / width > heightToWidth)
                    {
                        HeightRequest = Width * heightToWidth;
                        VerticalOptions = LayoutOptions.CenterAndExpand;

                    }
                    else
                    {
                        // This is the branch where the area is proportionally wider than the
                        // image, so the height is kept and the width is set to Height times the
                        // width-to-height ratio.
                        WidthRequest = Height * ((double) ImageWidth / (double) ImageHeight);
                        HorizontalOptions = LayoutOptions.CenterAndExpand;
                    }
                }
                else
                {
                    // Portrait or square images use the mirrored test. Example: image 300x400 in a
                    // 600x360 area gives 0.75; since 600/360 is more than 0.75, WidthRequest
                    // becomes 360*0.75 = 270 and the view centres horizontally.
                    var widthToHeight = (double) ImageWidth / (double) ImageHeight;
                    if (width / height > widthToHeight)
                    {
                        WidthRequest = Height * widthToHeight;
                        HorizontalOptions = LayoutOptions.CenterAndExpand;
                    }
                    else
                    {
                        HeightRequest = Width * ((double) ImageHeight / (double) ImageWidth);
                        VerticalOptions = LayoutOptions.CenterAndExpand;
                    }
                }
            }
        }
    }
}
