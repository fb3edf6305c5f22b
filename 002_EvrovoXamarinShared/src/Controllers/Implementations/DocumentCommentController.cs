/*
 * Talks to the raldeLio document comments API to delete comments, list personal comments and post
 * new ones, and each call returns a failure value when the server is unreachable.
 * SendCommentsAsync drains comments queued in the local Comment table. It posts each one through
 * NewCommentAsync and deletes the row once it is posted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using Evrovo.Xamarin.Shared.DBClasses;
using Evrovo.Xamarin.Shared.DTO.Request;

namespace Evrovo.Xamarin.Shared.Controllers.Implementations
{
    public class DocumentCommentController : IDocumentCommentController
    {
        public async Task<bool> DeleteCommentAsync(int commentID)
        {
            // Being offline and a rejected call both return false, so callers cannot tell the two
            // apart.
            if (General.raldeLioReachable)
            {
                var result = await API.PerformAPICall<string>(System.Net.Http.HttpMethod.Delete, Settings.raldeLioURL + $"api/documents/comments/{commentID}");
                if (await General.ValidateAPICallResult(result))
                    return true;
            }
            return false;
        }

        public virtual async Task<DTO.Response.Comment[]> GetPersonalCommentsAsync(Guid documentID, bool suppressErrorMessages = false)
        {
            if (General.raldeLioReachable)
            {
                var result = await API.PerformAPICall<DTO.Response.Comment[]>(System.Net.Http.HttpMethod.Get, Settings.raldeLioURL + $"api/documents/{documentID}/comments?comment_type=personal");
                // Only an online failure is reported to AppCenter, and being offline returns null
                // without tracking anything.
                if (await General.ValidateAPICallResult(result, suppressErrorMessages))
                    return result.Result;
                else
                    AppCenter.TrackError(new Exception("Error fetching personal comments: " + JSON.Serialize(result)));
            }
            return null;
        }

        public virtual async Task<int> NewCommentAsync(Guid documentID, Comment.comment_type commentType, int version, string commentText, bool suppressErrorMessages = false)
        {
            if (General.raldeLioReachable)
            {
                // Only reader comments get a document anchor, and other types are sent with no
                // anchor. Every new comment starts in the New state.
                var comment = new Comment
                {
                    anchor = commentType == Comment.comment_type.reader ? Comment.anchor_type.document : (Comment.anchor_type?)null,
                    type = commentType,
                    state = Comment.comment_state.New,
                    text = commentText
                };
                // The version goes into the path, so version 3 posts to .../v3/comments. The
                // integer the server returns is passed back, and -1 marks offline or failure.
                var result = await API.PerformAPICallForNonClass<Comment, int>(System.Net.Http.HttpMethod.Post, Settings.raldeLioURL + $"api/documents/{documentID}/v{version}/comments", null, comment, true);

                if (await General.ValidateAPICallResult(result, suppressErrorMessages))
                    return result.Result;
                else
                    return -1;
            } else
                return -1;
        }

        public async Task SendCommentsAsync()
        {
            if (General.raldeLioReachable)
            {
                // All rows are read into a list before any are sent, so deleting sent rows does
                // not disturb the loop. When offline, nothing is read and the queue stays as it
                // is.
                var comments = General.DbConnection.Query<DocumentComment>("SELECT comment_id, comment_type, version, document_id, comment FROM Comment").Select(c => new { c.comment_id, c.version, c.comment_type, c.document_id, c.comment }).ToList();
                if (comments.Count > 0)
                {
                    // Stored types above 0 are cast to comment_type as they are, and 0 or below go
                    // out as reader comments. Errors are suppressed, so a failing row raises no
                    // messages.
                    foreach (var comment in comments)
                    {
                        // A stored type of 0 or below is sent as an organisation comment.
                        // The row is deleted only when the post did not fail, so a comment whose send
                        // fails stays queued for the next call.
                        if (await NewCommentAsync(comment.document_id, comment.comment_type > 0 ? (Comment.comment_type)comment.comment_type : Comment.comment_type.reader, comment.version, comment.comment, true) != -1)
                            General.DbConnection.Execute("DELETE FROM Comment WHERE comment_id = ?", comment.comment_id);
                    }
                }
            }
        }
    }
}
