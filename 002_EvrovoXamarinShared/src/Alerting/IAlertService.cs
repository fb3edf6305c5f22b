/*
 * Declares alert dialogs; the overload with accept and cancel buttons returns a bool result.
 */
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Alerting
{
    public interface IAlertService
    {
        Task DisplayAlert(string title, string message, string cancel);

        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
    }
}
