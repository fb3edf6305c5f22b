/*
 * Hosts a Forms HybridWebView in a native Android WebView and forwards the element's URL, HTML,
 * search text and zoom setting to it. After each page load with JavaScript on, it injects scripts
 * through which the page calls back into the element via a bridge object. Vertical touch drags are
 * reported to the element as scroll amounts. An HTTP auth request opens a login dialog that keeps
 * the typed credentials and a failed-login flag on the web client, so a repeat request shows them
 * again. An SSL error cancels the load, shows a message, and then runs the element's cancel
 * command.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Evrovo.Xamarin.Shared.Controls;
using Android.Graphics;
using Android.Net.Http;
using Android.Views.Animations;
using Java.Interop;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using System.ComponentModel;
using Evrovo.Xamarin.Shared.Droid.CustomRenderers;

[assembly: Xamarin.Forms.ExportRenderer(typeof(HybridWebView), typeof(Evrovo.Xamarin.Shared.Droid.CustomRenderers.HybridWebViewRenderer))]
namespace Evrovo.Xamarin.Shared.Droid.CustomRenderers
{
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, Android.Webkit.WebView>
    {
        private IHybridWebViewTranslations _translations;

        private global::Xamarin.Forms.Command _AuthCancel;
        /// <summary>
        /// Sets window.OperatingSystem so page scripts can tell which platform is hosting them.
        /// </summary>
        const string OperatingSystemScript = "(" +
                                                  "   function() " +
                                                    "   {" +
                                                        "       window.OperatingSystem = 'Android';" +
                                                    "    }" +
                                                 ")();";

        /// <summary>
        /// Defines a global invokeCSharpAction that forwards to the "jsBridge" object registered in
        /// OnElementChanged, whose exported method name is invokeAction.
        /// </summary>
        const string InvokeCSharpActionScript = "function invokeCSharpAction(action, data)" +
                                               "{" +
                                                   "   jsBridge.invokeAction(action, data);" +
                                               "}";

        /// <summary>
        /// Start point of the current drag. It is moved forward by whatever the element reports as
        /// consumed, so later deltas count only the unconsumed movement.
        /// </summary>
        private float _startEventY;
        private float _startEventX;
        private float _heightChange;
        private float _widthChange;
        /// <summary>
        /// Null between gestures; set on the first Move of a drag, true meaning the finger moved
        /// down (positive Y).
        /// </summary>
        private bool? _direction;

        public HybridWebViewRenderer(Android.Content.Context context) : base(context)
        {
            // Handles Html and SearchText changes, alongside the OnElementPropertyChanged override
            // below.
            ElementPropertyChanged += HybridWebViewRenderer_ElementPropertyChanged;    
        }

        void HybridWebViewRenderer_ElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Html")
            {
                // The asset base URL makes relative links and resources in the HTML resolve to
                // files packaged in the app's assets folder.
                Control.LoadDataWithBaseURL("file:///android_asset/", Element.Html, "text/html; charset=utf-8", "utf8", "");
            }

            if (e.PropertyName == "SearchText")
            {
                // A null or empty search clears the highlights; any other text highlights every
                // match, and GoToNextMatch and GoToPreviousMatch step through them.
                if ((Element.SearchText ?? "") == "")
                    Control.ClearMatches();
                else
                    Control.FindAllAsync(Element.SearchText);    
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);
            // The native WebView is built only once; later element changes reuse it and only
            // rebind the bridge and the content.
            if (Control == null)
            {

                var webView = new Android.Webkit.WebView(Context);
                _translations = Element.Translations;

                _AuthCancel = Element.CancelAuthCommand;

                // Fills its parent in both directions.
                webView.LayoutParameters = new Android.Widget.AbsoluteLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent, 0, 0);
                webView.Settings.JavaScriptEnabled = Element.JavascriptEnabled;
                webView.SetWebChromeClient(new Android.Webkit.WebChromeClient());
                webView.SetWebViewClient(new HybridWebviewClient(Element, _AuthCancel));
                // Built-in zoom with hidden on-screen controls gives pinch zoom without zoom
                // buttons.
                webView.Settings.BuiltInZoomControls = true;
                webView.Settings.DisplayZoomControls = false;

                // Makes the WebView honour the page's viewport meta tag.
                webView.Settings.UseWideViewPort = true;

                if (Element.zoomDisable)
                    webView.Settings.SetSupportZoom(false);
                else
                    webView.Settings.SetSupportZoom(true);

                SetNativeControl(webView);

                Control.Touch += Control_Touch;
            }
            // Removes the bridge that was bound to the previous element before a new one is added.
            if (e.OldElement != null)
            {
                Control.RemoveJavascriptInterface("jsBridge");
            }
            if (e.NewElement != null)
            {
                // The bridge is exposed only when JavaScript is enabled, the same condition under
                // which the client injects the calling script.
                if (Element.JavascriptEnabled)
                {
                    Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
                }

                // Hands the element delegates that move to the next or previous match of the last
                // FindAllAsync search.
                Element.GoToNextMatch = () => Control.FindNext(true);
                Element.GoToPreviousMatch = () => Control.FindNext(false);

                if (Element.Uri != null)
                {
                    Control.LoadUrl(Element.Uri);
                }
                if (Element.Html != null)
                {
                    Control.LoadDataWithBaseURL("file:///android_asset/", Element.Html, "text/html; charset=utf-8", "utf8", "");
                }
            }
        }

        /// <summary>
        /// Reports zero as the desired size, so the view takes its size from how its parent lays it
        /// out, not from the page content.
        /// </summary>
        public override SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            return new SizeRequest(Size.Zero);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == "Uri")
            {
                Control.LoadUrl(Element.Uri);
            }
            if (e.PropertyName == "html")
            {
                Control.LoadData(Element.Html, "text/html; charset=utf-8", "utf8");
            }
        }

        private void Control_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            var evt = e.Event;

            //this gives us the current action....we want to mask because there can be number of extended attributes on the Action (MSBs)
            var action = evt.Action & MotionEventActions.Mask;
            // Left unhandled so the WebView still gets every touch and scrolls and zooms as usual.
            e.Handled = false;
            switch (action)
            {
                case MotionEventActions.Down:
                    _startEventY = evt.GetY();
                    _startEventX = evt.GetX();
                    _heightChange = 0;
                    _widthChange = 0;
                    return;
                case MotionEventActions.Move:
                    float heightChange = (evt.GetY() + _heightChange) - _startEventY;
                    float widthChange = (evt.GetX() + _widthChange) - _startEventX;
                    if (!_direction.HasValue)
                        _direction = heightChange > 0;
                    // Only movement in the drag's first direction is forwarded. For example, start
                    // Y 100 and a move to 130 gives 30 and direction true; if the element returns
                    // 30, the start becomes 130, and a move to 140 then reports 10. Moving back
                    // upward reports nothing.
                    if ((_direction.Value && heightChange > 0) || (!_direction.Value && heightChange < 0))
                    {
                        double val = Element.scrollOccurred(widthChange, heightChange);
                        _startEventY += (float)val;
                        _startEventX += (float)val;
                    }
                    return;
                case MotionEventActions.Up:
                    // Ends the gesture for the element and clears the direction so the next drag
                    // chooses its own.
                    Element.scrollEndOccurred();
                    _direction = null;
                    return;
            }
        }

        /// <summary>
        /// Runs the script on the page the view shows now, so it is called once that page has loaded.
        /// </summary>
        static void InjectJS(Android.Webkit.WebView view, string script)
        {
            view.LoadUrl(string.Format("javascript: {0}", script));
        }

        /// <summary>
        /// Dims the content behind a dialog by half while it is shown; used by the SSL error dialog
        /// and the login dialog.
        /// </summary>
        static void OnDialogShown(Object sender, EventArgs e)
        {
            Android.Views.Window w = ((Android.App.Dialog)sender).Window;
            w.Attributes.DimAmount = 0.5f;
            w.AddFlags(WindowManagerFlags.DimBehind);
        }

        /// <summary>
        /// Restores the dialog window's dim settings when it closes.
        /// </summary>
        static void OnDialogDismiss(Object sender, EventArgs e)
        {
            Android.Views.Window w = ((Android.App.Dialog)sender).Window;
            w.Attributes.DimAmount = 1.0f;
            w.ClearFlags(WindowManagerFlags.DimBehind);
        }

        /// <summary>
        /// Object that Android exposes to page JavaScript. Calls arrive from the page, and the weak
        /// reference keeps the WebView's hold on this object from keeping the renderer alive.
        /// </summary>
        class JSBridge : Java.Lang.Object
        {
            readonly WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;

            public JSBridge(HybridWebViewRenderer hybridRenderer)
            {
                hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridRenderer);
            }

            /// <summary>
            /// Android exposes a method to JavaScript only if it has JavascriptInterface, and
            /// Export gives the Java name the injected script calls.
            /// </summary>
            [JavascriptInterface]
            [Export("invokeAction")]
            public void InvokeAction(string action, string data)
            {
                HybridWebViewRenderer hybridRenderer;

                // Does nothing once the renderer has been collected or has no element.
                if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
                {
                    hybridRenderer.Element?.InvokeAction(action, data);
                }
            }
        }

        /// <summary>
        /// Handles page-load, HTTP-auth and SSL callbacks for the element. Username, Password and
        /// InvalidCredentials live here so that each login dialog made for this client can read
        /// what the previous one left.
        /// </summary>
        class HybridWebviewClient : WebViewClient
        {
            HybridWebView _webView;

            global::Xamarin.Forms.Command _authCancel;

            public string Username;
            public string Password;

            public bool InvalidCredentials;

            public HybridWebviewClient(HybridWebView webView, global::Xamarin.Forms.Command authCancel)
            {
                _webView = webView;
                _authCancel = authCancel;
            }

            public override void OnLoadResource(Android.Webkit.WebView view, string url)
            {
                // Any resource loading means the last login got through, so the failed-login mark
                // is cleared before the next auth request.
                InvalidCredentials = false;
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);
                // Scripts injected into one page are gone after navigation, so they are injected
                // again after every page finishes.
                if (_webView != null && _webView.JavascriptEnabled)
                {
                    InjectJS(view, OperatingSystemScript);
                    InjectJS(view, InvokeCSharpActionScript);
                }
            }

            void cancelAuth()
            {
                // The element's cancel command runs only if it reports it can execute.
                if (_authCancel.CanExecute(null))
                {
                    _authCancel.Execute(null);
                }
            }

            public override void OnReceivedHttpAuthRequest(Android.Webkit.WebView view, HttpAuthHandler handler, string host, string realm)
            {
                // The dialog shows itself from its constructor; only a cancel reports false, and
                // that runs the element's cancel command.
                new AdfsDialog(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, this, handler, _webView.Translations, (bool success) =>
                {
                    if (!success)
                        cancelAuth();

                });
            }

            public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, SslError error)
            {
                // The load is cancelled before the dialog opens; the dialog only informs the user.
                handler.Cancel();
                var builder = new AlertDialog.Builder(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);

                builder.SetTitle(_webView.Translations.SslErrorTitle);
                var host = new Uri(error.Url).Host;
                // The translated message receives the host as {0} and the SSL error code as {1}.
                builder.SetMessage(string.Format(_webView.Translations.SslErrorMessage, host, error.PrimaryError.ToString()));
                builder.SetCancelable(false);
                builder.SetNeutralButton(_webView.Translations.Back, new EventHandler<DialogClickEventArgs>((sender, e) =>
                {
                    var dialog = (Dialog)sender;
                    dialog.Dismiss();
                }));
                Dialog dg = builder.Create();
                dg.ShowEvent += OnDialogShown;
                dg.DismissEvent += OnDialogDismiss;
                // Every dismissal, including the Back button, also runs the element's cancel
                // command.
                dg.DismissEvent += new EventHandler((sender, e) =>
                {
                    cancelAuth();
                });
                dg.Show();
            }
        }

        /// <summary>
        /// Login prompt for an HTTP auth challenge. It fills the fields from the client's saved
        /// credentials, sends the entered pair to the auth handler, and marks the attempt as failed
        /// until a resource load proves otherwise.
        /// </summary>
        class AdfsDialog : AlertDialog
        {
            private EditText _usernameField;
            private EditText _passwordField;

            private HttpAuthHandler _handler;

            private Action<bool> _popupClosed;

            private HybridWebviewClient _webviewclient;

            private Android.Widget.Button _loginButton;

            private IHybridWebViewTranslations _translations;

            private Activity _activity;

            public AdfsDialog(Activity activity, HybridWebviewClient webviewclient, HttpAuthHandler handler, IHybridWebViewTranslations translations, Action<bool> popupClosed) : base(activity)
            {
                this.ShowEvent += OnDialogShown;
                this.DismissEvent += OnDialogDismiss;

                _handler = handler;
                _popupClosed = popupClosed;
                _webviewclient = webviewclient;
                _translations = translations;
                _activity = activity;

                // Builds the fields first; the check below needs the password field to exist.
                SetDialogLayout();

                ///If server returns invalid credentials, set password input red
                if (_webviewclient.InvalidCredentials)
                {
                    _passwordField.SetTextColor(Android.Graphics.Color.Red);

                    Android.Views.Animations.Animation shake = AnimationUtils.LoadAnimation(activity, Resource.Animation.shake);
                    _passwordField.StartAnimation(shake);
                }

                // AlertDialog buttons exist only after Show, so the login button is looked up and
                // disabled after this call.
                Show();
                _loginButton = GetButton((int)DialogButtonType.Positive);
                _loginButton.Enabled = false;
                _usernameField.TextChanged += new EventHandler<Android.Text.TextChangedEventArgs>(_usernameField_TextChanged);
                _passwordField.TextChanged += new EventHandler<Android.Text.TextChangedEventArgs>(_passwordField_TextChanged);
            }

            private void _passwordField_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
            {
                // Editing the password removes the failed-login marking.
                _passwordField.SetTextColor(Android.Graphics.Color.Black);
                _webviewclient.InvalidCredentials = false;

                // Login is enabled only when both fields hold text.
                _loginButton.Enabled = (_passwordField.Text.ToString().Length > 0 && _usernameField.Text.ToString().Length > 0);
            }

            private void _usernameField_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
            {
                _loginButton.Enabled = (_passwordField.Text.ToString().Length > 0 && _usernameField.Text.ToString().Length > 0); 
            }

            private void CancelAuth(object sender, DialogClickEventArgs e)
            {
                _popupClosed(false);
            }

            private void HandleLoginButton(object sender, DialogClickEventArgs e)
            {
                // Kept on the client so a repeat challenge opens with the same values filled in.
                _webviewclient.Username = _usernameField.Text.ToString();
                _webviewclient.Password = _passwordField.Text.ToString();
                _handler.Proceed(_usernameField.Text.ToString(), _passwordField.Text.ToString());
                // Assumes failure until OnLoadResource clears the flag, which is how the next
                // dialog knows to mark the password.
                _webviewclient.InvalidCredentials = true;
                _popupClosed(true);
            }

            private void SetDialogLayout()
            {
                SetTitle(_translations.generalLoginTitle);

                // Padding and margins are in raw pixels.
                var layout = new LinearLayout(_activity);

                layout.Orientation = Orientation.Vertical;

                layout.SetPadding(75, 0, 75, 25);

                _usernameField = new EditText(_activity);

                _usernameField.Hint = _translations.Username;
                _usernameField.Text = _webviewclient.Username;
                _usernameField.ContentDescription = "adfs-popup-username-entry";

                _passwordField = new EditText(_activity);

                _passwordField.Hint = _translations.Password;
                _passwordField.Text = _webviewclient.Password;
                _passwordField.ContentDescription = "adfs-popup-password-entry";

                _passwordField.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
               
                _usernameField.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Normal);
                _passwordField.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Normal);

                TextView label = new TextView(_activity);
                label.Text = _translations.UsernameLabel;

                TextView passwordlabel = new TextView(_activity);
                passwordlabel.Text = _translations.PasswordLabel;

                LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
                // One LayoutParams object serves both labels, so each gets a 75-pixel top margin.
                lp.SetMargins(0, 75, 0, 0);

                label.LayoutParameters = lp;
                passwordlabel.LayoutParameters = lp;

                // Fixed order: username label, username field, password label, password field.
                layout.AddView(label, 0);

                layout.AddView(_usernameField, 1);
                layout.AddView(passwordlabel, 2);
                layout.AddView(_passwordField, 3);

                SetButton((int)DialogButtonType.Positive, _translations.Login, HandleLoginButton);
                SetButton((int)DialogButtonType.Negative, _translations.Cancel, CancelAuth);

                // Back and outside taps do not close it, so only Login or Cancel ends the prompt
                // and reports a result.
                SetCancelable(false);
                SetView(layout);
            }
        }
    }
}
