/*
 * Shows the privacy policy as a web page. On appearing, InitAsync reads the privacy_policy setting
 * and wraps it in a small HTML document with a viewport tag and the font size given to the
 * constructor, and the view binds PrivacyPolicyHtml. IsBusy is true while the setting is fetched.
 */
using static Evrovo.Xamarin.Shared.Controllers.Instances;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels
{
    public class PrivacyPolicyViewModel : ViewModelBase
    {
        string _privacyPolicyHtml;
        IPrivacyPolicyTranslations _translations;
        int _fontSize;
        bool _isBusy;

        /// <summary>
        /// Texts the page binds for its title and offline notice.
        /// </summary>
        public interface IPrivacyPolicyTranslations
        {
            string PrivacyPolicy { get; }
            string Offline { get; }
        }

        public Command GoBackCommand { get; }
        public Command AppearingCommand { get; }
        public IPrivacyPolicyTranslations Translations
        {
            get
            {
                return _translations;
            }
            set
            {
                _translations = value;
                NotifyPropertyChanged(nameof(Translations));
            }
        }
        public string PrivacyPolicyHtml
        {
            get
            {
                return _privacyPolicyHtml;
            }
            set
            {
                _privacyPolicyHtml = value;
                NotifyPropertyChanged(nameof(PrivacyPolicyHtml));
            }
        }
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                NotifyPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// enableOfflineIndicator is passed to the base class, which then tracks reachability for
        /// this page.
        /// </summary>
        public PrivacyPolicyViewModel(IPrivacyPolicyTranslations translations, int FontSize, bool enableOfflineIndicator) : base(enableOfflineIndicator)
        {
            Translations = translations;
            _fontSize = FontSize;
            GoBackCommand = new Command(async () => await GoBackAsync());
            AppearingCommand = new Command(async () => await InitAsync());
        }

        public async Task GoBackAsync()
        {
            await NavigationService.GoBackAsync();
        }
        public async Task InitAsync()
        {
            try
            {
                IsBusy = true;
                // A missing setting gives an empty page body rather than a null.
                string PrivacyPolicy = await SettingController.GetSetting("privacy_policy") ?? "";
                StringBuilder HTML = new StringBuilder();
                HTML.Append("<!DOCTYPE html><html><head><meta name=\"viewport\" content=\"width=device-width, height=device-height, initial-scale=1\">");
                HTML.Append("<style>html {    -webkit-text-size-adjust: none; /* Never autoresize text */ }"
                + "body{font-family:-apple-system;" + string.Format("font-size:{0}px;",_fontSize)  + "}</style>");
                HTML.Append("</head><body>");
                // The setting is inserted as HTML markup, not escaped as text.
                HTML.Append(PrivacyPolicy);
                HTML.Append("</body></html>");
                PrivacyPolicyHtml = HTML.ToString();
            }
            finally
            {
                // Cleared even when fetching the setting throws.
                IsBusy = false;
            }
        }
    }
}
