/*
 * Declares a single async completion hook with no arguments.
 */
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.ViewModels.Login
{
    public interface ILoginExecutor
    {
        Task LoginCompleteAsync();
    }
}
