// Stand-in for MR.Gestures.StackLayout (package MR.Gestures, not served): a Xamarin.Forms StackLayout that raises
// Down, Up, Tapping and LongPressed when touched.
using System;

namespace MR.Gestures
{
    public class StackLayout : Xamarin.Forms.StackLayout, IGestureAwareControl
    {
        public event EventHandler<DownUpEventArgs> Down;
        public event EventHandler<DownUpEventArgs> Up;
        public event EventHandler<TapEventArgs> Tapping;
        public event EventHandler<LongPressEventArgs> LongPressed;

        internal void RaiseTap()
        {
            Down?.Invoke(this, new DownUpEventArgs());
            Up?.Invoke(this, new DownUpEventArgs());
            Tapping?.Invoke(this, new TapEventArgs());
        }
    }
}
