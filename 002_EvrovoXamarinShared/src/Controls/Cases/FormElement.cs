/*
 * Shows one form field by building the field-type view that matches the element's field type and
 * placing it as this view's content. The view is only built once both Element and Translations are
 * set. If Element arrives first, a flag defers the build until SetTranslations runs. After the
 * build, the five command properties are passed to the field view, and they are passed again
 * whenever one of the four watched command properties changes. Translations are likewise passed on
 * when they change. When the binding context is a FillOutFieldViewModel, it receives the field
 * view's extra-button settings, and its FieldValid flag is held false while the field view
 * initializes.
 */
using System;
using System.Runtime.CompilerServices;
using Evrovo.Xamarin.Shared.DTO.Request.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.Views.Cases.FieldTypes;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Controls.Cases
{
    public class FormElement : ContentView
    {
        /// <summary>
        /// Collects every text string the field-type views read, on top of the photo-annotation and
        /// scan-method strings it inherits. One object implementing it is passed to whichever field
        /// view is built.
        /// </summary>
        public interface IFormElementTranslations :
            ViewModels.Cases.AnnotatePhotoViewModel.IAnnotatePhotoTranslations,
            IScanMethodsTranslations
        {
            string HierarchicalList_PopupTitle_SelectedItems { get; }

            string HierarchicalList_PopupTite_Hierarchy { get; }

            string HierarchicalList_RootLevel { get; }

            string Lists_NearbyHeaderText { get; }

            string List_Other { get; }

            string NumericError_InvalidTextInput { get; }

            string NumericError_IntegerBetween { get; }

            string NumericError_IntegerLargerThan { get; }

            string NumericError_IntegerSmallerThan { get; }

            string NumericError_IntegersOnly { get; }

            string NumericError_Between { get; }

            string NumericError_LargerThan { get; }

            string NumericError_SmallerThan { get; }

            string EmailError_InvalidTextInput { get; }

            string Attachment_TakePhotoButtonText { get; }

            string Attachment_PickPhotoButtonText { get; }

            string Attachent_AddPhotoLabelText { get; }

            string Date_DatePlaceholder { get; }

            string Time_TimePlaceholder { get; }

            string Text_QuestionPlaceholder { get; }

            string Delete { get; }

            string Back { get; }

            string AddCardOfTypeText { get; }

            string RemoveCardOfTypeText { get; }

            string SearchInCardFile { get; }

            string SearchTip { get; }

            string SearchNoResult { get; }
        }

        /// <summary>
        /// Has no change callback; changes to Element are handled in the OnPropertyChanged override
        /// below.
        /// </summary>
        public static BindableProperty ElementProperty = BindableProperty.Create(
            nameof(Element),
            typeof(MobileFormElement),
            typeof(FormElement),
            default(MobileFormElement),
            propertyChanged: null
        );

        /// <summary>
        /// Holds the view built by the last successful UpdateElement, so later command and
        /// translation changes can be forwarded to it. It is not cleared when UpdateElement falls
        /// back to an empty layout.
        /// </summary>
        private Views.Cases.FieldTypes.FieldTypeBase _currentFieldType;

        public MobileFormElement Element
        {
            get => (MobileFormElement) GetValue(ElementProperty);
            set => SetValue(ElementProperty, value);
        }

        /// <summary>
        /// Set when Element changes while Translations is still null; SetTranslations consumes it
        /// and runs the deferred build once.
        /// </summary>
        private bool _updateElementAfterSetTranslations;

        public static BindableProperty TranslationsProperty = BindableProperty.Create(
            nameof(Translations),
            typeof(IFormElementTranslations),
            typeof(FormElement),
            default(IFormElementTranslations),
            propertyChanged: null
        );

        public IFormElementTranslations Translations
        {
            get => (IFormElementTranslations)GetValue(TranslationsProperty);
            set => SetValue(TranslationsProperty, value);
        }

        public int RequiredSnackBarOffset
        {
            get => (int) GetValue(RequiredSnackBarOffsetProperty);
            set => SetValue(RequiredSnackBarOffsetProperty, value);
        }

        public static BindableProperty FieldValuesProperty = BindableProperty.Create(
            nameof(FieldValues),
            typeof(FieldValue[]),
            typeof(FormElement),
            default(FieldValue[]),
            BindingMode.TwoWay
        );

        /// <summary>
        /// Two-way bindable, so a bound source sees values written here.
        /// </summary>
        public FieldValue[] FieldValues
        {
            get => (FieldValue[])GetValue(FieldValuesProperty);
            // Only assignments through this property setter reach FormFiller; a value applied
            // straight to FieldValuesProperty does not run this code. Element must be non-null
            // here, because its field id is read.
            set
            {
                SetValue(FieldValuesProperty, value);
                FormFiller.SetFieldValue(Element.field.field_id, value, true);
            }
        }

        /// <summary>
        /// Builds the field view for the current Element. It is called from OnPropertyChanged and
        /// SetTranslations without being awaited, so callers continue before InitAsync completes.
        /// </summary>
        private async void UpdateElement()
        {
            if (General.ExecutionContext == General.ExecutionContextType.UnitTest)return;

            // With no element, the content is replaced by an empty layout and the previous field
            // view is dropped from display.
            if (Element == null)
            {
                Content = new StackLayout();
                return;
            }

            FieldTypeBase fieldTypeBase = null;
            // Types not listed here leave fieldTypeBase null, and the content is then cleared to an
            // empty layout.
            switch (Element.field.type)
            {
                case field_type.text:
                case field_type.formatted_text:
                    fieldTypeBase = new FieldType_Text(Element, this);
                    break;
                case field_type.list:
                case field_type.numeric_list:
                    fieldTypeBase = new FieldType_List(Element, this);
                    break;
                case field_type.hierarchical_list:
                    fieldTypeBase = new FieldType_HierarchicalList(Element, this);
                    break;
                case field_type.attachments:
                    fieldTypeBase = new FieldType_Attachment(Element, this);
                    break;
                case field_type.numeric:
                    fieldTypeBase = new FieldType_Numeric(Element, this);
                    break;
                case field_type.date:
                    fieldTypeBase = new FieldType_Date(Element, this);
                    break;
                case field_type.email_address:
                    fieldTypeBase = new FieldType_Email(Element, this);
                    break;
                case field_type.time:
                    fieldTypeBase = new FieldType_Time(Element, this);
                    break;
                case field_type.webpage:
                    fieldTypeBase = new FieldType_Webpage(Element, this);
                    break;
               case field_type.idata:
                    fieldTypeBase = new FieldType_IData(Element, this);
                    break;
            }

            if (fieldTypeBase == null)
            {
                Content = new StackLayout();
                return;
            }

            // Copied from the field view so the snack-bar offset matches the chosen field type;
            // until this line runs it stays at the property's default.
            RequiredSnackBarOffset = fieldTypeBase.RequiredSnackBarOffset;
            _currentFieldType = fieldTypeBase;

            var fieldTypeViewModelBase =
                _currentFieldType.BindingContext as ViewModels.Cases.FieldTypes.FieldTypeViewModelBase;
            var fillOutFieldViewModel = BindingContext as ViewModels.Cases.FillOutFieldViewModel;

            // The extra button settings are copied only when the field view model shows one.
            // Otherwise the fill-out view model keeps whatever extra button settings it already
            // had.
            if (fieldTypeViewModelBase != null &&
                fillOutFieldViewModel != null && fieldTypeViewModelBase.ExtraButtonShowing)
            {
                fillOutFieldViewModel.ExtraButtonShowing = true;
                fillOutFieldViewModel.ExtraButtonSource = fieldTypeViewModelBase.ExtraButtonSource;
                fillOutFieldViewModel.ExtraButtonClickedCommand = fieldTypeViewModelBase.ExtraButtonClickedCommand;
            }

            // Runs before the view becomes the content, so the field view already holds the
            // current commands when it is shown and initialized.
            SetCommands();

            Content = fieldTypeBase;

            // FieldValid is false for the whole InitAsync call and set back to true afterwards,
            // whatever the field's actual value.
            if (fillOutFieldViewModel != null)
                fillOutFieldViewModel.FieldValid = false;

            
            await fieldTypeBase.InitAsync();

            if (fillOutFieldViewModel != null)
                fillOutFieldViewModel.FieldValid = true;
        }

        public static BindableProperty SetCompactModeCommandProperty = BindableProperty.Create(
            nameof(SetCompactModeCommand),
            typeof(Command),
            typeof(FormElement),
            default(Command),
            propertyChanged: null
        );

        public Command SetCompactModeCommand
        {
            get => (Command) GetValue(SetCompactModeCommandProperty);
            set => SetValue(SetCompactModeCommandProperty, value);
        }

        public static BindableProperty ClearCompactModeCommandProperty = BindableProperty.Create(
            nameof(ClearCompactModeCommand),
            typeof(Command),
            typeof(FormElement),
            default(Command),
            propertyChanged: null
        );

        public Command ClearCompactModeCommand
        {
            get => (Command) GetValue(ClearCompactModeCommandProperty);
            set => SetValue(ClearCompactModeCommandProperty, value);
        }

        public static BindableProperty ShowPopupCommandProperty = BindableProperty.Create(
            nameof(ShowPopupCommand),
            typeof(Command),
            typeof(FormElement),
            default(Command),
            propertyChanged: null
        );

        public Command ShowPopupCommand
        {
            get => (Command) GetValue(ShowPopupCommandProperty);
            set => SetValue(ShowPopupCommandProperty, value);
        }

        public static BindableProperty SetFieldValidityCommandProperty = BindableProperty.Create(
            nameof(SetFieldValidityCommand),
            typeof(Command),
            typeof(FormElement),
            default(Command),
            propertyChanged: null
        );

        public Command SetFieldValidityCommand
        {
            get => (Command)GetValue(SetFieldValidityCommandProperty);
            set => SetValue(SetFieldValidityCommandProperty, value);
        }

        public static BindableProperty GoToNextElementCommandProperty = BindableProperty.Create(
            nameof(SetFieldValidityCommand),
            typeof(Command),
            typeof(FormElement),
            default(Command),
            propertyChanged: null
        );

        public Command GoToNextElementCommand
        {
            get => (Command) GetValue(GoToNextElementCommandProperty);
            set => SetValue(GoToNextElementCommandProperty, value);
        }

        /// <summary>
        /// Passes all five commands to the current field view. A null command is passed on as null.
        /// Nothing happens before a field view exists.
        /// </summary>
        private void SetCommands()
        {
            if (_currentFieldType == null) return;

            _currentFieldType.SetCompactModeCommand = SetCompactModeCommand;
            _currentFieldType.ClearCompactModeCommand = ClearCompactModeCommand;
            _currentFieldType.SetFieldValidityCommand = SetFieldValidityCommand;
            _currentFieldType.GoToNextElementCommand = GoToNextElementCommand;
            _currentFieldType.ShowPopupCommand = ShowPopupCommand;
        }

        /// <summary>
        /// Forwards the new translations to the existing field view. Then, if a build was deferred
        /// because Element arrived first, it clears the flag and runs that build once.
        /// </summary>
        private void SetTranslations()
        {
            if (_currentFieldType != null)
                _currentFieldType.Translations = Translations;

            if (Translations != null && _updateElementAfterSetTranslations
            )
            {
                _updateElementAfterSetTranslations = false;
                UpdateElement();
            }
        }

        /// <summary>
        /// Routes property changes. A new Element triggers a build at once if translations exist;
        /// otherwise it only sets the deferral flag. Changes to the four command properties listed
        /// below are re-forwarded to the field view.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Element))
            {
                if (Translations != null)
                    UpdateElement();
                else
                {
                    _updateElementAfterSetTranslations = true;
                }
            }

            if (propertyName == nameof(SetCompactModeCommand) ||
                propertyName == nameof(ClearCompactModeCommand) ||
                propertyName == nameof(SetFieldValidityCommand) ||
                propertyName == nameof(ShowPopupCommand))
                SetCommands();

            if (propertyName == nameof(Translations))
                SetTranslations();
        }

        /// <summary>
        /// Its default value is 0 - 110, which is -110, and it stays at that until UpdateElement
        /// copies the field view's offset.
        /// </summary>
        public static BindableProperty RequiredSnackBarOffsetProperty = BindableProperty.Create(
                                nameof(RequiredSnackBarOffset),
                                typeof(int),
                                typeof(Evrovo.Xamarin.Shared.Views.Cases.FieldTypes.FieldType_Attachment),
                                default(int) - 110,
                                propertyChanged: null
            );
    }
}
