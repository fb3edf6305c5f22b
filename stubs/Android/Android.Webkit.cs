// Stand-in for the Android platform: Android.Webkit. A WebView keeps the page it was given (URL or HTML with its base
// URL), the scripts run on it, its JavaScript interfaces and its find-in-page state; it runs no browser engine. The
// phone plays the page's side: it reads the page and calls the interfaces as page script would (CallJavascriptInterface).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Net.Http;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool UseWideViewPort { get; set; }
        public bool SupportZoom { get; private set; } = true;

        public void SetSupportZoom(bool support)
        {
            SupportZoom = support;
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
    }

    /// <summary>Told of the page's events: a page that finished loading, and those the phone plays (an auth request, a certificate error).</summary>
    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnLoadResource(WebView view, string url)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
        {
            handler.Cancel();
        }

        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
        {
            handler.Cancel();
        }
    }

    /// <summary>The answer to an HTTP authentication request: proceed with credentials, or cancel.</summary>
    public class HttpAuthHandler : Java.Lang.Object
    {
        public bool IsCancelled { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }

        public event EventHandler Answered;

        public void Proceed(string username, string password)
        {
            Username = username;
            Password = password;
            Answered?.Invoke(this, EventArgs.Empty);
        }

        public void Cancel()
        {
            IsCancelled = true;
            Answered?.Invoke(this, EventArgs.Empty);
        }
    }

    public class SslErrorHandler : Java.Lang.Object
    {
        public bool IsCancelled { get; private set; }
        public bool IsProceeded { get; private set; }

        public void Cancel() { IsCancelled = true; }

        public void Proceed() { IsProceeded = true; }
    }

    public class WebView : Android.Widget.AbsoluteLayout
    {
        readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();
        readonly List<string> _scripts = new List<string>();

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public WebChromeClient WebChromeClient { get; private set; }

        public WebViewClient WebViewClient { get; private set; }

        /// <summary>The URL of the page (for HTML given as data: its base URL).</summary>
        public string Url { get; private set; }

        /// <summary>The HTML given as data, or null when the page was loaded from Url.</summary>
        public string Data { get; private set; }

        public string MimeType { get; private set; }

        /// <summary>Scripts run on the page ("javascript:" URLs), in order, since the page was loaded.</summary>
        public IReadOnlyList<string> Scripts => _scripts;

        public IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => _interfaces;

        /// <summary>What is searched for in the page, or null.</summary>
        public string SearchText { get; private set; }

        /// <summary>How many times the page's text holds SearchText.</summary>
        public int MatchCount { get; private set; }

        /// <summary>The match now highlighted (0-based), or -1.</summary>
        public int ActiveMatch { get; private set; } = -1;

        /// <summary>Raised when a new page is loaded.</summary>
        public event EventHandler PageChanged;

        public void SetWebChromeClient(WebChromeClient client)
        {
            WebChromeClient = client;
        }

        public void SetWebViewClient(WebViewClient client)
        {
            WebViewClient = client;
        }

        /// <summary>Loads a page, or runs a "javascript:" URL on the current page.</summary>
        public void LoadUrl(string url)
        {
            if (url != null && url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                _scripts.Add(url.Substring("javascript:".Length).Trim());
                return;
            }
            SetPage(url, null, null);
        }

        public void LoadData(string data, string mimeType, string encoding)
        {
            SetPage(null, data, mimeType);
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            SetPage(baseUrl, data, mimeType);
        }

        void SetPage(string url, string data, string mimeType)
        {
            Url = url;
            Data = data;
            MimeType = mimeType;
            _scripts.Clear();
            ClearMatches();
            WebViewClient?.OnPageFinished(this, url);
            PageChanged?.Invoke(this, EventArgs.Empty);
        }

        public void AddJavascriptInterface(Java.Lang.Object @object, string name)
        {
            _interfaces[name] = @object;
        }

        public void RemoveJavascriptInterface(string name)
        {
            _interfaces.Remove(name);
        }

        /// <summary>
        /// What page script does with <c>name.method(args)</c>: calls the interface's method exported under that name
        /// and marked [JavascriptInterface]; JavaScript is needed and the interface must be there.
        /// </summary>
        public object CallJavascriptInterface(string name, string method, params object[] args)
        {
            if (!Settings.JavaScriptEnabled)
                throw new InvalidOperationException("JavaScript is not enabled in this WebView");
            if (!_interfaces.TryGetValue(name, out var target))
                throw new InvalidOperationException(name + " is not defined");
            var found = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null
                    && (m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? m.Name) == method
                    && m.GetParameters().Length == args.Length);
            if (found == null)
                throw new InvalidOperationException(name + "." + method + " is not a function");
            return found.Invoke(target, args);
        }

        /// <summary>The page's text without its markup.</summary>
        public string GetPageText()
        {
            if (Data == null)
                return "";
            var text = Regex.Replace(Data, "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", " ");
            text = System.Net.WebUtility.HtmlDecode(text);
            return Regex.Replace(text, "\\s+", " ").Trim();
        }

        public void FindAllAsync(string find)
        {
            SearchText = find;
            MatchCount = string.IsNullOrEmpty(find) ? 0 : Regex.Matches(GetPageText(), Regex.Escape(find), RegexOptions.IgnoreCase).Count;
            ActiveMatch = MatchCount > 0 ? 0 : -1;
        }

        public void FindNext(bool forward)
        {
            if (MatchCount == 0)
                return;
            ActiveMatch = ((forward ? ActiveMatch + 1 : ActiveMatch - 1) + MatchCount) % MatchCount;
        }

        public void ClearMatches()
        {
            SearchText = null;
            MatchCount = 0;
            ActiveMatch = -1;
        }
    }
}
