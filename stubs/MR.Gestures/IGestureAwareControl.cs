// Stand-in for MR.Gestures.IGestureAwareControl (package MR.Gestures, not served): a control that reports the finger
// going down on it and up again.
using System;

namespace MR.Gestures
{
    public interface IGestureAwareControl
    {
        event EventHandler<DownUpEventArgs> Down;
        event EventHandler<DownUpEventArgs> Up;
    }
}
