/*
 * Backs the confirmation page shown after a case is submitted. It exposes the form title,
 * thank-you message, case number, offline flag, user name, timestamp and app logo, read from the
 * form, the save result and the settings. The home button and the back route both close this page
 * together with the fill-out pages beneath it. The form and save result must be non-null before
 * any property derived from them is read, which the parameterless constructor does not provide.
 */
using Evrovo.Xamarin.Shared.Controllers.Interfaces.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases
{
    public class ThankYouViewModel : ViewModelBase, ICustomBack
    {
        public interface IThankYouTranslations
        {
            string CaseSavedOffline { get; }
            string CaseCompleted { get; }
            string CaseSavedOfflineAddition { get; }
            string NameLabel { get; }
            string TimeLabel { get; }
            string CaseLabel { get; }
            string Ok { get; }
        }

        private NewCaseResult _newCaseResult;
        private IThankYouTranslations _translations;
        private MobileForm _form;
        private string _appsLogoBase64;

        public IThankYouTranslations Translations => _translations;
        public Command GoHomeCommand { get; }

        public ThankYouViewModel() : this(null, null, null) { }
        public ThankYouViewModel(MobileForm form, NewCaseResult newCaseResult, IThankYouTranslations translations)
        {
            _form = form;
            _newCaseResult = newCaseResult;
            _translations = translations;
            // The timestamp is fixed at construction, using the app culture's general short date
            // and time pattern "g".
            DateTime = System.DateTime.Now.ToString("g", General.AppCulture);
            GoHomeCommand = new Command(async () => await GoHome());
            AppsLogoBase64 = Settings.AppsLogo;
        }

        public async Task GoHome()
        {
            await CloseThankYouPageAsync();
        }

        public async Task<Page[]> GoBackAsync()
        {
            return await CloseThankYouPageAsync();

        }
		/// <summary>
		/// Starts at one pop for this page, then counts consecutive IPartOfFilloutForm pages
		/// beneath it, stopping at the first other page and never counting the root at index 0; for
		/// example, this page above two fill-out pages above a root gives 3 pops.
		/// </summary>
		private async Task<Page[]> CloseThankYouPageAsync()
        {
            try
            {
                int pops = 1;

                for (int i = NavigationService.NavigationStack.Count - 2; i > 0; i--)
                {
                    object obj = NavigationService.NavigationStack[i];
                    if (obj is FillOutFieldViewModel.IPartOfFilloutForm)
                        pops++;
                    else
                        break;
                }
                return await NavigationService.PopMultipleAsync(pops);
            }
            catch (Exception e)
            {
                // The error is reported, then a single pop is tried outside the try block, so an
                // exception from that fallback is not caught.
                AppCenter.TrackError(e, new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Type", "ThankYouViewModel" },
                    { "NavigationIsNull", NavigationService == null ? "true" : "false"},
                    { "NavigationStackIsNull", NavigationService == null || NavigationService.NavigationStack == null ? "true" : "false"},
                    { "AlertServiceIsNull", AlertService == null ? "true" : "false"},
                    { "TranslationsIsNull", _translations == null ? "true" : "false" }
                });
            }
            return await NavigationService.PopMultipleAsync(1);
        }

        public string ThankYouMessage => _form.thankyou_message;
        /// <summary>
        /// The AppsLogoBase64 setter also raises this property, keeping the logo's visibility in
        /// step with its data.
        /// </summary>
        public bool AppsLogoPresent => !string.IsNullOrWhiteSpace(AppsLogoBase64);
        public string AppsLogoBase64
        {
            get => _appsLogoBase64;
            set
            {
                _appsLogoBase64 = value;
                NotifyPropertyChanged(nameof(AppsLogoBase64));
                NotifyPropertyChanged(nameof(AppsLogoPresent));
            }
        }
        public string Username => Security.UserFriendlyName;
        public string DateTime { get; }
        public string CaseNumber => _newCaseResult.CaseNumberToDisplay;
        public bool SavedOffline => _newCaseResult.SavedOffline;
        public string FormTitle => _form.title;
    }
}
