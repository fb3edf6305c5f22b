/*
 * Declares a custom async back action returning an array of pages.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Interfaces
{
    public interface ICustomBack
    {
        Task<Page[]> GoBackAsync();
    }
}
