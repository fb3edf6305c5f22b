/*
 * Shows alerts on the application's current main page: one overload has a single dismiss button,
 * the other returns true when the accept button is chosen.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Alerting
{
    public class AlertService : IAlertService
    {
        public async Task DisplayAlert(string title, string message, string cancel)
        {
            await Application.Current.MainPage.DisplayAlert(title, message, cancel);
        }


        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return await Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }
    }
}
