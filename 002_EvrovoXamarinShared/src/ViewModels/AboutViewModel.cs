/*
 * Backs an about screen: it exposes translated texts and the app version as bindable properties,
 * and offers two commands, one navigating back and one opening the website address taken from the
 * translations. Both commands delegate to the navigation service inherited from ViewModelBase.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        public interface IAboutTranslations
        {
            string About { get; }
            string AppVersionTitle { get; }
            string EvrovoTitle { get; }
            string EvrovoContent { get; }
            string EvrovoHyperlink { get; }
            string Offline { get; }
        }

        private IAboutTranslations _translations;
        private string _appVersion;

        public Command GoBackCommand { get; }
        public Command OpenEvrovoWebsiteCommand { get; }
        
        public IAboutTranslations Translations 
        { 
            get => _translations;
            set
            {
                _translations = value;
                NotifyPropertyChanged("Translations");
            }

        }
        public string AppVersion 
        { 
            get => _appVersion;
            set
            {
                _appVersion = value;
                NotifyPropertyChanged("AppVersion");
            }
        } 

        public AboutViewModel(IAboutTranslations translations, bool enableOfflineIndicator,
            Version appVersion) : base(enableOfflineIndicator)
        {
            GoBackCommand = new Command(async () => await GoBackAsync());
            OpenEvrovoWebsiteCommand = new Command(OpenEvrovoWebsite);

            Translations = translations;
            // appVersion must not be null; Version.ToString joins only the components that are
            // defined, so version 1.2.3 shows as "1.2.3".
            AppVersion = appVersion.ToString();
        }

        public async Task GoBackAsync()
        {
            await NavigationService.GoBackAsync();
        }

        public void OpenEvrovoWebsite()
        {
            NavigationService.OpenUri(new Uri("http://" + Translations.EvrovoHyperlink));
        }

    }
}
