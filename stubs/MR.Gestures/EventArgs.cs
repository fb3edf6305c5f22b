// Stand-in for the event args of MR.Gestures (package MR.Gestures, not served): the app reads none of their members.
using System;

namespace MR.Gestures
{
    public class DownUpEventArgs : EventArgs
    {
    }

    public class TapEventArgs : EventArgs
    {
    }

    public class LongPressEventArgs : TapEventArgs
    {
    }
}
