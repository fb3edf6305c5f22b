// Stand-in for Xamarin.Essentials.SecureStorage (package Xamarin.Essentials, whose netstandard assembly only throws):
// values kept in securestorage.json in the phone's data folder, which only the app reads.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly FileStore Store = new FileStore("securestorage.json");

        /// <summary>
        /// Null when nothing is stored under the key.
        /// </summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static void RemoveAll() => Store.Clear();
    }
}
