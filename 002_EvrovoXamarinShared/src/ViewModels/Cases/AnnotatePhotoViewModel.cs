/*
 * Backs a photo annotation screen. On appearing it decodes a base64 photo on a background thread,
 * measures it, and exposes its size and a stream for the view to draw on. The user picks a line
 * color from eight localized options and can clear back to the original photo. Saving runs a
 * command assigned from outside on a background thread. When that work assigns
 * AnnotatedPhotoStream, the NotifyPropertyChanged override hands the stream to the caller's
 * callback and navigates back.
 */
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.Dependencies;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases
{
    public class AnnotatePhotoViewModel : ViewModelBase
    {
        /// <summary>
        /// Localized strings for the button labels and for the names of the eight line colors built
        /// into LineColors.
        /// </summary>
        public interface IAnnotatePhotoTranslations
        {
            string Annotate_ClearAnnotationButtonText { get; }
            string Annotate_LineColorButtonText { get; }
            string Annotate_DoneAnnotatingButtonText { get; }

            string Color_Green { get; }
            string Color_Yellow { get; }
            string Color_Red { get; }
            string Color_Blue { get; }
            string Color_Orange { get; }
            string Color_Purple { get; }
            string Color_Black { get; }
            string Color_White { get; }
        }

        #region Actions
        /// <summary>
        /// Reading returns the internal command that runs ClearAnnotation. Assigning does not
        /// replace it; it stores a second command that ClearAnnotation executes after resetting the
        /// photo.
        /// </summary>
        public Command ClearCommand
        {
            get => _clearCommand_Internal;
            set => _clearCommand_Public = value;
        }
        public Command AppearingCommand { get; }
        public Command SaveAnnotationCommand { get; }
        /// <summary>
        /// Assigned from outside; SaveAnnotationAsync runs it on a background thread and skips it
        /// when null. The save flow only completes once something assigns AnnotatedPhotoStream.
        /// </summary>
        public Command SaveImageWithBackgroundCommand { get; set; }
        public Command OpenColorSelectorCommand { get; }
        public Command CloseColorSelectorCommand { get; }
        public Command SetLineColorCommand { get; }
        #endregion

        #region Publics
        public string OriginalPhotoBase64
        {
            get { return _originalPhotoBase64; }
            set { _originalPhotoBase64 = value; NotifyPropertyChanged(); }
        }

        private IAnnotatePhotoTranslations _translations;
        public IAnnotatePhotoTranslations Translations
        {
            get { return _translations; }
            set { _translations = value; NotifyPropertyChanged(); }
        }

        public Color LineColor
        {
            get { return _lineColor; }
            set { _lineColor = value; NotifyPropertyChanged(); }
        }
        public bool ColorSelectorOpen
        {
            get { return _colorSelectorOpen; }
            set { _colorSelectorOpen = value; NotifyPropertyChanged(); }
        }
        public ObservableCollection<LineColorOption> LineColors
        {
            get { return _lineColors; }
            set { _lineColors = value; NotifyPropertyChanged(); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Any assignment, including the same or a null value, reaches the NotifyPropertyChanged
        /// override, which passes the stream to the save callback and navigates back.
        /// </summary>
        public Stream AnnotatedPhotoStream
        {
            get
            {
                return _annotatedPhotoStream;
            }
            set
            {
                _annotatedPhotoStream = value;
                NotifyPropertyChanged();
            }
        }

        public int ImageWidth
        {
            get => _intImageWidth;
            set
            {
                _intImageWidth = value;
                NotifyPropertyChanged();
            }
        }

        public int ImageHeight
        {
            get => _intImageHeight;
            set
            {
                _intImageHeight = value;
                NotifyPropertyChanged();
            }
        }

        public Stream PhotoStream
        {
            get => _photoStream;
            set
            {
                _photoStream = value;
                NotifyPropertyChanged();
            }
        }
        #endregion

        #region Fields
        int _intImageWidth;
        int _intImageHeight;
        string _filePath;
        string _photoBase64;
        string _originalPhotoBase64;
        /// <summary>
        /// Receives the annotated stream once per assignment of AnnotatedPhotoStream, and may
        /// receive null if null is assigned.
        /// </summary>
        Action<Stream> _saveAnnotatedImage;
        Stream _photoStream;
        Stream _annotatedPhotoStream;
        bool _isBusy;
        ObservableCollection<LineColorOption> _lineColors;
        bool _colorSelectorOpen;
        Color _lineColor;
        /// <summary>
        /// ClearCommand always exposes the internal command; the public one holds only what was
        /// assigned through ClearCommand and may stay null.
        /// </summary>
        Command _clearCommand_Internal;
        Command _clearCommand_Public;
        #endregion

        #region Methods
        public AnnotatePhotoViewModel(IAnnotatePhotoTranslations translations, string filePath, string photoBase64, string originalPhotoBase64, Action<Stream> saveAnnotatedImage)
        {
            _filePath = filePath;
            _photoBase64 = photoBase64;
            _originalPhotoBase64 = originalPhotoBase64;
            _saveAnnotatedImage = saveAnnotatedImage;

            // The translations must be non-null here, because the color list below reads its
            // labels from them.
            Translations = translations;

            AppearingCommand = new Command(async () => await InitAsync());
            SaveAnnotationCommand = new Command(async () => await SaveAnnotationAsync());
            OpenColorSelectorCommand = new Command(OpenColorSelector);
            CloseColorSelectorCommand = new Command(CloseColorSelector);
            SetLineColorCommand = new Command((param) => SetLineColor((LineColorOption)param));
            _clearCommand_Internal = new Command(ClearAnnotation);
            LineColors = new ObservableCollection<LineColorOption>();
            LineColors.Add(new LineColorOption { ColorName = Translations.Color_Green, Color = Color.Green });
            LineColors.Add(new LineColorOption { ColorName = Translations.Color_Yellow, Color = Color.Yellow });
            LineColors.Add(new LineColorOption { ColorName = Translations.Color_Red, Color = Color.Red });
            LineColors.Add(new LineColorOption { ColorName = Translations.Color_Blue, Color = Color.Blue });
            LineColors.Add(new LineColorOption { ColorName = Translations.Color_Orange, Color = Color.Orange });
            LineColors.Add(new LineColorOption { ColorName = Translations.Color_Purple, Color = Color.Purple });
            LineColors.Add(new LineColorOption { ColorName = Translations.Color_Black, Color = Color.Black });
            LineColors.Add(new LineColorOption { ColorName = Translations.Color_White, Color = Color.White });

            // Index 2 is the red entry, so lines start red until SetLineColor changes it.
            LineColor = LineColors[2].Color;
        }

        public void ClearAnnotation()
        {
            // A null or blank original leaves the current photo in place, but the assigned clear
            // command still runs.
            if(!string.IsNullOrWhiteSpace(_originalPhotoBase64))
            {
                PhotoStream = General.Base64ToStream(_originalPhotoBase64);
            }

            _clearCommand_Public?.Execute(null);
        }

        /// <summary>
        /// Bound through SetLineColorCommand, whose parameter must be a LineColorOption; choosing a
        /// color also closes the selector.
        /// </summary>
        public void SetLineColor(LineColorOption option)
        {
            LineColor = option.Color;
            ColorSelectorOpen = false;
        }

        public void OpenColorSelector()
        {
            // While a save is in progress the selector cannot be opened; closing still works.
            if (!IsBusy)
            {
                ColorSelectorOpen = true;
            }
        }

        public void CloseColorSelector()
        {
            ColorSelectorOpen = false;
        }

        /// <summary>
        /// Reached only from the NotifyPropertyChanged override, so it starts on whatever thread
        /// assigned AnnotatedPhotoStream.
        /// </summary>
        async Task FinishAnnotationAsync()
        {
            _saveAnnotatedImage(AnnotatedPhotoStream);
            await NavigationService.GoBackAsync();
        }

        public async Task SaveAnnotationAsync()
        {
            try
            {
                IsBusy = true;

                // The finally resets IsBusy whether the command returns or throws, which unblocks
                // OpenColorSelector again.
                await Task.Run(() =>
                {
                    SaveImageWithBackgroundCommand?.Execute(null);
                });
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task InitAsync()
        {
            await Task.Run(() =>
            {
                // Size is read from one decoded stream, and the view gets a second stream decoded
                // from the same base64, so the displayed stream is never the one passed to
                // GetImageSize.
                var intSize = DependencyFactory.GetDependency<IImageFunctions>().GetImageSize(General.Base64ToStream(_photoBase64));

                // Width and height are set before PhotoStream, so the size is already known when
                // the view receives the new photo.
                ImageWidth = intSize.Width;
                ImageHeight = intSize.Height;

                PhotoStream = General.Base64ToStream(_photoBase64);
            });
        }
        #endregion

        /// <summary>
        /// One entry of the color picker: a localized label paired with the drawing color.
        /// </summary>
        public class LineColorOption
        {
            public String ColorName { get; set; }
            public Color Color { get; set; }
        }

        /// <summary>
        /// Every property notification passes through here; only AnnotatedPhotoStream has a side
        /// effect.
        /// </summary>
        protected override void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            base.NotifyPropertyChanged(name);
            if (name == nameof(AnnotatedPhotoStream))
            {
                // The callback runs before this call returns because it precedes the first await;
                // navigation may finish later, and the returned task is not awaited.
                FinishAnnotationAsync();
            }
        }
    }
}
