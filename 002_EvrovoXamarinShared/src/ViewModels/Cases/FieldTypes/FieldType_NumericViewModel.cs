/*
 * Backs a numeric form field. User text is filtered, parsed into a decimal answer and clamped to a
 * hard range. The answer is then checked against the field's min, max and integers-only settings
 * and written back into the form element's field values. Text and number stay in step by
 * round-tripping: SetAnswer(decimal) assigns TextAnswer, whose setter reparses the text through
 * SetAnswer(string). Both paths end in AnswerChanged, which stores the value, raises notifications
 * and refreshes the step commands. InitAsync must run first, because TextAnswer ignores
 * assignments until then, and each AnswerValid notification also pushes validity to
 * SetFieldValidityCommand.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Request.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes
{
	public class FieldType_NumericViewModel : FieldTypeViewModelBase
	{
		public Command DecrementValueCommand { get; }
		public Command IncrementValueCommand { get; }
		public Command SetInvalidAnswerStateCommand { get; }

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

		private decimal? _answer;
		public decimal? Answer => _answer;

		/// <summary>
		/// These hard limits apply regardless of the field's own min and max. Parsed input beyond
		/// them is clamped, and the input length cap is taken from MAXVALUE's digit count.
		/// </summary>
		public const decimal MAXVALUE = 100000000000000000000000000m;

		public const decimal MINVALUE = -100000000000000000000000000m;

		bool _initialized = false;
		private string _textAnswer = "";
		private bool _invalidTextInput = false;

		bool _inputRestrictionsEnabled = true;
		bool _invalidAnswerStateEnabled = true;

		public string TextAnswer
		{
			get => _textAnswer;
			set
			{
				// Assignments made before InitAsync are discarded, so neither the text nor the
				// answer changes.
				if (_initialized)
				{
					// Keeps only digits, '.', ',' and '-', drops any '-' not in first position,
					// then truncates to MAXVALUE's digit count (one more with a leading sign);
					// e.g. "-1a2-3,4" becomes "-12-3,4" and then "-123,4".
					value = Regex.Replace(value, @"[^\d\.,-]", "");
					value = Regex.Replace(value, @"(?<!^)-", "");
					value = value.Substring(0, Math.Min(value.Length, value.StartsWith("-") ? MAXVALUE.ToString().Length + 1 : MAXVALUE.ToString().Length));
					_textAnswer = value;
					SetAnswer(value);
					NotifyPropertyChanged(nameof(TextAnswer));
				}
			}
		}

		public bool AnswerValid
		{
			get
			{
				if (_invalidAnswerStateEnabled)
				{
					// Invalid text always fails and an empty answer passes. Otherwise the answer
					// must lie within the inclusive bounds and, when integers are required, have
					// no fraction (2.5 % 1 is 0.5, so it fails).
					return (!_invalidTextInput && (Answer == null || ((MinValue == null || Answer >= MinValue) && (MaxValue == null || Answer <= MaxValue) && (!IntegersOnly || Answer.Value % 1 == 0))));
				}
				else
				{
					return true;
				}
			}
		}

		public bool IntegersOnly
		{
			get
			{
				// A missing only_integers setting counts as false.
				if (Element.field.only_integers.HasValue)
				{
					return Element.field.only_integers.Value;
				}
				else
				{
					return false;
				}
			}
		}

		public decimal? MinValue
		{
			get
			{
				if (_inputRestrictionsEnabled)
				{
					if (Element.field.min_numeric_value != null)
					{
						return Element.field.min_numeric_value.Value;
					}
				}
				return null;
			}
		}

		public decimal? MaxValue
		{
			get
			{
				if (_inputRestrictionsEnabled)
				{
					if (Element.field.max_numeric_value != null)
					{
						return Element.field.max_numeric_value.Value;
					}
				}
				return null;
			}
		}

		public String ErrorMessage
		{
			get
			{
				// Apart from the invalid-text case, the message is chosen from which limits exist
				// and the integers-only setting, not from the current answer. %d0 and %d1 in the
				// template are replaced by the formatted bounds, and with no limits and no integer
				// rule the message is empty.
				if (_invalidTextInput)
				{
					return $"{Translations.NumericError_InvalidTextInput}";
				}
				else if (IntegersOnly)
				{
					if (MinValue != null)
					{
						if (MaxValue != null)
						{
							return $"{Translations.NumericError_IntegerBetween.Replace("%d0", FormatDecimal(MinValue.Value)).Replace("%d1", FormatDecimal(MaxValue.Value))}";
						}
						else
						{
							return $"{Translations.NumericError_IntegerLargerThan.Replace("%d0", FormatDecimal(MinValue.Value))}";
						}
					}
					else
					{
						if (MaxValue != null)
						{
							return $"{Translations.NumericError_IntegerSmallerThan.Replace("%d0", FormatDecimal(MaxValue.Value))}";
						}
						else
						{
							return $"{Translations.NumericError_IntegersOnly}";
						}
					}
				}
				else
				{
					if (MinValue != null)
					{
						if (MaxValue != null)
						{
							return $"{Translations.NumericError_Between.Replace("%d0", FormatDecimal(MinValue.Value)).Replace("%d1", FormatDecimal(MaxValue.Value))}";
						}
						else
						{
							return $"{Translations.NumericError_LargerThan.Replace("%d0", FormatDecimal(MinValue.Value))}";
						}
					}
					else
					{
						if (MaxValue != null)
						{
							return $"{Translations.NumericError_SmallerThan.Replace("%d0", FormatDecimal(MaxValue.Value))}";
						}
						else
						{
							return $"";
						}
					}
				}
			}
		}

		public FieldType_NumericViewModel(MobileFormElement element, FormElement formElement) : base(formElement)
		{
			// Rejects any element that is not a numeric field, so later code can rely on
			// Element.field.
			if (element.element_type != ElementType.field)
			{
				throw new InvalidOperationException("Element was not a field");
			}
			if (element.field.type != field_type.numeric)
			{
				throw new InvalidOperationException("Element did not contain a field of type numeric");
			}

			Element = element;
			FormElement = formElement;

			// Increment stays enabled while there is no answer or no maximum, and otherwise only
			// while the answer is below the maximum. Decrement mirrors this for the minimum, and
			// AnswerChanged re-queries both.
			IncrementValueCommand = new Command(() => { StepValue(true); }, () => { return Answer != null && MaxValue != null ? Answer < MaxValue : true; });
			DecrementValueCommand = new Command(() => { StepValue(false); }, () => { return Answer != null && MinValue != null ? Answer > MinValue : true; });
			SetInvalidAnswerStateCommand = new Command((param) => { SetInvalidAnswerState((bool)param); });
		}

		public override System.Threading.Tasks.Task InitAsync()
		{
			// Set first, because the TextAnswer assignments below would otherwise be ignored.
			_initialized = true;

			if (FormElement.FieldValues != null && FormElement.FieldValues.Length > 0)
			{
				// A stored value takes precedence over the field default. It must be a boxed
				// decimal for the cast, and it is formatted and then sent through the same text
				// path as user input.
				TextAnswer = FormatDecimal((decimal)FormElement.FieldValues[0].value);
			}
			else if (!string.IsNullOrWhiteSpace(Element.field.default_value))
			{
				TextAnswer = Element.field.default_value;
			}
			return System.Threading.Tasks.Task.CompletedTask;
		}

		private void SetInvalidAnswerState(bool enabled)
		{
			// While disabled, AnswerValid reports true for any input; notifying it also forwards
			// the new validity.
			_invalidAnswerStateEnabled = enabled;
			NotifyPropertyChanged(nameof(AnswerValid));
		}

		public void StepValue(bool increment)
		{
			// Does nothing while the text cannot be parsed, leaving the typed text for the user to
			// correct.
			if (!_invalidTextInput)
			{
				if (_answer != null)
				{
					if (increment)
					{
						// Only the hard range is checked here; the field's own min and max are
						// checked only by the commands' can-execute delegates.
						if (_answer < MAXVALUE)
						{
							SetAnswer(_answer.Value + 1);
						}
					}
					else
					{
						if (_answer > MINVALUE)
						{
							SetAnswer(_answer.Value - 1);
						}
					}
				}
				else
				{
					if (increment)
					{
						// With no answer yet, increment starts at the larger of the minimum and 1
						// (minimum 5 gives 5, minimum -3 gives 1), and decrement starts at 0.
						SetAnswer(MinValue != null ? Math.Max(MinValue.Value, 1) : 1);
					}
					else
					{
						SetAnswer(0m);
					}
				}

				AnswerChanged();
			}
		}

		private void SetAnswer(String text)
		{
			if (!String.IsNullOrWhiteSpace(text))
			{
				decimal number;
				// Commas become dots and the text is parsed with the invariant culture, so "3,5"
				// and "3.5" both give 3.5.
				if (decimal.TryParse(text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
				{
					// An out-of-range value is clamped and pushed back through TextAnswer, which
					// reparses it and completes the update, so this call returns without its own
					// AnswerChanged.
					if (number > MAXVALUE || number < MINVALUE)
					{
						if (number > MAXVALUE)
						{
							number = MAXVALUE;
						}
						if (number < MINVALUE)
						{
							number = MINVALUE;
						}
						TextAnswer = FormatDecimal(number);
						return;
					}
					else
					{
						_answer = number;
						_invalidTextInput = false;
					}
				}
				else
				{
					// Unparseable text such as "-" or "1.2.3" clears the answer and flags the
					// input invalid, while blank text below clears it without an error.
					_answer = null;
					_invalidTextInput = true;
				}
			}
			else
			{
				_answer = null;
				_invalidTextInput = false;
			}
			AnswerChanged();
		}

		private void AnswerChanged()
		{
			// Writes the field values before notifying, then refreshes both step commands because
			// their enabled state depends on the answer.
			SetFieldValue();

			NotifyPropertyChanged(nameof(Answer));
			NotifyPropertyChanged("IntegerValue");
			NotifyPropertyChanged(nameof(AnswerValid));
			NotifyPropertyChanged(nameof(ErrorMessage));

			IncrementValueCommand.ChangeCanExecute();
			DecrementValueCommand.ChangeCanExecute();
		}

		private void SetAnswer(decimal number)
		{
			// Sets the text from the number so the two agree; the TextAnswer setter reparses it
			// and already runs AnswerChanged once before the call below.
			_answer = number;
			if (_answer != null)
			{
				TextAnswer = FormatDecimal(_answer.Value);
			}
			else
			{
				TextAnswer = "";
			}
			AnswerChanged();
		}

		public String FormatDecimal(decimal input)
		{
			// Whole numbers use "0.#", so 5.00m becomes "5". Other values use "G", which keeps the
			// decimal's scale, so 2.50m stays "2.50". Both are formatted in the app culture.
			if (input % 1 == 0)
			{
				return input.ToString("0.#", General.AppCulture);
			}
			else
			{
				return input.ToString("G", General.AppCulture);
			}
		}

		public void SetFieldValue()
		{
			if (Answer != null)
			{
				// The answer is saved as a single value; no answer saves an empty array rather
				// than null.
				FormElement.FieldValues = new FieldValue[] {
					new FieldValue() { id = null, value = Answer.Value, description = null }
				};
			}
			else
			{
				FormElement.FieldValues = new FieldValue[] { };
			}
		}

		protected override void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
		{
			base.NotifyPropertyChanged(name);
			// Every AnswerValid notification also sends the current validity through
			// SetFieldValidityCommand.
			if (name == nameof(AnswerValid))
			{
				SetFieldValidityCommand.Execute(AnswerValid);
			}
		}
	}
}
