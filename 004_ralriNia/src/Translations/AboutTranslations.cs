/*
 * Supplies the About screen's texts. Each property of the shared IAboutTranslations interface
 * forwards to the matching AppResources string, which is read again on every get.
 */
namespace ralriNia.Translations
{
    public class AboutTranslations : Evrovo.Xamarin.Shared.ViewModels.AboutViewModel.IAboutTranslations
    {
        public string About => Languages.AppResources.About;

        public string AppVersionTitle => Languages.AppResources.AppVersionTitle;

        public string EvrovoTitle => Languages.AppResources.EvrovoTitle;

        public string EvrovoContent => Languages.AppResources.EvrovoContent;

        public string EvrovoHyperlink => Languages.AppResources.EvrovoHyperlink;

        public string Offline => Languages.AppResources.Offline;
    }
}
