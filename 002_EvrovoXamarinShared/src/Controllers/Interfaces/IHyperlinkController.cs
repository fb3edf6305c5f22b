/*
 * Declares fetching a single hyperlink by its Guid, with an optional suppressErrorMessages flag.
 */
using System;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.DTO.Response;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces
{
    public interface IHyperlinkController : IController
    {
        Task<Hyperlink> GetHyperlinkAsync(Guid hyperlinkID, bool suppressErrorMessages = false);
    }
}
