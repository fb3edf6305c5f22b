/*
 * Shows a nullable time of day as button text and edits it through a hidden TimePicker. The first
 * tap walks up the visual tree, adds the picker to the nearest ancestor that can hold children,
 * and then focuses it on every tap. Focusing loads the picker with the current Time, or with the
 * current clock time when Time is null. Losing focus writes the picker's time back to Time and
 * refreshes the text. The text is the short time in the app culture, or DefaultText while Time is
 * null.
 */
using Evrovo.Standard;
using System;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Controls
{
    public class NullableTimePickerButton : Button
    {
        #region Properties

        private TimePicker _picker = new TimePicker() { IsVisible = false };
        private IViewContainer<View> _parentLayout;

        /// <summary>
        /// The default is read once, when the type is first initialised, so every button starts
        /// with that same time of day and not with its own creation time.
        /// </summary>
        public static readonly BindableProperty TimeProperty = BindableProperty.Create(
   propertyName: "Time",
   returnType: typeof(TimeSpan?),
   declaringType: typeof(NullableTimePickerButton),
   defaultValue: DateTime.Now.TimeOfDay,
   defaultBindingMode: BindingMode.TwoWay);

        public TimeSpan? Time
        {
            get { return (TimeSpan?)GetValue(NullableTimePickerButton.TimeProperty); }
            set { SetValue(NullableTimePickerButton.TimeProperty, value); }
        }

        public static readonly BindableProperty DefaultTextProperty = BindableProperty.Create(
           propertyName: "DefaultText",
           returnType: typeof(string),
           declaringType: typeof(NullableTimePickerButton),
           defaultValue: "",
           defaultBindingMode: BindingMode.TwoWay);

        public string DefaultText
        {
            get { return (string)GetValue(NullableTimePickerButton.DefaultTextProperty); }
            set { SetValue(NullableTimePickerButton.DefaultTextProperty, value); }
        }

        #endregion

        public NullableTimePickerButton()
        {
            _picker.Focused += Picker_Focused;
            _picker.Unfocused += Picker_Unfocused;

            Command = new Command((obj) =>
            {
                // Adding the picker only once keeps later taps from inserting more copies into the
                // layout.
                if (_parentLayout == null)
                {
                    _parentLayout = GetParentLayout(Parent);
                    if (_parentLayout != null)
                    {
                        _parentLayout.Children.Add(_picker);
                    }
                    else
                    {
                        // Reached only when no ancestor implements IViewContainer<View>, so the
                        // button cannot be used directly under, for example, a plain ContentView
                        // chain.
                        throw new InvalidOperationException("The TimePickerButton needs to be inside an Layout type control that can have other children");
                    }
                }

                _picker.Focus();
            });

            UpdateText();
        }

        /// <summary>
        /// Checks the given element first and then each parent in turn, returning null once the
        /// root is passed.
        /// </summary>
        private IViewContainer<View> GetParentLayout(Element ParentView)
        {
            if (ParentView == null)
            {
                return null;
            }

            if (ParentView is IViewContainer<View> result)
            {
                return result;
            }

            return GetParentLayout(ParentView.Parent);
        }

        private void Picker_Focused(object sender, FocusEventArgs e)
        {
            // For example, if Time is null at 14:30, the picker opens at 14:30.
            _picker.Time = Time ?? DateTime.Now.TimeOfDay;

        }

        private void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            // Every close stores the picker's time, so Time becomes non-null once the picker has
            // been opened.
            Time = _picker.Time;
            UpdateText();
        }

        private void UpdateText()
        {
            if (Time.HasValue)
            {
                // Adding the span to today's midnight gives a DateTime to format, so 14:05 shows
                // as "14:05" or "2:05 PM" depending on the culture.
                Text = (DateTime.Today + Time.Value).ToString("t", General.AppCulture); // "t" = "Short Time" format. See https://msdn.microsoft.com/en-us/library/az4se3k1(v=vs.110).aspx
            }
            else
            {
                Text = DefaultText;
            }
        }

        #region Event Overrides

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == NullableTimePickerButton.TimeProperty.PropertyName)
            {
                UpdateText();
            }
            else if (propertyName == NullableTimePickerButton.DefaultTextProperty.PropertyName)
            {
                // DefaultText is visible only while Time is null, so otherwise the text does not
                // need to change.
                if (Time == null)
                {
                    UpdateText();
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateText();
        }

        #endregion
    }
}
