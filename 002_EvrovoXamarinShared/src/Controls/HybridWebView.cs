/*
 * Holds the bindable settings for an embedded web view: a Uri or Html source, a JavaScript switch,
 * translations, a cancel command and search text. Named messages come in through InvokeAction,
 * which finds the matching JavascriptAction and runs its callback on the main thread.
 * scrollOccurred and scrollEndOccurred pass scroll events to delegates the consumer sets.
 * GoToPreviousMatch and GoToNextMatch are settable delegates that this class never calls.
 */
using Evrovo.Xamarin.Shared.ViewModels.Login;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using static Evrovo.Xamarin.Shared.Controls.HybridWebView;

namespace Evrovo.Xamarin.Shared.Controls
{
    // You can make this class more "generic" (rather than specific to your project) if you want to,
    // and then move this class into a shared code project so that all of your platform projects can access it.
    public class HybridWebView : View
    {
        public static BindableProperty UriProperty = BindableProperty.Create(propertyName: "Uri",
                                                                             returnType: typeof(String),
                                                                             declaringType: typeof(HybridWebView),
                                                                             defaultValue: null);
        public static BindableProperty JavascriptActionsProperty = BindableProperty.Create(propertyName: "JavascriptActions",
                                                                             returnType: typeof(IEnumerable<JavascriptAction>),
                                                                             declaringType: typeof(HybridWebView),
                                                                             defaultValue: null);

        /// <summary>
        /// Defaults to an empty string rather than null, unlike Uri.
        /// </summary>
        public static BindableProperty HtmlProperty = BindableProperty.Create(propertyName: "Html",
                                                                             returnType: typeof(String),
                                                                             declaringType: typeof(HybridWebView),
                                                                             defaultValue: "");

        /// <summary>
        /// JavaScript is on unless turned off.
        /// </summary>
        public static BindableProperty JavascriptEnabledProperty = BindableProperty.Create(propertyName: "JavascriptEnabled",
                                                                            returnType: typeof(Boolean),
                                                                            declaringType: typeof(HybridWebView),
                                                                            defaultValue: true);

        public static BindableProperty TranslationsProperty = BindableProperty.Create(propertyName: "Translations",
                                                                           returnType: typeof(ILoginTranslations),
                                                                           declaringType: typeof(HybridWebView),
                                                                           defaultValue: null);

        public static BindableProperty CancelAuthCommandProperty = BindableProperty.Create(propertyName: "CancelAuthCommand",
                                                                           returnType: typeof(Command),
                                                                           declaringType: typeof(HybridWebView),
                                                                           defaultValue: null);

        public static BindableProperty SearchTextProperty = BindableProperty.Create(propertyName: "SearchText",
                                                                           returnType: typeof(string),
                                                                           declaringType: typeof(HybridWebView),
                                                                           defaultValue: null); 

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        /// <summary>
        /// Plain delegate slot; whoever holds the view assigns and calls it.
        /// </summary>
        public Action GoToPreviousMatch { get; set; }

        public Action GoToNextMatch { get; set; }

        public Command CancelAuthCommand
        {
            get { return (Command)GetValue(CancelAuthCommandProperty); }
            set { SetValue(CancelAuthCommandProperty, value); }
        }

        public IHybridWebViewTranslations Translations
        {
            get { return (IHybridWebViewTranslations)GetValue(TranslationsProperty); }
            set { SetValue(TranslationsProperty, value); }
        }


        public bool JavascriptEnabled
        {
            get { return (bool)GetValue(JavascriptEnabledProperty); }
            set { SetValue(JavascriptEnabledProperty, value); }
        }

        public IEnumerable<JavascriptAction> JavascriptActions
        {
            get { return (IEnumerable<JavascriptAction>)GetValue(JavascriptActionsProperty); }
            set { SetValue(JavascriptActionsProperty, value); }
        }

        /// <summary>
        /// A plain CLR property rather than a bindable one, so it can be set but not data-bound.
        /// </summary>
        public bool zoomDisable { get; set; } = false;

        private object _syncLockObject = new object();
        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public string Html
        {
            get { return (string)GetValue(HtmlProperty); }
            set { SetValue(HtmlProperty, value); }
        }

        /// <summary>
        /// The first action whose ActionName matches is used, and unknown names are ignored; a null
        /// JavascriptActions makes the LINQ Where throw.
        /// </summary>
        public void InvokeAction(string action, string data)
        {
            var javascriptAction = JavascriptActions.Where(a => a.ActionName == action).FirstOrDefault();
            if (javascriptAction != null)
            {
                // The callback is queued to the UI thread so it may touch views, and InvokeAction
                // returns before it runs.
                Device.BeginInvokeOnMainThread(() =>
                {
                    javascriptAction.Callback(data);
                });
            }
        }

        public Func<float, float, float> onScrollEventOccurred { get; set; } = null;

        public Action onScrollEndEventOccurred { get; set; } = null;

        /// <summary>
        /// Returns 0 when no handler is set; otherwise the handler's float result is widened to
        /// double.
        /// </summary>
        public double scrollOccurred(float eventdataX, float eventdataY)
        {
            if (onScrollEventOccurred != null)
                return onScrollEventOccurred.Invoke(eventdataX, eventdataY);
            else
                return 0;
        }

        public void scrollEndOccurred()
        {
            if (onScrollEndEventOccurred != null)
                onScrollEndEventOccurred.Invoke();
        }

        /// <summary>
        /// Pairs a message name with the handler that receives the message's data string.
        /// </summary>
        public class JavascriptAction
        {
            public string ActionName { get; set; }

            public Action<string> Callback { get; set; }
        }
    }
}
