/*
 * Process-wide holder for the API translations that connectivity alerts read.
 */
namespace Evrovo.Xamarin.Shared
{
    public static class Translations
    {
        public static IApiTranslations ApiTranslations { get; set; }
    } 
}
