/*
 * Backs a date form field whose answer is stored as one FieldValue with the date in id as year,
 * month and day digits. The constructor seeds Answer from the stored value or from the field's
 * default_value, and each Answer assignment immediately rewrites FieldValues and IsAnswerPicked.
 */
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Request.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes
{
    public class FieldType_DateViewModel: FieldTypeViewModelBase
    {
        #region Fields

        MobileFormElement _element;

        FormElement _formElement;
        DateTime? _answer;
        bool _isAnswerPicked;

        #endregion Fields

        #region Constructors

        public FieldType_DateViewModel(MobileFormElement element, FormElement formElement) : base(formElement)
        {
            // Validation runs before anything is assigned, so a wrong element throws
            // InvalidOperationException and no view model is built.
            if (element.element_type != ElementType.field)
            {
                throw new InvalidOperationException("Element was not a field");
            }

            if (element.field.type != field_type.date)
            {
                throw new InvalidOperationException("Element did not contain a field of type date");
            }

            Element = element;

            FormElement = formElement;

            // With null FieldValues, default "2" leaves Answer null and default "1" prefills
            // today; otherwise the first stored id is parsed and throws FormatException if it does
            // not match the format. An empty array never triggers a default, so a date cleared
            // earlier stays cleared. Assigning Answer here already writes FieldValues back.
            if (!(FormElement.FieldValues == null && Element.field.default_value == "2"))
            {
                if (FormElement.FieldValues == null && Element.field.default_value == "1")
                {
                    Answer = DateTime.Today;
                }
                else if (FormElement.FieldValues != null && FormElement.FieldValues.Length > 0)
                {
                    Answer = DateTime.ParseExact(FormElement.FieldValues[0].id, "yyyyMMdd", CultureInfo.InvariantCulture);
                }
            }

            ClearAnswerCommand = new Command(() => ClearAnswer());
        }

        #endregion Constructors

        #region Methods

        public void ClearAnswer()
        {
            Answer = null;
        }

        /// <summary>
        /// A missing answer writes an empty array rather than null, which keeps the constructor's
        /// default rules from applying again to a cleared field.
        /// </summary>
        public void SetFieldValue()
        {
            if(Answer.HasValue == true)
            {
                FormElement.FieldValues = new FieldValue[]
                {
                    new FieldValue()
                    {
                        // InvariantCulture keeps the digits and calendar independent of device
                        // locale, matching the ParseExact format in the constructor.
                        id = Answer.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                        value = null,
                        description = null
                    }
                };
            }
            else
            {
                FormElement.FieldValues = new FieldValue[] { };
            }
        }

        #endregion Methods

        #region MethodOverrides

        public override Task InitAsync()
        {
            return Task.CompletedTask;
        }

        #endregion MethodOverrides

        #region Properties

        public Command ClearAnswerCommand { get; }

        public MobileFormElement Element
        {
            get => _element;
            set
            {
                _element = value;
                NotifyPropertyChanged(nameof(Element));
            }
        }

        public FormElement FormElement
        {
            get => _formElement;
            set
            {
                _formElement = value;
            }
        }        

        public DateTime? Answer
        {
            get => _answer;
            // FieldValues is updated before any notification, so handlers reading FormElement see
            // the new value; IsAnswerPicked mirrors Answer.HasValue.
            set
            {
                _answer = value;
                SetFieldValue();

                if (Answer.HasValue == false)
                {
                    IsAnswerPicked = false;
                }
                else
                {
                    IsAnswerPicked = true;
                }

                NotifyPropertyChanged(nameof(Answer));
            }
        }

        /// <summary>
        /// Returns false when no element is set or allow_future_dates is null, so future dates are
        /// allowed only when the flag is explicitly true.
        /// </summary>
        public bool AllowFutureDates
        {
            get
            {
                if(_element != null)
                {
                    if (_element.field.allow_future_dates == null)
                    {
                        return false;
                    }

                    return _element.field.allow_future_dates.Value;
                }

                return false;
            }
        }

        public bool IsAnswerPicked
        {
            get => _isAnswerPicked;
            set
            {
                _isAnswerPicked = value;
                NotifyPropertyChanged(nameof(IsAnswerPicked));
            }
        }

        #endregion Properties
    }
}
