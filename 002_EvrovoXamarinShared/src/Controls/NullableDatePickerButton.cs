using System;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Controls
{
    public class NullableDatePickerButton : Button
    {
        /// <summary>
        /// Holds the Date value captured just before the latest property change. UpdateDatePicked
        /// reads it as the previous date.
        /// </summary>
        private DateTime? _oldDate;
        private DatePicker _picker;
        private IViewContainer<View> _parentLayout;

        /// <summary>
        /// Binds the picked date
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(
            "Date",
            typeof(DateTime?),
            typeof(NullableDatePickerButton),
            DateTime.Today,
            propertyChanged: null,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Text bindable property
        /// </summary>
        static readonly BindableProperty TextProperty = BindableProperty.Create(
            "Text",
            typeof(string),
            typeof(NullableDatePickerButton),
            "",
            propertyChanged: null,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Defaulttext bindable property
        /// </summary>
        public static readonly BindableProperty DefaultTextProperty = BindableProperty.Create(
            "DefaultText",
            typeof(string),
            typeof(NullableDatePickerButton),
            "",
            propertyChanged: null,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Texformat bindable property
        /// </summary>
        public static readonly BindableProperty TextFormatProperty = BindableProperty.Create(
            "TextFormat",
            typeof(string),
            typeof(NullableDatePickerButton),
            "d",
            propertyChanged: null,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Max bindable property
        /// </summary>
        public static readonly BindableProperty MaxDateProperty = BindableProperty.Create(
            "MaxDate",
            typeof(DateTime),
            typeof(NullableDatePickerButton),
            new DateTime(2100, 12, 31),
            propertyChanged: null,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Min bindable property
        /// </summary>
        public static readonly BindableProperty MinDateProperty = BindableProperty.Create(
            "MinDate",
            typeof(DateTime),
            typeof(NullableDatePickerButton),
            new DateTime(1900, 1, 1),
            propertyChanged: null,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The picked date as an binding property
        /// </summary>
        public DateTime? Date
        {
            // The DateTime.Today default is evaluated once, when the property is created.
            // Instances made on later days still default to that first day.
            get { return (DateTime?)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        /// <summary>
        /// The text shown on the button
        /// </summary>
        public new String Text
        {
            get { return (string)GetValue(TextProperty); }
            private set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// this string is shown on the text button, it the dataproperty is null 
        /// </summary>
        public String DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        /// <summary>
        /// The format the text is shown as
        /// default = "d"
        /// </summary>
        public String TextFormat
        {
            get { return (string)GetValue(TextFormatProperty); }
            set { SetValue(TextFormatProperty, value); }
        }

        /// <summary>
        /// Max date the user can pick
        /// </summary>
        public DateTime MaxDate
        {
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }

        /// <summary>
        /// Min date the user can pick
        /// </summary>
        public DateTime MinDate
        {
            get { return (DateTime)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }

        /// <summary>
        /// The command that shows the picker
        /// </summary>
        public new Command Command
        {
            get { return (Command)GetValue(Button.CommandProperty); }
            private set { SetValue(Button.CommandProperty, value); }
        }

        /// <summary>
        /// Called when the user pickes a new date
        /// </summary>
        public event EventHandler<DateChangedEventArgs> DateSelected;

        /// <summary>
        /// Constructor
        /// </summary>
        public NullableDatePickerButton()
        {
            //Setup the picker with default values
            _picker = new DatePicker { IsVisible = false };
            _picker.Focused += Picker_Focused;
            _picker.Unfocused += Picker_Unfocused;

            //Descide what should happen when button is tapped
            Command = new Command((obj) =>
            {
                // The lookup waits for the first tap because Parent is not yet set in the
                // constructor. After that the layout is cached and the picker is added only once.
                if (_parentLayout == null)
                {
                    _parentLayout = GetParentLayout(Parent);

                    if (_parentLayout != null)
                    {
                        // The hidden picker is added as a sibling of this button so that Focus can
                        // open it from the page.
                        _parentLayout.Children.Add(_picker);
                    }
                    else
                    {
                        // This is thrown from the tap command when neither Parent nor any ancestor
                        // can hold children.
                        throw new InvalidOperationException("The DatePickerButton needs to be inside an Layout type control that can have other children");
                    }
                }

                _picker.Focus();
            });

            UpdateText();
            UpdateDateRestrictions();
            // No handler can be attached yet, so no event fires here. This only sets the text.
            // Date starts at its default, so the button shows a date rather than DefaultText until
            // Date is set to null.
            UpdateDatePicked();
        }

        /// <summary>
        /// Get the parent layout in the hirarki
        /// </summary>
        /// <param name="ParentView"></param>
        /// <returns></returns>
        private IViewContainer<View> GetParentLayout(Element ParentView)
        {
            //is propert if the parentview is the one
            if (ParentView is IViewContainer<View> parentLayout)
            {
                // This checks the element itself before its ancestors. A null element fails the
                // type test, so the null check below ends the search.
                return parentLayout;
            }

            //unless reached the end
            if (ParentView == null)
            {
                //returns
                return null;
            }

            //Go search next
            return GetParentLayout(ParentView.Parent);
        }

        /// <summary>
        /// Occurs when the picker is shown
        /// </summary>
        private void Picker_Focused(object sender, FocusEventArgs e)
        {
            // The picker cannot hold null, so an empty Date opens the picker on today.
            _picker.Date = Date ?? DateTime.Today;
        }

        /// <summary>
        /// Acures when the pickers is closed
        /// </summary>
        private void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            // Closing the picker always copies its date into Date, so once a date is picked the
            // picker cannot make Date null again. If the value is unchanged, SetValue raises no
            // change and no DateSelected event fires.
            Date = _picker.Date;
            UpdateText();
        }

        /// <summary>
        /// Updates the text of the button
        /// </summary>
        private void UpdateText()
        {
            //If date is picked then
            if (Date != null)
            {
                //Update text
                base.Text = Date.Value.ToString(TextFormat, General.AppCulture);
            }
            else
            {
                //Update text
                base.Text = DefaultText;
            }
        }

        /// <summary>
        /// Updates when user picks a new date
        /// </summary>
        private void UpdateDatePicked()
        {
            //if the hundler isnt null and there is an olddate
            if (DateSelected != null && _oldDate != null)
            {
                //and the chosen date isnt null
                if (Date != null)
                {
                    //run hundler
                    DateSelected(this, new DateChangedEventArgs(_oldDate.Value, Date.Value));
                }
            }
            else
            {
                //If there is a hundler and the date isnt null
                if (DateSelected != null && Date != null)
                {
                    //Run hundler
                    DateSelected(this, new DateChangedEventArgs(Date.Value, Date.Value));
                }
            }

            //Update text
            UpdateText();
            // This is cleared after each Date change. OnPropertyChanging sets it again before any
            // property changes, including ones that are not Date.
            _oldDate = null;
        }

        /// <summary>
        /// Updates the possible dates
        /// </summary>
        private void UpdateDateRestrictions()
        {
            _picker.MaximumDate = MaxDate;
            _picker.MinimumDate = MinDate;
        }

        /// <summary>
        /// is overrun when something is about to change in the instance
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnPropertyChanging(string propertyName = null)
        {
            //Then let it run default
            base.OnPropertyChanging(propertyName);

            //update the olddata with the old date
            _oldDate = Date;
        }

        /// <summary>
        /// is overrun when something is changed in the instance
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            //Then let it run default
            base.OnPropertyChanged(propertyName);

            //If there was a change on the date property
            if (propertyName == DateProperty.PropertyName)
            {
                // DateSelected fires only when the new Date is not null. With a previous date the
                // arguments are (old, new). Without one both arguments are the new date, e.g. null
                // to 2024-03-01 gives (2024-03-01, 2024-03-01).
                UpdateDatePicked();
            }

            //If there was a change on the max or min property
            if (propertyName == MaxDateProperty.PropertyName ||
                propertyName == MinDateProperty.PropertyName)
            {
                // The range is copied onto the internal picker, which is what enforces it while
                // the user picks.
                UpdateDateRestrictions();
            }
        }

        /// <summary>
        /// is overrun when something is changed in the binding property
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            //Then let it run default
            base.OnBindingContextChanged();

            //Update the text on the button
            UpdateText();
        }
    }
}
