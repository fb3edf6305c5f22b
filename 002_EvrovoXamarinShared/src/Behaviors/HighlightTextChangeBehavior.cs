/*
 * Pulses a label whenever its AnimateText value changes: the new text is written to the label,
 * which is scaled up to twice its size and back. Only labels are accepted on attach, where the
 * initial text is applied without a pulse. While a pulse runs, later values are written straight
 * to the label and recorded. They appear without a pulse of their own and are not replayed
 * afterwards.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;


namespace Evrovo.Xamarin.Shared.Behaviors
{
    public class HighLightTextChangeBehavior : InheritBindingBehavior<View>
    {
        public static BindableProperty AnimateTextProperty = BindableProperty.Create("AnimateText", typeof(string), typeof(HighLightTextChangeBehavior), "", BindingMode.OneWay);
        public static BindableProperty LengthProperty = BindableProperty.Create("Length", typeof(uint), typeof(HighLightTextChangeBehavior), (uint)125, BindingMode.OneWay);

        public string AnimateText { get => (string)_label.GetValue(AnimateTextProperty); }
        public uint Length { get => (uint)_label.GetValue(LengthProperty); }

        Label _label;
        bool _animating;
        string _prevValue;

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            base.OnDetachingFrom(bindable);

            _label.PropertyChanged -= ViewPropertyChanged;
            _label = null;
            _prevValue = null;
        }


        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);

            _label = bindable as Label;

            if (_label == null)
                throw new NotSupportedException("AnimateTextBehavior can only be attached to Labels");

            _label.PropertyChanged += ViewPropertyChanged;

            _label.Text = AnimateText;
            _prevValue = AnimateText;
        }


        private void ViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AnimateText))
            {
                if (!_animating)
                    Animate();
                else
                {
                    _prevValue = AnimateText;
                    _label.Text = AnimateText;
                }
            }
        }

        async void Animate()
        {
            // Text equal to the last recorded value, such as a rebinding to the same string, gives
            // no pulse.
            if (_prevValue == AnimateText)
                return;

            _prevValue = AnimateText;
            _animating = true;

            _label.Text = AnimateText;
            // Each step lasts Length milliseconds, so with the default of 125 the whole pulse
            // takes about 250 ms.
            await _label.ScaleTo(2, Length);
            await _label.ScaleTo(1, Length);

            _animating = false;
        }
    }
}
