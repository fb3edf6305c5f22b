/*
 * Fades the attached view in or out when its FadeIsVisible value changes, instead of switching
 * IsVisible at once. Attaching applies the starting value without animation. Later changes arrive
 * through the view's PropertyChanged event and go to Fade. Fade runs one animation at a time under
 * _fading, then calls itself again to catch up.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;

namespace Evrovo.Xamarin.Shared.Behaviors
{
    public class FadeBehavior : InheritBindingBehavior<View>
    {
        public static BindableProperty FadeIsVisibleProperty = BindableProperty.Create("FadeIsVisible", typeof(bool?), typeof(FadeBehavior), null, BindingMode.OneWay);
        public static BindableProperty OpacityProperty = BindableProperty.Create("Opacity", typeof(double), typeof(FadeBehavior), 1.0, BindingMode.OneWay);
        public static BindableProperty LengthProperty = BindableProperty.Create("Length", typeof(uint), typeof(FadeBehavior), (uint)250, BindingMode.OneWay);

        public bool? FadeIsVisible { get => (bool?)_view.GetValue(FadeIsVisibleProperty); }
        public double Opacity { get => (double)_view.GetValue(OpacityProperty); }
        public uint Length { get => (uint)_view.GetValue(LengthProperty); }

        View _view;
        bool _fading;
        /// <summary>
        /// The visibility last applied or animated toward; Fade ignores any value equal to it.
        /// </summary>
        bool? _prevValue;

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            base.OnDetachingFrom(bindable);

            _view.PropertyChanged -= ViewPropertyChanged;
            _view = null;
            _prevValue = null;
        }


        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);

            _view = bindable as View;
            _view.PropertyChanged += ViewPropertyChanged;

            // With no FadeIsVisible value, the view keeps its current IsVisible, and that becomes
            // the starting point.
            if (FadeIsVisible != null)
            {
                _view.IsVisible = FadeIsVisible.Value;
                _prevValue = FadeIsVisible;
            }
            else
                _prevValue = _view.IsVisible;
        }


        private void ViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FadeIsVisible")
            {
                // Changes that arrive during a fade are not applied at once; the value is compared
                // again when the fade finishes.
                if (!_fading)
                    Fade();
            }
        }

        async void Fade()
        {
            if (FadeIsVisible == null)
                return;

            if (_prevValue == FadeIsVisible)
                return;

            _prevValue = FadeIsVisible;

            _fading = true;

            if (FadeIsVisible.Value == true)
            {
                _view.IsVisible = true;
                _view.Opacity = 0;
                await _view.FadeTo(Opacity, Length);
            }
            else
            {
                // The view is shown and set to Opacity (default 1.0) so the fade to 0 over Length
                // milliseconds (default 250) is seen before the view is hidden.
                SetViewVisibility(true);
                _view.Opacity = Opacity;
                await _view.FadeTo(0, Length);
                SetViewVisibility(false);
            }

            _fading = false;

            // For example, true then false then true while fading out leaves _prevValue false, so
            // this call fades back in. A detach sets _view to null and ends the chain.
            if (_view != null)
                Fade();
        }

        void SetViewVisibility(bool visible)
        {
            _view.IsVisible = visible;
        }
    }
}
