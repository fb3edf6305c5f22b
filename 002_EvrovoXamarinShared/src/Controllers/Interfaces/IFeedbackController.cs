/*
 * Declares feedback posting with a feedback_type from the request Feedback type, returning an int,
 * plus an address check and a parameterless send.
 */
using System.Threading.Tasks;
using static Evrovo.Xamarin.Shared.DTO.Request.Feedback;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces
{
    /// <summary>
    /// Controller for posting and getting feedback
    /// </summary>
    public interface IFeedbackController : IController
    {
        Task<int> PostFeedback(feedback_type feedbackType, string text, bool suppressErrorMessages = false);
        Task<bool> GetFeedbackAddressFilled();
        Task SendFeedback();
    }
}
