/*
 * Backs a time-of-day form field whose answer is an optional TimeSpan. Setting Answer writes the
 * value into the form element's field values, sets IsAnswerPicked to match whether a time is
 * present, and notifies bindings. ClearAnswer goes through the same setter. The constructor picks
 * the initial answer from the stored value or the field default.
 */
using System;
using System.Globalization;
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Request.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes
{
	public class FieldType_TimeViewModel : FieldTypeViewModelBase
	{
		public Command ClearAnswerCommand { get; }

		private MobileFormElement _element;
		public MobileFormElement Element
		{
			get => _element;
			set { _element = value; NotifyPropertyChanged(nameof(Element)); }
		}

		private FormElement _formElement;
		public FormElement FormElement
		{
			get => _formElement;
			set => _formElement = value;
		}

		private TimeSpan? _answer;
		public TimeSpan? Answer
		{
			get => _answer;
			set { _answer = value; SetFieldValue();
				if (!Answer.HasValue)
				{
					IsAnswerPicked = false;
				}
				else
				{
					IsAnswerPicked = true;
				}
				NotifyPropertyChanged(nameof(Answer)); }
		}

		private bool _isAnswerPicked = false;
		public bool IsAnswerPicked
		{
			get
			{
				return _isAnswerPicked;
			}
			set
			{
				_isAnswerPicked = value;
				NotifyPropertyChanged(nameof(IsAnswerPicked));
			}
		}

		public FieldType_TimeViewModel(MobileFormElement element, FormElement formElement) : base(formElement)
		{
			if (element.element_type != ElementType.field)
			{
				throw new InvalidOperationException("Element was not a field");
			}
			if (element.field.type != field_type.time)
			{
				throw new InvalidOperationException("Element did not contain a field of type time");
			}

			Element = element;
			FormElement = formElement;

			// Defaults apply only when no field values exist: "2" leaves the time unset and "1"
			// uses the current time of day. An empty stored array also leaves the time unset.
			if (FormElement.FieldValues == null && element.field.default_value == "2")
			{
				// Keep _answer null.
			}
			else if(FormElement.FieldValues == null && element.field.default_value == "1")
			{
				Answer = DateTime.Now.TimeOfDay;
			}
			else if (FormElement.FieldValues != null && FormElement.FieldValues.Length > 0)
			{
				// The first stored value must be a string for the cast.
				Answer = TimeSpan.ParseExact((string)FormElement.FieldValues[0].value, "t", CultureInfo.InvariantCulture);
			}
			ClearAnswerCommand = new Command(ClearAnswer);
		}

		public override System.Threading.Tasks.Task InitAsync()
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}

		public void ClearAnswer()
		{
			Answer = null;
		}

		public void SetFieldValue()
		{
			if (Answer != null)
			{
				// Stored as the invariant short time of today plus the answer, so 14:05:30 is
				// saved as "14:05" and the seconds are dropped.
				FormElement.FieldValues = new FieldValue[] {
					new FieldValue() { id = null, value = DateTime.Today.Add(Answer.Value).ToString("t", CultureInfo.InvariantCulture), description = null }
				};
			}
			else
			{
				FormElement.FieldValues = new FieldValue[] { };
			}
		}
	}
}
