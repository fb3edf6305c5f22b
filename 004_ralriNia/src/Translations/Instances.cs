/*
 * Holds one lazily created AllTranslations shared by every caller.
 */
using Xamarin.Essentials;

namespace ralriNia.Translations
{
    public static class Instances
    {
        private static AllTranslations _allTranslations;
        public static AllTranslations AllTranslations
        {
            get
            {
                // The instance is built on the first read; later reads return it.
                if (_allTranslations == null)
                {
                    _allTranslations = new AllTranslations();
                }
                return _allTranslations;
            }
        }
    }
}
