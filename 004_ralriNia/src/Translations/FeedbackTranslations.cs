/*
 * Implements the interface nested in FeedbackViewModel, imported through using static, with texts
 * from AppResources read on each access. Several property names differ from their resource keys,
 * so a rename on either side must be matched by hand.
 */
using static Evrovo.Xamarin.Shared.ViewModels.FeedbackViewModel;
using ralriNia.Languages;

namespace ralriNia.Translations
{
    internal class FeedbackTranslations : IFeedbackTranslations
    {
        public string SubjectLabel => AppResources.feedback_SubjectLabel;
        /// <summary>
        /// Maps to the FeedbackNoEmailSet key, not a feedback_-prefixed one.
        /// </summary>
        public string NoFeedbackEmailAddressSet => AppResources.FeedbackNoEmailSet;
        public string Question => AppResources.feedback_SubjectQuestion;
        public string Problem => AppResources.feedback_SubjectProblem;
        public string Idea => AppResources.feedback_SubjectIdea;
        public string Remark => AppResources.feedback_SubjectRemark;
        public string FeedbackPlaceholder => AppResources.feedbackTextLabel;
        public string Ok => AppResources.Ok;
        public string FeedbackSentSuccess => AppResources.feedbackSentSuccess;
        /// <summary>
        /// The offline-stored confirmation reads the feedbackSentOffline key.
        /// </summary>
        public string FeedbackStoredOffline => AppResources.feedbackSentOffline;
        public string Offline => AppResources.Offline;
        public string Feedback => AppResources.Feedback;
        public string FeedbackHeader => AppResources.feedback_Header;
        public string FeedbackSubText => AppResources.feedback_SubText;
    }
}
