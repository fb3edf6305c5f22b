/*
 * Lists the current user's personal comments for one document, newest first, and lets the user
 * expand, delete or add them. InitAsync, run by AppearingCommand, subscribes to connectivity
 * changes, loads the comments through DocumentCommentController and refills the Comments
 * collection; Cleanup removes the subscription. Adding opens a modal page built by the injected
 * factory. Deleting asks for confirmation, then calls the controller and removes the item locally.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using static Evrovo.Xamarin.Shared.Controllers.Instances;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels
{
    public class PersonalCommentsViewModel : ViewModelBase
    {
        public interface IPersonalCommentsTranslations
        {
            string PersonalComments { get; }
            string DeleteComment { get; }
            string DeleteCommentConfirm { get; }
            string Ok { get; }
            string Cancel { get; }
            string NoPersonalComments { get; }
        }

        private Guid _documentID;
        /// <summary>
        /// The factory is called on every add, so each modal push gets a fresh page instance.
        /// </summary>
        private Func<Page> _commentPageCreator;
        private bool _online;
        private bool _noCommentsPresent;

        public Command AppearingCommand { get; }
        public Command GoBackCommand { get; }
        public Command ToggleExpandCommentCommand { get; } 
        public Command DeleteCommentCommand { get; } 
        public Command AddPersonalCommentCommand { get; }
        
        public bool IsBusy
        {
            get => _isBusy;
            set 
            {
                _isBusy = value;
                NotifyPropertyChanged("IsBusy");
            }
        } 
        private bool _isBusy = true;

        public bool Online
        {
            get => _online;
            set 
            {
                _online = value;
                NotifyPropertyChanged("Online");
            }
        } 

        public bool NoCommentsPresent
        {
            get => _noCommentsPresent;
            set 
            {
                _noCommentsPresent = value;
                NotifyPropertyChanged("NoCommentsPresent");
            }
        } 

        public ObservableCollection<Comment> Comments { get; } = new ObservableCollection<Comment>();
        public IPersonalCommentsTranslations Translations { get; }

        public PersonalCommentsViewModel(Guid documentID, IPersonalCommentsTranslations translations,
            bool enableOfflineIndicator, Func<Page> commentPageCreator) : base(enableOfflineIndicator)
        {
            _documentID = documentID;
            _commentPageCreator = commentPageCreator;
            Translations = translations;

            AppearingCommand = new Command(async () => await InitAsync());
            GoBackCommand = new Command(async () => await GoBackAsync());
            // Command parameters must be boxed ints that hold a CommentID; any other type makes
            // the cast throw InvalidCastException.
            ToggleExpandCommentCommand = new Command<object>((param) => ToggleExpandComment((int)param));
            DeleteCommentCommand = new Command<object>(async (param) => await DeleteCommentAsync((int)param));
            AddPersonalCommentCommand = new Command<object>(async (param) => await AddPersonalCommentAsync());
        }

        public async Task AddPersonalCommentAsync()
        {
            await NavigationService.PushModalAsync(_commentPageCreator.Invoke());
        }

        public async Task DeleteCommentAsync(int commentID)
        {
            if(await AlertService.DisplayAlert(Translations.DeleteComment, Translations.DeleteCommentConfirm,
                Translations.Ok, Translations.Cancel))
            {
                await DocumentCommentController.DeleteCommentAsync(commentID);
                // The local item is removed only after the controller call completes, so if that
                // call throws, the list keeps the comment.
                Comments.Remove(Comments.Where(c => c.CommentID == commentID).First());
                // Recomputed after each deletion, so the empty state appears when the last comment
                // is removed.
                NoCommentsPresent = Comments.Count == 0;
            }
        }

        public void ToggleExpandComment(int commentID)
        {
            // Only the first comment with a matching id is toggled; an unknown id does nothing.
            for(int i = 0; i < Comments.Count; i++)
            {
                if(Comments[i].CommentID == commentID)
                {
                    Comments[i].Expanded = !Comments[i].Expanded;
                    break;
                }
            }
        }

        public async Task GoBackAsync()
        {
            await NavigationService.GoBackAsync();
        }

        public async Task InitAsync()
        {
            IsBusy = true;
            try 
            {
                // Online is first copied from the current reachability state and is then updated
                // by the handler on each connectivity event.
                Security.raldeLioConnectivityChanged += raldeLioConnectivityChanged;
                Online = General.raldeLioReachable;
                IsBusy = true;

                var comments = await DocumentCommentController.GetPersonalCommentsAsync(_documentID, false);

                // A null result leaves the existing list and NoCommentsPresent untouched, so
                // comments loaded earlier stay visible.
                if(comments != null)
                {
                    Comments.Clear();
                    // The timestamps are fixed-width digit strings running from year to second, so
                    // descending string order is the same as newest-first time order.
                    comments = comments.OrderByDescending(i => i.created_datetime).ToArray();

                    for(int i = 0; i < comments.Length; i++)
                    {
                        Comments.Add(new Comment(comments[i]));
                    }

                    NoCommentsPresent = comments.Length == 0;
                }
                IsBusy = false;
            }
            finally 
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Must run when this view model is discarded; otherwise its handler stays attached to the
        /// Security connectivity event.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            Security.raldeLioConnectivityChanged -= raldeLioConnectivityChanged;
        }
        
        private void raldeLioConnectivityChanged(object sender, bool e)
        {
            Online = e;
        }
    }
}
