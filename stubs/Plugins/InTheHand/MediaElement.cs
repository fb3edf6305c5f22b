// Stand-in for InTheHand.Forms.MediaElement (package InTheHand.Forms, not served): a view that plays the audio or video
// at Source, fetched with HttpHeaders; the platform's renderer plays it. CurrentState says whether it plays.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace InTheHand.Forms
{
    public enum MediaElementState
    {
        Closed,
        Playing,
        Stopped
    }

    public class MediaElement : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(Uri), typeof(MediaElement), null, propertyChanged: OnSourceChanged);
        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(MediaElement), true);
        public static readonly BindableProperty AreTransportControlsEnabledProperty = BindableProperty.Create(nameof(AreTransportControlsEnabled), typeof(bool), typeof(MediaElement), false);
        public static readonly BindableProperty CurrentStateProperty = BindableProperty.Create(nameof(CurrentState), typeof(MediaElementState), typeof(MediaElement), MediaElementState.Closed);

        public Uri Source
        {
            get => (Uri)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public bool AreTransportControlsEnabled
        {
            get => (bool)GetValue(AreTransportControlsEnabledProperty);
            set => SetValue(AreTransportControlsEnabledProperty, value);
        }

        public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>();

        public MediaElementState CurrentState
        {
            get => (MediaElementState)GetValue(CurrentStateProperty);
            private set => SetValue(CurrentStateProperty, value);
        }

        public void Stop()
        {
            CurrentState = MediaElementState.Stopped;
        }

        static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var element = (MediaElement)bindable;
            // Here the state is set straight from Source and AutoPlay, with no Opening or
            // Buffering step; in the library, the platform's player reports each state as it
            // reaches it.
            element.CurrentState = newValue == null ? MediaElementState.Closed
                : element.AutoPlay ? MediaElementState.Playing : MediaElementState.Stopped;
        }
    }
}
