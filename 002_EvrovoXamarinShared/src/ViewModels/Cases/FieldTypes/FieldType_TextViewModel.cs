/*
 * Backs text-like form fields: plain text, formatted text, webpage and email address. The
 * constructor loads the answer from stored field values or the field default. Every assignment to
 * Answer writes the value straight back to the form element and raises notifications. Formatted
 * text is held as plain text and converted from and to HTML at those two points. Email answers are
 * checked against a loose pattern, and AnswerValid records the result in a flag that ErrorMessage
 * reads.
 */
using System;
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Request.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes
{
	public class FieldType_TextViewModel : FieldTypeViewModelBase
	{
		public Command CheckCharactersCommand { get; }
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

		public string Text => _element?.text;

		private String _answer = "";
		public String Answer
		{
			get => _answer;
			set
			{
				_answer = value;
				SetFieldValue();

				AnswerChanged();
			}
		}

		public bool CharactersCountShowing
		{
			get
			{
				if (MaxLength != null)
				{
					return true;
				}
				return false;
			}
		}

		public bool EditorShowing
		{
			get
			{
				// The multi-line editor is used when more than one text line is configured;
				// formatted text always counts as two.
				if (TextLines != null && TextLines > 1)
				{
					return true;
				}
				return false;
			}
		}

		// formatted_text is always shown with 2 lines.
		public int? TextLines => (_element?.field.type == field_type.formatted_text) ? 2 : _element?.field.text_lines;

		public int? MaxLength => _element?.field.max_length;

		bool _invalidAnswerStateEnabled = true;
		public bool AnswerValid
		{
			get
			{
				if (_invalidAnswerStateEnabled)
				{
					// Reading validity also updates _invalidEmailInput, so ErrorMessage is current
					// only after AnswerValid has been read; AnswerChanged notifies them in that
					// order. An empty answer is always valid.
					if (string.IsNullOrEmpty(_answer))
					{
						_invalidEmailInput = false;
						return true;
					}
					if (_element?.field.type != field_type.email_address || System.Text.RegularExpressions.Regex.Match(_answer, @".*?@.*\..*", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
					{
						_invalidEmailInput = false;
						return true;
					}
					else
					{
						_invalidEmailInput = true;
						return false;
					}
				}
				else
				{
					_invalidEmailInput = false;
					return true;
				}
			}
		}

		public String ErrorMessage
		{
			get
			{
				if (_invalidEmailInput)
				{
					return $"{Translations.EmailError_InvalidTextInput}";
				}
				else 
				{
					return $"";
				}
			}
		}

		bool _invalidEmailInput = false;

		public FieldType_TextViewModel(MobileFormElement element, FormElement formElement) : base(formElement)
		{
			if (element.element_type != ElementType.field)
			{
				throw new InvalidOperationException("Element was not a field");
			}
			if (element.field.type != field_type.text && element.field.type != field_type.formatted_text && element.field.type != field_type.webpage && element.field.type != field_type.email_address)
			{
				throw new InvalidOperationException("Element did not contain a field of type text/formattedtext/webpage/email");
			}

			Element = element;
			FormElement = formElement;

			// The default applies only when no field values exist at all, so an empty stored array
			// leaves the answer empty. For formatted text, tags are removed and entities decoded
			// so the user edits plain text.
			if (FormElement.FieldValues == null && !string.IsNullOrWhiteSpace(element.field.default_value))
			{
				Answer = Element.field.type == field_type.formatted_text ? System.Net.WebUtility.HtmlDecode(General.RemoveHTMLTags(element.field.default_value)) : element.field.default_value;
			}
			else if (FormElement.FieldValues != null && FormElement.FieldValues.Length > 0)
			{
				Answer = Element.field.type == field_type.formatted_text ? System.Net.WebUtility.HtmlDecode(General.RemoveHTMLTags((string)FormElement.FieldValues[0].value)) : (string)FormElement.FieldValues[0].value;
			}
			CheckCharactersCommand = new Command(CheckCharacters);
			SetInvalidAnswerStateCommand = new Command((param) => { SetInvalidAnswerState((bool)param); });
		}

		/// <summary>
		/// All loading happens in the constructor, so nothing remains to do here.
		/// </summary>
		public override System.Threading.Tasks.Task InitAsync()
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}

		public void SetInvalidAnswerState(bool enabled)
		{
			_invalidAnswerStateEnabled = enabled;
			AnswerChanged();
		}

		public void SetFieldValue()
		{
			if (!string.IsNullOrWhiteSpace(Answer))
			{
				// Blank or whitespace answers are stored as an empty array. Formatted text is
				// HTML-encoded and each newline gains a line break tag, so "a<b\nc" is saved as
				// "a&lt;b<br />\nc".
				FormElement.FieldValues = new FieldValue[] {
					new FieldValue() { id = null, value = Element.field.type == field_type.formatted_text ? System.Net.WebUtility.HtmlEncode(Answer).Replace("\n", "<br />\n") : Answer, description = null }
				};
			}
			else
			{
				FormElement.FieldValues = new FieldValue[] { };
			}
		}

		public void CheckCharacters()
		{
			// Cuts the answer to MaxLength characters; with a limit of 5, "abcdefg" becomes
			// "abcde". Assigning Answer saves and notifies again.
			if (MaxLength != null && Answer.Length > MaxLength)
			{
				Answer = Answer.Substring(0, MaxLength.Value);
			}
		}

		private void AnswerChanged()
		{
			NotifyPropertyChanged(nameof(Answer));
			NotifyPropertyChanged(nameof(AnswerValid));
			NotifyPropertyChanged(nameof(ErrorMessage));
		}

		protected override void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
		{
			base.NotifyPropertyChanged(name);
			// Each AnswerValid notification also forwards validity through
			// SetFieldValidityCommand.
			if (name == nameof(AnswerValid))
			{
				SetFieldValidityCommand.Execute(AnswerValid);
			}
		}
	}
}
