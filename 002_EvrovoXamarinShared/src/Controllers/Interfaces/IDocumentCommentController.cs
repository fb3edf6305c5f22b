/*
 * Declares document comment handling: create, list personal, send and delete. New comments take
 * the request-side comment_type, while listing returns the response-side Comment type.
 */
using System;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.DTO.Response;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces
{
    public interface IDocumentCommentController : IController
    {
        Task<int> NewCommentAsync(Guid documentID, Evrovo.Xamarin.Shared.DTO.Request.Comment.comment_type commentType, int version, string commentText, bool suppressErrorMessages = false);
        Task<Comment[]> GetPersonalCommentsAsync(Guid documentID, bool suppressErrorMessages = false);
        Task SendCommentsAsync();
        Task<bool> DeleteCommentAsync(int commentID);
    }
}
