/*
 * Sends user feedback to the server for the current app and queues it in the local Feedback table
 * when the server is unreachable; SendFeedback later replays that queue. It also checks whether a
 * feedback address is set on the server and caches the answer in Settings for use while offline.
 */
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Controllers.Implementations
{
    class FeedbackController : IFeedbackController
    {
        /// <summary>
        /// Returns 0 when the feedback was sent to the server or stored locally for a later SendFeedback(), -1 when sending failed
        /// </summary>
        /// <returns></returns>
        public async Task<int> PostFeedback(DTO.Request.Feedback.feedback_type feedbackType, string text, bool suppressErrorMessages)
        {
            if (General.raldeLioReachable)
            {
                DTO.Request.Feedback feedback = new DTO.Request.Feedback
                {
                    type = feedbackType,
                    text = text
                };

                // The endpoint is built from General.AppID, so an AppID of "a1" posts to
                // api/apps/a1/Feedback.
                var result = await API.PerformAPICall<DTO.Request.Feedback, string>(HttpMethod.Post, Settings.raldeLioURL + "api/apps/" + General.AppID + "/Feedback", null, feedback);
                if (await General.ValidateAPICallResult<string>(result, suppressErrorMessages: suppressErrorMessages)) { return 0; }
                else { return -1; }                
            }
            else
            {
                DBClasses.Feedback feedback = new DBClasses.Feedback
                {
                    type = feedbackType,
                    text = text
                };
                General.DbConnection.Insert(feedback);

                return 0;
            }
        }

        public async Task<bool> GetFeedbackAddressFilled()
        {
            if (General.raldeLioReachable)
            {
                var result = await API.PerformAPICall<string>(HttpMethod.Get, Settings.raldeLioURL + "api/apps/settings/feedbackaddress");
                if (await General.ValidateAPICallResult<string>(result, suppressErrorMessages: false))
                {
                    // Besides a null result, the literal text "null" also counts as no address;
                    // when validation fails, false is returned and the cached setting is left
                    // unchanged.
                    bool addressFilled = result.Result != null && result.Result != "null";
                    Settings.FeedbackAddressFilled = addressFilled;

                    return addressFilled;
                }
                else
                    return false;
            }
            else
            {
                // Offline, the value cached by the last successful online check is returned.
                return Settings.FeedbackAddressFilled;
            }
        }

        public async Task SendFeedback()
        {
            if (General.raldeLioReachable)
            {
                var databaseFeedback = General.DbConnection.Query<DBClasses.Feedback>("SELECT feedback_id, type, text FROM Feedback")
                        .Select(c => c).ToList();

                if (databaseFeedback.Count > 0)
                {
                    foreach (var dbFeedback in databaseFeedback)
                    {
                        // Replays run with errors suppressed, and a row is deleted only when
                        // PostFeedback does not return -1. If the server has become unreachable,
                        // PostFeedback stores a new copy and returns 0, so the old row is removed
                        // and the feedback stays queued once.
                        if (await PostFeedback(dbFeedback.type, dbFeedback.text, true) != -1)
                        {
                            General.DbConnection.Execute("DELETE FROM Feedback WHERE feedback_id = ?", dbFeedback.feedback_id);
                        }
                    }
                }
            }
        }
    }
}
