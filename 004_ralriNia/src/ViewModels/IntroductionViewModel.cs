/*
 * Backs the introduction page that MainPageViewModel opens after login or from help. It holds
 * three flags captured at creation, which decide which permission hints are shown. Its start
 * command closes the page and raises a static completion event.
 */
using Evrovo.Xamarin.Shared.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ralriNia.ViewModels
{
    public class IntroductionViewModel : ViewModelBase
    {
        #region DelegatesAndEvents

        /// <summary>
        /// Static, so listeners subscribe without holding the page instance. It is raised with a
        /// null sender and true.
        /// </summary>
        public static event EventHandler<bool> IntroductionComplete;

        #endregion

        #region Commands

        public Command StartAppCommand { get; }

        #endregion

        #region Fields

        private bool _cameraPermissionGranted;
        private bool _locationPermissionGranted;

        private bool _locationsEnabled;

        #endregion

        #region Properties
        public bool CameraPermissionsRequired
        {
            get { return !_cameraPermissionGranted; }
        }

        public bool LocationPermissionRequired
        {
            // A location hint is needed only when locations are in use and permission is missing.
            // When locations are unused it is false, even if permission was denied.
            get { return _locationsEnabled && !_locationPermissionGranted; }
        }

        public bool LocationsEnabled
        {
            get { return _locationsEnabled; }
            set
            {
                _locationsEnabled = value;
                NotifyPropertyChanged("LocationsEnabled");
            }
        }

        #endregion

        #region Constructor

        public IntroductionViewModel(bool locationsEnabled, bool locationPermissionGranted, bool cameraPermissionGranted)
        {
            _locationsEnabled = locationsEnabled;
            _locationPermissionGranted = locationPermissionGranted;
            _cameraPermissionGranted = cameraPermissionGranted;

            StartAppCommand = new Command(async () => await StartAppAsync());
        }

        #endregion

        #region Methods

        public async Task StartAppAsync()
        {
            // The page is popped before the event fires, so listeners run after the navigation
            // back has been awaited.
            await NavigationService.GoBackAsync();
            IntroductionComplete?.Invoke(null, true);
        }

        #endregion
    }
}
