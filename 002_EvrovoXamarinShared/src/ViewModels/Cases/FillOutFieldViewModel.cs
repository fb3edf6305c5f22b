/*
 * Drives one page of the step-by-step form fill-out flow, where each instance shows the element at
 * _fieldIndex of the shared FormFiller. Moving forward pushes a new FillOutField page for the next
 * element, and moving back inserts the previous element's page if it is missing. Field values are
 * read from FormFiller at construction, and each navigation step saves a draft. IsBusy gates most
 * commands through CanExecute, and the MobileForm setter re-raises every property derived from the
 * form. On the last element, SendForm submits the saved fields, clears FormFiller and opens
 * ThankYou, while GoBack pops the fill-out pages after a confirmation.
 */
using Evrovo.Xamarin.Shared.Views.Cases;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Evrovo.Xamarin.Shared.Controllers.Cases.Instances;
using System.Collections.Generic;
using Evrovo.Xamarin.Shared.Interfaces;
using System.Linq;
using static Evrovo.Xamarin.Shared.Controllers.Instances;
using Xamarin.Essentials;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases
{
    public partial class FillOutFieldViewModel : ViewModelBase, IShouldHaveiOSSwipeBackGesture, ICustomBack
    {
        /// <summary>
        /// Combines the translation sets used by this flow, so a single translations object can be
        /// handed on to the ThankYou page and to the field controls.
        /// </summary>
        public interface IFilloutFieldTranslations : ThankYouViewModel.IThankYouTranslations, Controls.Cases.FormElement.IFormElementTranslations, AnnotatePhotoViewModel.IAnnotatePhotoTranslations, IScanMethodsTranslations
        {
            string ConfirmCancelForm { get; }
            string PreviousButton { get; }
            string NextButton { get; }
            string SendFormButton { get; }
            string PopupTitle_Explanation { get; }
            string RequiredField { get; }
        }

        /// <summary>
        /// Marks the pages of the fill-out process, so going back or home pops all of them at once.
        /// </summary>
        public interface IPartOfFilloutForm
        {
        }

        private int _formID;
        private int _fieldIndex;
        private IFilloutFieldTranslations _translations;
        private bool _isBusy;
        private bool _sendingForm;
        private DTO.Response.Cases.MobileForm _mobileForm;
        /// <summary>
        /// Starts true so a field that never reports its validity can still advance; field controls
        /// change it through SetFieldValidityCommand.
        /// </summary>
        private bool _fieldValid = true;
        private bool _definitionShowing;
        private DTO.Request.Cases.FieldValue[] _fieldValues;
        private bool _unfilledRequiredField;
        private bool _compactMode;
        private bool _requiredMessageVisible;
        private View _showingPopup;
        private bool _extraButtonShowing;
        private string _extraButtonSource;
        private DTO.Response.Cards.Card _card;
        private Command _extraButtonClickedCommand_Internal;
        private Command _extraButtonClickedCommand;
        /// <summary>
        /// Tells FormFiller.SetForm to resume a draft, and InitAsync clears it after the first use
        /// so a later load does not resume again.
        /// </summary>
        private bool _continueDraft;

        public Command CloseCommand { get; }
        public Command GoToPreviousElementCommand { get; }
        public Command GoToNextElementCommand { get; }
        public Command ToggleRequiredMessageCommand { get; }
        public Command ToggleDefinitionCommand { get; }
        public Command SendFormCommand { get; }
        public Command OnDisappearingCommand { get; }
        public Command OnAppearingCommand { get; }
        public Command SetCompactModeCommand { get; }
        public Command ClearCompactModeCommand { get; }
        public Command ShowPopupCommand { get; }
        /// <summary>
        /// The getter returns an internal command that forwards to whatever command was assigned
        /// through the setter; when none is assigned, running it does nothing.
        /// </summary>
        public Command ExtraButtonClickedCommand { get => _extraButtonClickedCommand_Internal; set => _extraButtonClickedCommand = value; }
        public Command SetFieldValidityCommand { get; }

        public IFilloutFieldTranslations Translations
        {
            get => _translations;
            set
            {
                _translations = value;
                NotifyPropertyChanged(nameof(Translations));
            }
        }
        /// <summary>
        /// True while either the definition panel or a popup view supplied by a field is shown; the
        /// DefinitionShowing and ShowingPopup setters raise the change for it.
        /// </summary>
        public bool PopupShowing
        {
            get
            {
                if (DefinitionShowing)
                    return true;

                if (ShowingPopup != null)
                    return true;

                return false;
            }
        }
        /// <summary>
        /// Element is read only when MobileForm is set, but it indexes FormFiller, so FormFiller
        /// must already hold the form.
        /// </summary>
        public bool RequiredField => MobileForm != null && Element.field.required;
        public bool RequiredMessageVisible
        {
            get => _requiredMessageVisible;
            set
            {
                _requiredMessageVisible = value;
                NotifyPropertyChanged(nameof(RequiredMessageVisible));
            }
        }
        public bool CompactMode
        {
            get => _compactMode;
            set
            {
                _compactMode = value;
                NotifyPropertyChanged(nameof(CompactMode));
            }
        }
        public bool UnfilledRequiredField
        {
            get => _unfilledRequiredField;
            set
            {
                if (value == _unfilledRequiredField)
                    return;

                _unfilledRequiredField = value;
                NotifyPropertyChanged(nameof(UnfilledRequiredField));
            }
        }
        /// <summary>
        /// The setter re-checks the required state in non-validating mode, which can only clear
        /// UnfilledRequiredField and never set it, so the error appears only after an attempt to
        /// advance or send.
        /// </summary>
        public DTO.Request.Cases.FieldValue[] FieldValues
        {
            get => _fieldValues;
            set
            {
                _fieldValues = value;
                CheckUnfilledRequiredField(false);
                NotifyPropertyChanged(nameof(FieldValues));
            }
        }
        public bool DefinitionShowing
        {
            get => _definitionShowing;
            set
            {
                _definitionShowing = value;
                NotifyPropertyChanged(nameof(DefinitionShowing));
                NotifyPropertyChanged(nameof(PopupShowing));
            }
        }
        /// <summary>
        /// All properties derived from the form, and the CanExecute of the three form-dependent
        /// commands, are refreshed here because they are computed from MobileForm and FormFiller
        /// rather than stored.
        /// </summary>
        public DTO.Response.Cases.MobileForm MobileForm
        {
            get => _mobileForm;
            set
            {
                _mobileForm = value;
                NotifyPropertyChanged(nameof(MobileForm));
                NotifyPropertyChanged(nameof(Element));
                NotifyPropertyChanged(nameof(IsLastElement));
                NotifyPropertyChanged(nameof(FieldIndex));
                NotifyPropertyChanged(nameof(TotalFieldAmount));
                NotifyPropertyChanged(nameof(Definition));
                NotifyPropertyChanged(nameof(FieldText));
                NotifyPropertyChanged(nameof(FormTitle));
                NotifyPropertyChanged(nameof(RequiredField));
                NotifyPropertyChanged(nameof(ExtraButtonShowing));

                GoToPreviousElementCommand.ChangeCanExecute();
                GoToNextElementCommand.ChangeCanExecute();
                SendFormCommand.ChangeCanExecute();
            }
        }
        /// <summary>
        /// Wraps a non-blank field definition in a minimal HTML page with a fixed viewport and the
        /// system font; a blank or missing definition gives null.
        /// </summary>
        public string Definition
        {
            get
            {
                string definition = Element?.field.definition;
                if (!string.IsNullOrWhiteSpace(definition))
                {
                    return "<html><head>" +
                            "<meta name=\"viewport\" content=\"user-scalable=no, width=device-width, initial-scale=1\">" +
                            "<style>* {font-family:-apple-system;}</style>" +
                            $"</head><body>{definition}</body></html>";
                }

                return null;
            }
        }
        public string FieldText => Element?.text;
        /// <summary>
        /// Elements are taken from FormFiller rather than MobileForm, indexed by _fieldIndex, so an
        /// index outside that array throws.
        /// </summary>
        public DTO.Response.Cases.MobileFormElement Element
        {
            get
            {
                if (MobileForm != null)
                    return FormFiller.Elements[_fieldIndex];

                return null;
            }
        }
        public bool IsFirstElement => _fieldIndex == 0;
        /// <summary>
        /// When Elements is null the nullable comparison is false; with 5 elements and _fieldIndex
        /// 4, 5 - 1 == 4 gives true.
        /// </summary>
        public bool IsLastElement => FormFiller.Elements?.Length - 1 == _fieldIndex;
        /// <summary>
        /// One-based position for display, which is also the value passed to
        /// FormFiller.SaveDraftCase.
        /// </summary>
        public int FieldIndex => _fieldIndex + 1;
        /// <summary>
        /// Returns -1 when no form is loaded, which is the id the constructor passes to
        /// GetFieldValues when only a form id was given.
        /// </summary>
        public int FieldID
        {
            get
            {
                if (MobileForm != null)
                    return Element.field.field_id;

                return -1;
            }
        }
        public int TotalFieldAmount
        {
            get
            {
                if (MobileForm != null)
                    return FormFiller.Elements.Length;

                return 0;
            }
        }
        /// <summary>
        /// Each change re-evaluates CanExecute on the gated commands, so their buttons turn off
        /// while an operation runs.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                NotifyPropertyChanged(nameof(IsBusy));
                CloseCommand.ChangeCanExecute();
                GoToPreviousElementCommand.ChangeCanExecute();
                GoToNextElementCommand.ChangeCanExecute();
                ToggleRequiredMessageCommand.ChangeCanExecute();
                ToggleDefinitionCommand.ChangeCanExecute();
                SendFormCommand.ChangeCanExecute();
            }
        }
        public bool SendingForm
        {
            get => _sendingForm;
            set
            {
                _sendingForm = value;
                NotifyPropertyChanged(nameof(SendingForm));
            }
        }
        /// <summary>
        /// Swipe-back is offered on every page except the first.
        /// </summary>
        public bool EnableGesture => _fieldIndex > 0;

        public string FormTitle
        {
            get
            {
                if (MobileForm != null)
                    return MobileForm.title;

                return "";
            }
            // The title is the loaded form's, so assigning sets the form's title.
            set { MobileForm.title = value; NotifyPropertyChanged(nameof(FormTitle)); }
        }

        public View ShowingPopup
        {
            get
            {
                return _showingPopup;
            }

            set
            {
                _showingPopup = value;

                NotifyPropertyChanged(nameof(ShowingPopup));
                NotifyPropertyChanged(nameof(PopupShowing));
            }
        }

        public bool ExtraButtonShowing
        {
            get => _extraButtonShowing;
            set
            {
                _extraButtonShowing = value;
                NotifyPropertyChanged(nameof(ExtraButtonShowing));
            }
        }
        public string ExtraButtonSource
        {
            get => _extraButtonSource;
            set
            {
                _extraButtonSource = value;
                NotifyPropertyChanged(nameof(ExtraButtonSource));
            }
        }
        public bool FieldValid
        {
            get => _fieldValid;
            set
            {
                _fieldValid = value;
                NotifyPropertyChanged(nameof(FieldValid));
            }
        }

        /// <summary>
        /// Each public overload passes either a form id, with the form fetched later in InitAsync,
        /// or an already loaded form; translations, card and the draft flag default to null and
        /// false.
        /// </summary>
        public FillOutFieldViewModel(int formID, int fieldIndex) : this(null, formID, fieldIndex) { }
        public FillOutFieldViewModel(DTO.Response.Cases.MobileForm form, int fieldIndex) : this(null, form, fieldIndex) { }
        public FillOutFieldViewModel(IFilloutFieldTranslations translations, int formID, int fieldIndex) : this(translations, formID, null, fieldIndex, null, false) { }
        public FillOutFieldViewModel(IFilloutFieldTranslations translations, DTO.Response.Cases.MobileForm form, int fieldIndex) : this(translations, -1, form, fieldIndex, null, false) { }
        public FillOutFieldViewModel(IFilloutFieldTranslations translations, int formID, int fieldIndex, DTO.Response.Cards.Card card, bool continueDraft) : this(translations, formID, null, fieldIndex, card, continueDraft) { }
        public FillOutFieldViewModel(IFilloutFieldTranslations translations, DTO.Response.Cases.MobileForm form, int fieldIndex, DTO.Response.Cards.Card card, bool continueDraft) : this(translations, -1, form, fieldIndex, card, continueDraft) { }

        /// <summary>
        /// The commands are created before MobileForm is assigned because its setter calls
        /// ChangeCanExecute on them.
        /// </summary>
        private FillOutFieldViewModel(IFilloutFieldTranslations translations, int formID, DTO.Response.Cases.MobileForm form, int fieldIndex, DTO.Response.Cards.Card card, bool continueDraft)
        {
            _translations = translations;
            CloseCommand = new Command(
                async () => await GoBack(true),
                () => !IsBusy);

            GoToPreviousElementCommand = new Command(
                async () => await GoToPreviousElement(),
                () => !IsBusy && MobileForm != null);

            GoToNextElementCommand = new Command(
                async () => await GoToNextElement(),
                () => !IsBusy && MobileForm != null);
            ToggleRequiredMessageCommand = new Command(
                ShowRequiredMessage,
                () => !IsBusy);
            ToggleDefinitionCommand = new Command(
                ToggleDefinition,
                () => !IsBusy);
            SendFormCommand = new Command(
                async () => await SendForm(),
                () => !IsBusy && MobileForm != null);
            OnDisappearingCommand = new Command(Disappearing);
            OnAppearingCommand = new Command(async () => await InitAsync());
            SetCompactModeCommand = new Command(() => SetCompactMode(true));
            ClearCompactModeCommand = new Command(() => SetCompactMode(false));
            ShowPopupCommand = new Command((view) => ShowPopup((View)view));
            SetFieldValidityCommand = new Command((param) => SetFieldValidity((bool)param));
			_extraButtonClickedCommand_Internal = new Command((param) => _extraButtonClickedCommand?.Execute(param));

            _card = card;
            // When a form is given, its form_id is used; otherwise the passed id is kept, and
            // InitAsync uses it to fetch the form.
            _formID = form == null ? formID : form.form_id;
            MobileForm = form;
            _fieldIndex = fieldIndex;

            // The subscription is removed only in Cleanup, so Cleanup must run before FormFiller
            // stops referencing this instance.
            FormFiller.ConditionsUpdated += ConditionsUpdated;

            // Without a form, FieldID is -1 here; InitAsync reloads the values for the correct
            // field after fetching the form.
            FieldValues = FormFiller.GetFieldValues(FieldID);
            _continueDraft = continueDraft;

        }
        private void SetFieldValidity(bool valid)
        {
            FieldValid = valid;
        }

        private void Disappearing()
        {
            //Nothing yet
        }

        /// <summary>
        /// Navigation in this class saves a draft but does not call this method, so callers must
        /// store the values themselves.
        /// </summary>
        public void SaveFieldValues()
        {
            FormFiller.SetFieldValue(FieldID, FieldValues, true);
        }
        public void SetCompactMode(bool compactMode)
        {
            CompactMode = compactMode;
        }
        public void ShowPopup(View popup)
        {
            ShowingPopup = popup;
        }
        public void ShowRequiredMessage()
        {
            RequiredMessageVisible = true;
        }
        public void ToggleDefinition()
        {
            DefinitionShowing = !DefinitionShowing;
        }

		/// <summary>
		/// close is true from the close button and false from the ICustomBack route; a non-close
		/// back on any page except the first returns null without doing anything.
		/// </summary>
		public async Task<Page[]> GoBack(bool close)
        {
            if (!close && _fieldIndex != 0)
                return null;

            try
            {
                // The confirmation is skipped only on the first page when neither this field nor
                // any other field holds values; otherwise the user must confirm cancelling.
                bool popToInbox = _fieldIndex == 0 && (FieldValues == null || FieldValues.Length == 0) && !FormFiller.HasFieldValues;
                if (!popToInbox)
                    popToInbox = await AlertService.DisplayAlert(_translations.Cancel, _translations.ConfirmCancelForm, _translations.Yes, _translations.No);

                if (popToInbox)
                {
                    // The form is cleared before popping so its values do not carry over into a
                    // later fill-out.
                    FormFiller.ClearForm();

                    int pops = 0;
                    // Counts consecutive IPartOfFilloutForm pages from the top of the stack
                    // downward, stops at the first other page and never counts index 0; for
                    // example, three fill-out pages above a root page give 3 pops.
                    for (int i = NavigationService.NavigationStack.Count - 1; i > 0; i--)
                    {
                        object obj = NavigationService.NavigationStack[i];
                        if (obj is IPartOfFilloutForm)
                            pops++;
                        else
                            break;
                    }
                    return await NavigationService.PopMultipleAsync(pops);
                }
            }
            catch (Exception e)
            {
                // The failure is reported along with which dependencies were null, then swallowed,
                // so the method falls through and returns an empty array.
                AppCenter.TrackError(e, new Dictionary<string, string>
                {
                    { "Type", "FillOutFieldViewModel" },
                    { "NavigationIsNull", NavigationService == null ? "true" : "false"},
                    { "NavigationStackIsNull", NavigationService == null || NavigationService.NavigationStack == null ? "true" : "false"},
                    { "AlertServiceIsNull", AlertService == null ? "true" : "false"},
                    { "TranslationsIsNull", _translations == null ? "true" : "false" }
                });
            }
            finally
            {
                // IsBusy is reset on every path, including a declined confirmation and an error.
                IsBusy = false;
            }

            // Reached when the user declines to cancel or when an error was caught, so an empty
            // array means no page was popped.
            return new Page[] { };
        }

        async Task<Page[]> ICustomBack.GoBackAsync()
        {
            return await GoBack(false);
        }

        public async Task GoToPreviousElement()
        {
            // The draft is saved under the one-based FieldIndex before leaving, whether or not a
            // previous page already exists.
            FormFiller.SaveDraftCase(FieldIndex);

            // If the page below is not a FillOutField, the previous field's page is inserted under
            // the current one so going back lands on field _fieldIndex - 1; on the first field the
            // check short-circuits before indexing the stack.
            if (_fieldIndex != 0 && !(NavigationService.NavigationStack[NavigationService.NavigationStack.Count - 2] is FillOutField))
            {
                var arguments = new Dictionary<string, object>();
                arguments.Add("Form", _mobileForm);
                arguments.Add("FieldIndex", _fieldIndex - 1);
                arguments.Add("Translations", Translations);
                NavigationService.InsertPageBeforeCurrentPage(typeof(FillOutField), arguments);
            }

            await NavigationService.GoBackAsync();
        }

        public async Task GoToNextElement()
        {
            // This check also covers direct calls, since CanExecute only applies to command
            // invocation.
            if (!IsBusy)
            {
                try
                {
                    // Nothing happens on the last element or while the field reports itself
                    // invalid; on the last element SendForm is used instead.
                    if (!IsLastElement && FieldValid)
                    {
                        IsBusy = true;

                        // In validating mode UnfilledRequiredField can be set, unlike the check
                        // made by the FieldValues setter.
                        CheckUnfilledRequiredField(true);

                        if (!UnfilledRequiredField)
                        {
                            FormFiller.SaveDraftCase(FieldIndex);
                            var arguments = new Dictionary<string, object>();
                            arguments.Add("Translations", Translations);
                            arguments.Add("Form", MobileForm);
                            arguments.Add("FieldIndex", _fieldIndex + 1);
                            await NavigationService.PushAsync(typeof(FillOutField), arguments);
                        }
                        else
                        {
                            RequiredMessageVisible = true;
                        }
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// With validating true the flag is recomputed and set when the field is required but has
        /// no values; with false it is only cleared, when the field is optional or has values, so
        /// an existing error stays in place otherwise.
        /// </summary>
        private void CheckUnfilledRequiredField(bool validating)
        {
            if (validating)
            {
                UnfilledRequiredField = false;
                if (RequiredField && (FieldValues == null || FieldValues.Length == 0))
                {
                    UnfilledRequiredField = true;
                    return;
                }
            }
            else if (!RequiredField || (FieldValues != null && FieldValues.Length != 0))
                UnfilledRequiredField = false;
        }

        public async Task SendForm()
        {
            try
            {
                // Thrown before IsBusy is set; the finally block still resets IsBusy and
                // SendingForm, and the exception reaches the caller.
                if (!IsLastElement)
                    throw new InvalidOperationException("Can only send form from the last element");

                if (FieldValid)
                {
                    IsBusy = true;
                    SendingForm = true;

                    CheckUnfilledRequiredField(true);
                    bool maintenanceMode = false;
                    // The maintenance setting is fetched only when the feature is enabled, and
                    // only the exact string "true" turns it on.
                    if (General.IsFeatureEnabled(General.Features.MaintenanceMode))
                        maintenanceMode = await SettingController.GetSetting("maintenance_mode") == "true";

                    if (!UnfilledRequiredField)
                    {
                        // GetSavedFields collects fields from FormFiller rather than only this
                        // page's values; if NewCaseAsync throws, the form is not cleared and the
                        // exception propagates.
                        var caseSaveResult = await CaseController.NewCaseAsync(_formID, FormFiller.GetSavedFields(true), maintenanceMode, true, false);

                        FormFiller.ClearForm();

                        var arguments = new Dictionary<string, object>();
                        arguments["Form"] = MobileForm;
                        arguments["CaseSaveResult"] = caseSaveResult;
                        arguments["Translations"] = Translations;
                        await NavigationService.PushAsync(typeof(ThankYou), arguments);
                    }
                    else
                    {
                        RequiredMessageVisible = true;
                    }
                }
            }
            finally
            {
                IsBusy = false;
                SendingForm = false;
            }
        }

        /// <summary>
        /// Runs on every appearance but only does work when no form was supplied. It fetches the
        /// form by _formID and loads it into FormFiller, then reads this field's values before
        /// setting MobileForm, so the setter's notifications see the loaded elements.
        /// </summary>
        public async Task InitAsync()
        {
            try
            {
                IsBusy = true;
                if (MobileForm == null)
                {
                    //We are not supposed to have gotten here without a form present,
                    //but if we have a form id we could attempt to fetch it again.
                    var form = await MobileFormController.GetMobileForm(_formID);

                    if (form != null)
                    {
                        FormFiller.SetForm(form, _card, _continueDraft);
                        _continueDraft = false;

                        FieldValues = FormFiller.GetFieldValues(FormFiller.Elements[_fieldIndex].field.field_id);
                        MobileForm = form;
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Condition changes can alter which elements exist, so the element count and the
        /// last-element state are re-raised; the int argument is not used.
        /// </summary>
        private void ConditionsUpdated(object sender, int e)
        {
            NotifyPropertyChanged(nameof(IsLastElement));
            NotifyPropertyChanged(nameof(TotalFieldAmount));
        }

        /// <summary>
        /// Unsubscribes from FormFiller so the shared controller no longer references this
        /// instance.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            FormFiller.ConditionsUpdated -= ConditionsUpdated;
        }
    }
}
