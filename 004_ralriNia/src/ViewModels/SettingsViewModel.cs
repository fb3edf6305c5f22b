using Evrovo.Xamarin.Shared;
using Evrovo.Xamarin.Shared.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ralriNia.ViewModels
{
    /// <summary>
    /// Settings page model exposing the server URL and a back command.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        #region Commands

        public Command GoBackCommand { get; }

        #endregion

        #region Members

        /// <summary>
        /// Read once when the view model is created; later changes to the shared setting are not
        /// reflected, and setting raldeLioUrl does not write back.
        /// </summary>
        String _raldeLioUrl = Evrovo.Xamarin.Shared.Settings.raldeLioURL;

        #endregion

        #region Constructor

        public SettingsViewModel()
        {
            //initialize commands.
            GoBackCommand = new Command(async () => await GoBackAsync());
        }

        #endregion

        #region Properties

        public String raldeLioUrl
        {
            get { return _raldeLioUrl; }
            set
            {
                _raldeLioUrl = value;
                NotifyPropertyChanged("raldeLioUrl");
            }
        }

        #endregion

        #region Methods

        private async Task GoBackAsync()
        {
            await NavigationService.GoBackAsync();
        }

        #endregion
    }
}
