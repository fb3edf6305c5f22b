/*
 * Backs an attachments form field: stored values in FormElement.FieldValues become SelectedPhoto
 * entries, and the user can take, pick, annotate or delete photos. Every add, delete or annotation
 * ends with SetFieldValue, which rebuilds the whole FieldValues array from SelectedPhotos and
 * carries over id and description for photos that came from stored values. IsBusy is the shared
 * gate: its setter re-evaluates the four commands, which only run while it is false. MediaFile
 * adapts the media plugin's file, and SelectedPhoto holds one photo as base64 and rebuilds its
 * display stream whenever that base64 changes.
 */
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Request.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.Views.Cases;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes
{
    public class FieldType_AttachmentViewModel : FieldTypeViewModelBase
    {
        #region Fields

        MobileFormElement _element;
        FormElement _formElement;
        /// <summary>
        /// While null, the TakePhotoAsync getter falls back to TakePhotoAsyncDefault; a delegate
        /// assigned through the property replaces the CrossMedia call.
        /// </summary>
        Func<StoreCameraMediaOptions, Task<IMediaFile>> _takePhotoAsync = null;
        Func<PickMediaOptions, Task<IMediaFile>> _pickPhotoAsync = null;
        ObservableCollection<SelectedPhoto> _selectedPhotos = new ObservableCollection<SelectedPhoto>();
        /// <summary>
        /// Links each photo loaded from an existing value to that FieldValue so SetFieldValue can
        /// keep its id and description. SelectedPhoto does not override equality, so lookups match
        /// by reference, and photos added later have no entry.
        /// </summary>
        Dictionary<SelectedPhoto, FieldValue> _storedValues = new Dictionary<SelectedPhoto, FieldValue>();
        bool _isBusy;
        bool _photoSet;

        #endregion Fields

        #region Constructors

        public FieldType_AttachmentViewModel(MobileFormElement element, FormElement formElement) : base(formElement)
        {
            // Both checks run before any state is set, so a wrong element throws
            // InvalidOperationException and no view model is built.
            if (element.element_type != ElementType.field)
            {
                throw new InvalidOperationException("Element was not a field");
            }

            if (element.field.type != field_type.attachments)
            {
                throw new InvalidOperationException("Element did not contain a field of type attachment");
            }

            Element = element;
            FormElement = formElement;

            if (FormElement.FieldValues != null && FormElement.FieldValues.Length > 0)
            {
                foreach (var item in FormElement.FieldValues)
                {
#pragma warning disable 612
                    // Setting PhotoBase64 also fills PhotoStream through General.Base64ToStream. A
                    // non-null value that is not a string throws InvalidCastException here.
                    var storedPhoto = new SelectedPhoto() { PhotoBase64 = (string)item.value, PhotoFileName = item.file_name };
                    _storedValues[storedPhoto] = item;
                    SelectedPhotos.Add(storedPhoto);
#pragma warning restore 612
                }

                // PhotoSet is true only when at least one stored value exists; a null or empty
                // FieldValues array leaves it false.
                PhotoSet = true;
            }
            else
            {
                PhotoSet = false;
            }

            // Each canExecute reads IsBusy, and the IsBusy setter calls ChangeCanExecute on all
            // four commands, so bound buttons disable while an operation is running.
            TakePhotoCommand = new Command(async () => await TakePhoto(), () => !IsBusy);
            PickFromGalleryCommand = new Command(async () => await PickFromGallery(), () => !IsBusy);
            DeletePhotoCommand = new Command((param) => DeletePhoto((SelectedPhoto)param), (param) => !IsBusy);
            AnnotatePhotoCommand = new Command(async (param) => await DoAnnotateAsync((SelectedPhoto)param), (param) => !IsBusy);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Shows the annotation page modally with the photo's path, current base64 and original
        /// base64. The callback keeps the pre-annotation image in OriginalPhotoBase64 only the
        /// first time, so repeated annotations never overwrite the first version, then stores the
        /// new image and rebuilds the field values. IsBusy is cleared in finally even if the push
        /// throws.
        /// </summary>
        public async Task DoAnnotateAsync(SelectedPhoto photo)
        {
            IsBusy = true;

            try
            {
                await NavigationService.PushModalAsync(new AnnotatePhoto(Translations, photo.PhotoPath, photo.PhotoBase64, photo.OriginalPhotoBase64, (stream)=> {
                    if (photo.OriginalPhotoBase64 == null)
                    {
                        photo.OriginalPhotoBase64 = photo.PhotoBase64;
                    }

                    photo.PhotoBase64 = SavePhotoStream(stream);
                    SetFieldValue();
                }));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Its entry in _storedValues stays, but SetFieldValue only walks SelectedPhotos, so the
        /// deleted photo drops out of FieldValues.
        /// </summary>
        public void DeletePhoto(SelectedPhoto photo)
        {
            SelectedPhotos.Remove(photo);
            PhotoSet = SelectedPhotos.Count > 0;
            SetFieldValue();
        }

        /// <summary>
        /// Wraps the plugin's file in the local MediaFile adapter; a null result from the plugin is
        /// returned as null.
        /// </summary>
        private async Task<IMediaFile> TakePhotoAsyncDefault(StoreCameraMediaOptions options)
        {
            var file = await CrossMedia.Current.TakePhotoAsync(options);
            if (file != null)
                return new MediaFile(file);

            return null;
        }

        private async Task<IMediaFile> PickPhotoAsyncDefault(PickMediaOptions options)
        {
            var file = await CrossMedia.Current.PickPhotoAsync(options);
            if (file != null)
                return new MediaFile(file);

            return null;
        }

        /// <summary>
        /// Camera, storage and photos permissions are all requested; only a Granted result sets
        /// IsBusy and opens the camera. The finally clears IsBusy whether permission was refused,
        /// the capture returned null or an exception was thrown.
        /// </summary>
        public async Task TakePhoto()
        {
            try
            {
                if (await Security.CheckPermissions(new Permission[] { Permission.Camera, Permission.Storage, Permission.Photos }, true) == PermissionStatus.Granted)
                {
                    IsBusy = true;

                    IMediaFile file = await TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        SaveToAlbum = false,
                        PhotoSize = PhotoSize.Small
                    });

                    if (file != null)
                    {
                        await ProcessPhotoAsync(file);
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task PickFromGallery()
        {
            try
            {
                if (await Security.CheckPermissions(new Permission[] { Permission.Storage, Permission.Photos }, true) == PermissionStatus.Granted)
                {
                    IsBusy = true;

                    // RotateImage is requested for gallery picks; the camera path relies on the
                    // rotated stream read in ProcessPhotoAsync.
                    IMediaFile file = await PickPhotoAsync(new PickMediaOptions { RotateImage = true, PhotoSize = PhotoSize.Small });

                    if (file != null)
                    {
                        await ProcessPhotoAsync(file);
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reading the file and base64 encoding run on the thread pool; adding to SelectedPhotos
        /// happens after the await, back on the calling context. SetFieldValue comes last so the
        /// new photo is included.
        /// </summary>
        private async Task ProcessPhotoAsync(IMediaFile file)
        {
            PhotoSet = true;
            SelectedPhoto photo = new SelectedPhoto();

            await Task.Run(() =>
            {
                photo.PhotoFileName = Path.GetFileName(file.Path);
                photo.PhotoPath = file.Path;
                photo.PhotoBase64 = SavePhotoStream(file.GetStreamWithImageRotatedForExternalStorage());
            });

            SelectedPhotos.Add(photo);
            SetFieldValue();
        }

        /// <summary>
        /// Seekable streams are rewound so the full content is read even if something already
        /// consumed it. ReadBytes uses the whole Length, so three bytes give four base64
        /// characters. Disposing the reader also closes the passed stream.
        /// </summary>
        private string SavePhotoStream(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }

            using (BinaryReader binaryReader = new BinaryReader(stream))
            {
                return Convert.ToBase64String(binaryReader.ReadBytes((int)binaryReader.BaseStream.Length));
            }
        }

        /// <summary>
        /// Replaces FieldValues wholesale, in SelectedPhotos order. Example: two stored photos, one
        /// deleted and one new photo taken, gives two entries: the kept stored photo with its id
        /// and description, and the new one with null id and description.
        /// </summary>
        public void SetFieldValue()
        {
            List<FieldValue> fieldValues = new List<FieldValue>();

            foreach (var photo in SelectedPhotos)
            {
                _storedValues.TryGetValue(photo, out var stored);
                fieldValues.Add(new FieldValue()
                {
                    id = stored?.id,
                    value = photo.PhotoBase64,
                    description = stored?.description,
                    file_name = photo.PhotoFileName
                });
            }

            FormElement.FieldValues = fieldValues.ToArray();
        }

        #endregion Methods

        #region MethodOverrides

        /// <summary>
        /// All loading happens in the constructor, so there is nothing left to do here.
        /// </summary>
        public override Task InitAsync()
        {
            return Task.CompletedTask;
        }

        #endregion MethodOverrides

        #region Properties

        public ObservableCollection<SelectedPhoto> SelectedPhotos
        {
            get => _selectedPhotos;
            set
            {
                _selectedPhotos = value;
                NotifyPropertyChanged(nameof(SelectedPhotos));
            }
        }

        public Func<StoreCameraMediaOptions, Task<IMediaFile>> TakePhotoAsync
        {
            // Returns the injected delegate when one is set, otherwise the CrossMedia-based
            // default; PickPhotoAsync below follows the same rule.
            get => _takePhotoAsync ?? TakePhotoAsyncDefault;
            set => _takePhotoAsync = value;
        }

        public Func<PickMediaOptions, Task<IMediaFile>> PickPhotoAsync
        {
            get => _pickPhotoAsync ?? PickPhotoAsyncDefault;
            set => _pickPhotoAsync = value;
        }

        /// <summary>
        /// Commands are re-evaluated after the change notification, so command state follows each
        /// IsBusy change.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                NotifyPropertyChanged(nameof(IsBusy));
                TakePhotoCommand.ChangeCanExecute();
                PickFromGalleryCommand.ChangeCanExecute();
                DeletePhotoCommand.ChangeCanExecute();
                AnnotatePhotoCommand.ChangeCanExecute();
            }
        }

        public bool PhotoSet
        {
            get => _photoSet;
            set
            {
                _photoSet = value;
                NotifyPropertyChanged(nameof(PhotoSet));
            }
        }

        public Command TakePhotoCommand { get; }
        public Command PickFromGalleryCommand { get; }
        public Command DeletePhotoCommand { get; }
        public Command AnnotatePhotoCommand { get; }

        public MobileFormElement Element
        {
            get => _element;
            set
            {
                _element = value;
                NotifyPropertyChanged(nameof(Element));
            }
        }

        public FormElement FormElement
        {
            get => _formElement;
            set
            {
                // Unlike the other properties, this setter raises no change notification.
                _formElement = value;
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// Adapts the plugin's concrete media file to IMediaFile, passing Path and the rotated stream
    /// straight through.
    /// </summary>
    public class MediaFile : IMediaFile
    {
        Plugin.Media.Abstractions.MediaFile _mediaFile;

        public MediaFile(Plugin.Media.Abstractions.MediaFile mediaFile)
        {
            _mediaFile = mediaFile;
        }

        public string Path
        {
            get
            {
                return _mediaFile.Path;
            }
        }

        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            return _mediaFile.GetStreamWithImageRotatedForExternalStorage();
        }
    }

    /// <summary>
    /// One photo in the attachment list. PhotoBase64 is the stored form and PhotoStream is rebuilt
    /// from it for display.
    /// </summary>
    public class SelectedPhoto : INotifyPropertyChanged
    {
        #region Event Handlers

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Event Handlers

        #region Fields

        Stream _photoStream;
        string _photoBase64;
        string _photoFileName;
        string _photoPath;
        /// <summary>
        /// Set on first annotation to the image before annotation; stays null for photos that were
        /// never annotated.
        /// </summary>
        string _originalPhotoBase64;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Creates a stream from base 64 image.
        /// </summary>
        public Stream GeneratePhotoStream()
        {
            return General.Base64ToStream(PhotoBase64);
        }

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="name">The name.</param>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion Methods

        #region Properties

        public Stream PhotoStream
        {
            get => _photoStream;
            set
            {
                _photoStream = value;
                NotifyPropertyChanged(nameof(PhotoStream));
            }
        }

        public string PhotoBase64
        {
            get => _photoBase64;
            set
            {
                _photoBase64 = value;
                // PhotoStream is regenerated, and its own change raised, before PhotoBase64
                // notifies, so listeners see a stream matching the new base64.
                PhotoStream = GeneratePhotoStream();
                NotifyPropertyChanged(nameof(PhotoBase64));
            }
        }

        public string PhotoFileName
        {
            get => _photoFileName;
            set
            {
                _photoFileName = value;
                NotifyPropertyChanged(nameof(PhotoFileName));
            }
        }

        public string PhotoPath
        {
            get => _photoPath;
            set
            {
                _photoPath = value;
                NotifyPropertyChanged(nameof(PhotoPath));
            }
        }

        public string OriginalPhotoBase64
        {
            get => _originalPhotoBase64;
            set
            {
                _originalPhotoBase64 = value;
                NotifyPropertyChanged(nameof(OriginalPhotoBase64));
            }
        }

        #endregion Properties
    }
}
