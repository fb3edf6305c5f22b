/*
 * Drives a feedback form: the user picks a feedback type from translated options, writes text and
 * sends it through the feedback controller. AppearingCommand runs InitAsync, which asks whether a
 * feedback address is configured, and SendFeedbackCommand posts the text. IsBusy starts true, so
 * sending stays disabled until the first InitAsync finishes, and each IsBusy change re-queries the
 * send command's CanExecute. Success is shown through FeedbackSent, and the message that goes with
 * it depends on reachability at the moment it is read.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using static Evrovo.Xamarin.Shared.Controllers.Instances;
using static Evrovo.Xamarin.Shared.DTO.Request.Feedback;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels
{
    public class FeedbackViewModel : ViewModelBase
    {
        public interface IFeedbackTranslations
        {
            string Feedback { get; }
            string SubjectLabel { get; }
            string NoFeedbackEmailAddressSet { get; }
            string Question { get; }
            string Problem { get; }
            string Idea { get; }
            string Remark { get; }
            string FeedbackPlaceholder { get; }
            string Ok { get; }
            string FeedbackSentSuccess { get; }
            string FeedbackStoredOffline { get; }
            string Offline { get; }
            string FeedbackHeader { get; }
            string FeedbackSubText { get; }
        }

        private bool _isBusy = true;

        private bool _feedbackAddressFilled = false;
        private IFeedbackTranslations _translations;
        private ObservableCollection<string> _feedbackOptions;
        private int _selectedFeedbackTypeIndex;
        private string _feedbackText = "";
        private bool _missingFeedbackText;
        private bool _feedbackSent;
        
        public Command AppearingCommand { get; }
        public Command GoBackCommand { get; }
        public Command SendFeedbackCommand { get; }
        
        public bool MissingFeedbackText
        {
            get => _missingFeedbackText;
            set
            {
                _missingFeedbackText = value;
                NotifyPropertyChanged("MissingFeedbackText");
            }
        }

        public string FeedbackText
        {
            get => _feedbackText;
            set
            {
                _feedbackText = value;
                NotifyPropertyChanged("FeedbackText");
            }
        } 

        
        public int SelectedFeedbackTypeIndex
        {
            get => _selectedFeedbackTypeIndex;
            set
            {
                _selectedFeedbackTypeIndex = value;
                NotifyPropertyChanged("SelectedFeedbackTypeIndex");
            }
        } 

        public ObservableCollection<string> FeedbackOptions
        {
            get
            {
                // Built lazily from the current Translations on first read and then cached, so a
                // later Translations change does not rebuild it. The order here fixes the indexes
                // that SendFeedbackAsync maps to feedback types.
                if (_feedbackOptions == null)
                {
                    _feedbackOptions = new ObservableCollection<string>();
                    _feedbackOptions.Add(Translations.Question);
                    _feedbackOptions.Add(Translations.Problem);
                    _feedbackOptions.Add(Translations.Idea);
                    _feedbackOptions.Add(Translations.Remark);
                }
                return _feedbackOptions;
            }
        }
        
        public IFeedbackTranslations Translations
        {
            get => _translations;
            set
            {
                _translations = value;
                NotifyPropertyChanged("Translations");
            }
        }
        
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                // ChangeCanExecute makes bound buttons re-read !IsBusy. This setter therefore
                // needs SendFeedbackCommand to be assigned already, which is why the initial busy
                // state comes from the field initializer and not from this setter.
                SendFeedbackCommand.ChangeCanExecute();
                NotifyPropertyChanged("IsBusy");
            }
        } 

        public bool FeedbackAddressFilled
        {
            get => _feedbackAddressFilled;
            set
            {
                _feedbackAddressFilled = value;
                NotifyPropertyChanged("FeedbackAddressFilled");
            }
        } 

        public string FeedbackSentMessage
        {
            get
            {
                // Computed on every read and never announced through PropertyChanged, so a view
                // gets the success text or the stored-offline text according to reachability at
                // the moment it binds.
                return General.raldeLioReachable
                    ? Translations.FeedbackSentSuccess
                    : Translations.FeedbackStoredOffline;
            }
        } 

        public bool FeedbackSent
        {
            get => _feedbackSent;
            set
            {
                _feedbackSent = value;
                NotifyPropertyChanged("FeedbackSent");
            }
        } 

        public string FeedbackPlaceholder
        {
            // The "%d0" token in the translated placeholder is replaced by the user's friendly
            // name; a placeholder without the token comes back unchanged.
            get => Translations.FeedbackPlaceholder.Replace("%d0", Security.UserFriendlyName);
        } 
        
        public FeedbackViewModel(IFeedbackTranslations translations, bool enableOfflineIndicator) : base(enableOfflineIndicator)
        {
            AppearingCommand = new Command(async () => await InitAsync());
            GoBackCommand = new Command(async () => await GoBackAsync());
            SendFeedbackCommand = new Command(async () => await SendFeedbackAsync(), () => !IsBusy);
            Translations = translations;
        }

        public async Task GoBackAsync()
        {
            await NavigationService.GoBackAsync();
        }
        
        public async Task SendFeedbackAsync()
        {
            // Setting IsBusy first disables the command, so a second tap cannot post the same text
            // while the first request is still pending.
            IsBusy = true;
            try
            {

                // check if feedback empty
                if (String.IsNullOrEmpty(FeedbackText))
                {
                    // Empty or null text only sets the validation flag and returns; the finally
                    // block still clears IsBusy.
                    MissingFeedbackText = true;
                    return;
                }

                // The option index is shifted by one into the enum: index 0 (Question) becomes
                // feedback_type value 1, and index 3 (Remark) becomes 4.
                var sucess = await FeedbackController.PostFeedback((feedback_type)(SelectedFeedbackTypeIndex + 1), FeedbackText, false); 

                // A result of -1 or lower counts as failure and leaves FeedbackSent unchanged;
                // zero or above counts as sent.
                if (sucess > -1)
                {
                    FeedbackSent = true;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task InitAsync()
        {
            IsBusy = true;
            try
            {
                FeedbackAddressFilled = await FeedbackController.GetFeedbackAddressFilled();
            }
            finally
            {
                // Runs even when the controller call throws, so sending is enabled again after a
                // failed lookup.
                IsBusy = false;
            }
        }
        
    }
}
