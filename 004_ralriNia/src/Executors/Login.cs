/*
 * Finishes a login by closing the topmost modal page on the current main page's navigation stack.
 */
using System;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.ViewModels.Login;
using Xamarin.Forms;

namespace ralriNia.Executors
{
    internal class Login : ILoginExecutor
    {
        public async Task LoginCompleteAsync()
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
