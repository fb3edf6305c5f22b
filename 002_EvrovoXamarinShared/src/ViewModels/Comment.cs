/*
 * Holds one comment as a bindable list item: id, text, a display date and the expand flags, each
 * raising PropertyChanged when set. The second constructor converts a response DTO and turns its
 * compact timestamp into a short local date string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Evrovo.Xamarin.Shared.ViewModels
{
    public class Comment : INotifyPropertyChanged
    {
        private int _commentID;
        private string _text;
        private string _createdDateTime;
        private bool _expanded;
        private bool _isExpandable;

        public event PropertyChangedEventHandler? PropertyChanged;
        
        public int CommentID
        {
            get => _commentID;
            set 
            {
                _commentID = value;
                NotifyPropertyChanged("CommentID");
            }
        }

        public string Text
        {
            get => _text;
            set 
            {
                _text = value;
                NotifyPropertyChanged("Text");
            }
        } 

        public bool Expanded
        {
            get => _expanded;
            set 
            {
                _expanded = value;
                NotifyPropertyChanged("Expanded");
            }
        } 

        public bool IsExpandable
        {
            get => _isExpandable;
            set 
            {
                _isExpandable = value;
                NotifyPropertyChanged("IsExpandable");
            }
        } 

        public string CreatedDateTime
        {
            get => _createdDateTime;
            set
            {
                _createdDateTime = value;
                NotifyPropertyChanged("CreatedDateTime");
            }
        } 


        /// <summary>
        /// Leaves every field at its default, so Text and CreatedDateTime stay null until they are
        /// set.
        /// </summary>
        public Comment()
        {

        }

        public Comment(Evrovo.Xamarin.Shared.DTO.Response.Comment commentDto)
        {
            CommentID = commentDto.comment_id;
            Text = commentDto.text;

            // The timestamp must be exactly fourteen digits, running from year through second with
            // no separators; any other shape, or null, makes ParseExact throw.
            var userFriendlyDate = DateTime.ParseExact(commentDto.created_datetime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            // ParseExact yields a DateTime of Unspecified kind, which ToLocalTime treats as UTC,
            // so the stored value is read as UTC and shifted to the device's time zone.
            userFriendlyDate = userFriendlyDate.ToLocalTime();
            // "d" is the short date pattern of the app culture, so only the date part is shown and
            // the time of day is dropped.
            CreatedDateTime = userFriendlyDate.ToString("d", General.AppCulture);
        }

        protected virtual void NotifyPropertyChanged([CallerMemberName]string name="")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
