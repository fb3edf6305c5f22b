// Stand-in for Xamarin.Essentials.Launcher (package Xamarin.Essentials, whose netstandard assembly only throws): hands
// the address to open to the phone, which reports it through the Opening event.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>
        /// The phone's entry point: raised with each address the app asks the phone to open.
        /// </summary>
        public static event EventHandler<Uri> Opening;

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            Opening?.Invoke(null, uri);
            return Task.CompletedTask;
        }
    }
}
