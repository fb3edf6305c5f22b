// Stand-in for the touch input of MR.Gestures (package MR.Gestures, not served): the one entry point through which the
// phone's screen raises a tap on a gesture-aware element.
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
    public static class Gestures
    {
        /// <summary>
        /// The phone's user taps the element: Down, Up, then Tapping. Returns false when the element is not one of the
        /// gesture-aware controls.
        /// </summary>
        public static bool Tap(VisualElement element)
        {
            switch (element)
            {
                case StackLayout stackLayout:
                    stackLayout.RaiseTap();
                    return true;
                case Label label:
                    label.RaiseTap();
                    return true;
                default:
                    return false;
            }
        }
    }
}
