/*
 * Turns PropertyToReset back to false a set time after it becomes true, so a bound true value acts
 * as a short-lived flag. The coerce callback starts a one-shot timer each time true is set. The
 * timer's handler then writes false through the two-way binding on the main thread.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;

namespace Evrovo.Xamarin.Shared.Behaviors
{
    public class RevertBooleanBehavior : InheritBindingBehavior<View>
    {


        /// <summary>
        /// Called for each set of PropertyToReset before the new value is stored. The value is
        /// returned unchanged, and false, including the reset itself, starts nothing.
        /// </summary>
        private static Object CoercePropertyToReset(BindableObject bindable, Object value)
        {
            RevertBooleanBehavior control = (RevertBooleanBehavior)bindable;
            if ((bool)value == true)
            {
                control.StartResetTimer();
            }
            return value;
        }
        public static BindableProperty TimerInMillisecondsProperty = BindableProperty.Create("TimerInMilliseconds", typeof(int), typeof(RevertBooleanBehavior), 1000, BindingMode.OneWay);
        public static BindableProperty PropertyToResetProperty = BindableProperty.Create("PropertyToReset", typeof(bool), typeof(RevertBooleanBehavior), false, BindingMode.TwoWay, null, null, null, CoercePropertyToReset);

        public int TimerInMilliseconds { get => (int)GetValue(TimerInMillisecondsProperty); }



        public bool PropertyToReset
        {
            get { return (bool)GetValue(PropertyToResetProperty); }
            set { SetValue(PropertyToResetProperty, value); }
        }

        View _view;
        System.Timers.Timer _timer;

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            base.OnDetachingFrom(bindable);
            _view = null;
        }


        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);

            _view = bindable as View;
        }


        void StartResetTimer()
        {
            if (_timer == null)
            {
                _timer = new System.Timers.Timer(TimerInMilliseconds);
                _timer.AutoReset = false;
                _timer.Elapsed += Timer_Elapsed;
            }

            // Setting Interval on a running timer restarts its count, so a repeated true postpones
            // the reset. With 1000 ms, true at 0 ms and again at 600 ms resets at about 1600 ms.
            if (_timer.Enabled)
                _timer.Interval = TimerInMilliseconds;
            else
                _timer.Start();
        }

        /// <summary>
        /// Runs on a timer thread, not the UI thread, and resets through the two-way binding on the main thread.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => PropertyToReset = false);

        }
    }
}
