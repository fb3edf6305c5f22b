using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;

namespace Evrovo.Xamarin.Shared.Behaviors
{
    public class FocusBehavior : Behavior<View>
    {
        /// <summary>
        /// Defaults to true, so a view with no binding is treated as wanting focus.
        /// </summary>
        public static BindableProperty IsFocusedProperty = BindableProperty.Create("IsFocused", typeof(bool), typeof(FocusBehavior), true, BindingMode.OneWay);


        /// <summary>
        /// Casting the null from an unattached behavior to bool throws.
        /// </summary>
        public bool IsFocused { get => (bool)_view?.GetValue(IsFocusedProperty); }

        View _view;

        bool _currentIsFocusedValue;

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            base.OnDetachingFrom(bindable);

            _view.PropertyChanged -= ViewPropertyChanged;
            _view = null;
        }


        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);

            _view = bindable as View;
            _view.PropertyChanged += ViewPropertyChanged;
        }


        private void ViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFocused")
            {
                // Only a real change of the value triggers Focus, so a repeated event with the
                // same value does nothing.
                if (_currentIsFocusedValue != IsFocused)
                {
                    Focus(); // We are focusing (or unfocusing) the keyboard, when the view gets focused by hand
                    // we will also get a "is focused" value change, but since this value didnt change, then we dont
                    // need to focus/unfocus the keyboard manualy
                    _currentIsFocusedValue = IsFocused;
                }
                    
            }
        }

        /// <summary>
        /// Only focusing is done; a false value never unfocuses the view.
        /// </summary>
        void Focus()
        {
            if (IsFocused)
                _view.Focus();
        }
    }
}
