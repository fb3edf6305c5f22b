/*
 * Provides the privacy policy screen's title and its offline text from AppResources.
 */
using static Evrovo.Xamarin.Shared.ViewModels.PrivacyPolicyViewModel;
using ralriNia.Languages;

namespace ralriNia.Translations
{
    internal class PrivacyPolicyTranslations : IPrivacyPolicyTranslations
    {
        public string PrivacyPolicy => AppResources.PrivacyPolicy;
        public string Offline => AppResources.Offline;
    }
}
