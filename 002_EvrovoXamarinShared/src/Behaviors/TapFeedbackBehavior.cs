/*
 * Gives touch feedback on a gesture-aware control: pressing dims it to half opacity, and releasing
 * fades it back to full opacity over 400 ms with a spring easing. _isBusy marks a running fade-in,
 * during which further presses and releases change nothing.
 */
using MR.Gestures;
using System;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;

namespace Evrovo.Xamarin.Shared.Behaviors
{
    public class TapFeedbackBehavior : Behavior<View>
    {
        IGestureAwareControl _view;
        bool _isBusy;

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            base.OnDetachingFrom(bindable);

            _view.Down -= ButtonDown;
            _view.Up -= ButtonUp;
            _view = null;
        }

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);

            // Attaching to a view that does not implement IGestureAwareControl fails, since the
            // Down and Up events come from that interface.
            _view = bindable as IGestureAwareControl;

            if (_view == null)
                throw new InvalidOperationException("TapFeedbackBehavior can only be attached to controls that implement the IGestureAwareControl interface");

            _view.Down += ButtonDown;
            _view.Up += ButtonUp;
        }

        void ButtonDown(object sender, DownUpEventArgs e)
        {
            // The sender is the gesture-aware control this behavior is attached to.
            if (!_isBusy)
                (sender as VisualElement).Opacity = 0.5;
        }

        async void ButtonUp(object sender, DownUpEventArgs e)
        {
            if (!_isBusy)
            {
                _isBusy = true;
                await (sender as VisualElement).FadeTo(1.0, 400, Easing.SpringIn);
                _isBusy = false;
            }
        }
    }
}
