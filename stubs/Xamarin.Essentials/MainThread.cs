// Stand-in for Xamarin.Essentials.MainThread (package Xamarin.Essentials, whose netstandard assembly only throws):
// runs actions on the phone's UI loop, which the phone hands over through SetUILoop.
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        static Action<Action> _post;

        /// <summary>
        /// The phone's entry point: how an action is queued on its UI loop.
        /// </summary>
        public static void SetUILoop(Action<Action> post)
        {
            _post = post;
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (_post == null)
                throw new InvalidOperationException("Xamarin.Essentials: the phone has not set its UI loop (MainThread.SetUILoop).");
            _post(action);
        }
    }
}
