// Stand-in for Xamarin.Essentials.Preferences (package Xamarin.Essentials, whose netstandard assembly only throws):
// string preferences kept in preferences.json in the phone's data folder.
namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly FileStore Store = new FileStore("preferences.json");

        public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;

        /// <summary>
        /// A null value removes the key.
        /// </summary>
        public static void Set(string key, string value) => Store.Set(key, value);
    }
}
