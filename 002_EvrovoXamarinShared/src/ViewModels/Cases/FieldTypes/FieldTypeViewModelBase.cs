/*
 * Base view model for one form field's editor, where each outward command is paired with an
 * internal one. The public getter gives the view the internal command, and the setter stores a
 * command supplied by the host page. Running an internal command first updates this view model's
 * own state, such as CompactMode or PopupShowing, and then forwards to the host's command if one
 * was assigned. This keeps the field and the surrounding fill-out page in step. Subclasses supply
 * InitAsync and may override ExtraButtonClickedCommand.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes
{
    public abstract class FieldTypeViewModelBase : ViewModelBase
    {
        private Command _setCompactModeCommand;
        private Command _setCompactModeCommand_Internal;

        private Command _clearCompactModeCommand;
        private Command _clearCompactModeCommand_Internal;

        private Command _setFieldValidityCommand_Internal;
        private Command _setFieldValidityCommand;

        private Command _goToNextElementCommand_Internal;
        private Command _goToNextElementCommand;

        private Command _showPopupCommand_Internal;
        private Command _showPopupCommand;
        private Command _closePopupCommand_Internal;
        private Command _closePopupCommand;

        private bool _compactMode;
        private bool _popupShowing;
        private bool _extraButtonShowing;
        private string _extraButtonSource;

        private Controls.Cases.FormElement.IFormElementTranslations _translations;

        /// <summary>
        /// Reading these properties returns the internal command built in the constructor, while
        /// writing sets the host command it forwards to, so a getter never returns the value that
        /// was assigned.
        /// </summary>
        public Command SetCompactModeCommand { get => _setCompactModeCommand_Internal; set => _setCompactModeCommand = value; }
        public Command ClearCompactModeCommand { get => _clearCompactModeCommand_Internal; set => _clearCompactModeCommand = value; }
        public Command ShowPopupCommand { get => _showPopupCommand_Internal; set => _showPopupCommand = value; }
        public Command ClosePopupCommand { get => _closePopupCommand_Internal; set => _closePopupCommand = value; }
        public virtual Command ExtraButtonClickedCommand => null;
        public Command SetFieldValidityCommand { get => _setFieldValidityCommand_Internal; set => _setFieldValidityCommand = value; }
        public Command GoToNextElementCommand { get => _goToNextElementCommand_Internal; set => _goToNextElementCommand = value; }
        
        public bool PopupShowing { get => _popupShowing; set { _popupShowing = value; NotifyPropertyChanged(nameof(PopupShowing)); } }
        public bool ExtraButtonShowing { get => _extraButtonShowing; set { _extraButtonShowing = value; NotifyPropertyChanged(nameof(ExtraButtonShowing));} }
        public string ExtraButtonSource { get => _extraButtonSource; set { _extraButtonSource = value; NotifyPropertyChanged(nameof(ExtraButtonSource)); } }

        public bool CompactMode
        {
            get => _compactMode;
            set
            {
                _compactMode = value;
                NotifyPropertyChanged(nameof(CompactMode));
            }
        }
        
        public Controls.Cases.FormElement.IFormElementTranslations Translations
        {
            get => _translations;
            set
            {
                _translations = value;
                NotifyPropertyChanged(nameof(Translations));
            }
        }

        /// <summary>
        /// formElement must not be null, since its Translations are read here; the internal
        /// commands are created first, so the public command getters never return null.
        /// </summary>
        public FieldTypeViewModelBase(Controls.Cases.FormElement formElement)
        {
            _setCompactModeCommand_Internal = new Command(() => SetCompactMode(true));
            _clearCompactModeCommand_Internal = new Command(() => SetCompactMode(false));
            // The parameter must be a View or null, because any other object makes the cast throw
            // when the command runs.
            _showPopupCommand_Internal = new Command((view) =>  ShowPopup((View)view));
            _closePopupCommand_Internal = new Command(() => ClosePopup());
            // The parameter must be a boxed bool, because null or another type makes the unboxing
            // throw.
            _setFieldValidityCommand_Internal = new Command((param) => SetFieldValidity((bool)param));
            _goToNextElementCommand_Internal = new Command(() => GoToNextElement());

            this.Translations = formElement.Translations;
        }

        public abstract Task InitAsync();


        private void GoToNextElement()
        {
            _goToNextElementCommand?.Execute(null);
        }

        /// <summary>
        /// CompactMode is set locally before forwarding, so the field's own bindings update even
        /// when no host command is assigned.
        /// </summary>
        private void SetCompactMode(bool compactMode)
        {
            CompactMode = compactMode;
            if (compactMode)
                _setCompactModeCommand?.Execute(null);
            else
                _clearCompactModeCommand?.Execute(null);
        }
        private void ShowPopup(View popup)
        {
            PopupShowing = true;
            _showPopupCommand?.Execute(popup);
        }
        /// <summary>
        /// Closing is sent through the show-popup host command with null, so a host that stores the
        /// shown popup, as FillOutFieldViewModel.ShowPopup does, clears it.
        /// </summary>
        public void ClosePopup()
        {
            PopupShowing = false;
            _showPopupCommand?.Execute(null);
        }
        private void SetFieldValidity(bool valid)
        {
            _setFieldValidityCommand?.Execute(valid);
        }
    }
}
