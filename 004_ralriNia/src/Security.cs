/*
 * Controls navigation to the shared login page. It pushes the page modally, with the app's
 * translations, login executor and background image, only when no modal page is open, so repeated
 * calls from token expiry or logout show one login page. Logout clears the shared session and then
 * opens the login page.
 */
using System;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared;
using ralriNia.Executors;
using ralriNia.Translations;
using Shared = Evrovo.Xamarin.Shared;

namespace ralriNia
{
    public static class Security
    {
        public static async Task GoToLoginAsync(Action callback, bool animate = true)
        {
            if (Shared.General.NavigationService.ModalStack.Count == 0)
            {
                await Shared.General.NavigationService.PushModalAsync(typeof(Shared.Login), new System.Collections.Generic.Dictionary<string, object>
                {
                    {"Translations", new LoginTranslations() },
                    {"Executor", new Executors.Login() },
                    {"BackgroundImage", "Background_Small.png" }
                }, callback, animate);
            }
        }

        public static void GoToLogin()
        {
            GoToLoginAsync(null);
        }

        public static async Task LogoutAsync()
        {
            await Shared.Security.LogoutAsync();

            GoToLogin();
        }

        internal static void OnLoggedOut()
        {
            // One year back is far beyond the 30-minute window in SyncDataAsync, so the next sync
            // also fetches the privacy policy and the logo.
            Settings.LastSyncDateTime = DateTime.Now.AddYears(-1); //terug een jaar aftrekken zodat wordt gesynchroniseerd bij iedere inlog
        }
    }
}
