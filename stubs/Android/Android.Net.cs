// Stand-in for the Android platform: Android.Net (Uri), Android.Net.Http (SslError) and AndroidX.Core.Content (FileProvider).
using System;
using System.Collections.Generic;

namespace Android.Net
{
    /// <summary>A URI as text ("https://...", "file:///...", "content://...").</summary>
    public class Uri : Java.Lang.Object
    {
        readonly string _text;

        Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString)
        {
            if (uriString == null)
                throw new ArgumentNullException(nameof(uriString));
            return new Uri(uriString);
        }

        public string Scheme
        {
            get
            {
                int colon = _text.IndexOf(':');
                return colon > 0 ? _text.Substring(0, colon) : null;
            }
        }

        public override bool Equals(object obj) => obj is Uri other && other._text == _text;

        public override int GetHashCode() => _text.GetHashCode();

        public override string ToString() => _text;
    }
}

namespace Android.Net.Http
{
    public enum SslErrorType
    {
        Notyetvalid = 0,
        Expired = 1,
        Idmismatch = 2,
        Untrusted = 3,
        DateInvalid = 4,
        Invalid = 5,
    }

    /// <summary>A certificate error met while loading a URL.</summary>
    public class SslError : Java.Lang.Object
    {
        public SslError(SslErrorType error, string url)
        {
            PrimaryError = error;
            Url = url;
        }

        public SslErrorType PrimaryError { get; }

        public string Url { get; }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>Gives content:// URIs for the app's files, under an authority the manifest declares.</summary>
    public static class FileProvider
    {
        static readonly Dictionary<string, string> _paths = new Dictionary<string, string>();

        /// <summary>Throws IllegalArgumentException for an authority the manifest does not declare (when one was read).</summary>
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            var authorities = Android.Runtime.DeviceHost.FileProviderAuthorities;
            if (authorities.Count > 0 && !authorities.Contains(authority))
                throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);

            var path = file.AbsolutePath;
            var storage = System.IO.Path.GetFullPath(Android.OS.Environment.ExternalStorageDirectory.Path);
            // In AndroidX the path names come from the provider's XML configuration, and a file
            // under no configured root throws IllegalArgumentException; here any file gets the
            // fixed name external or root and never throws.
            var relative = path.StartsWith(storage, StringComparison.Ordinal) ? "external" + path.Substring(storage.Length).Replace('\\', '/') : "root" + path.Replace('\\', '/');
            var uri = Android.Net.Uri.Parse("content://" + authority + "/" + string.Join("/", Array.ConvertAll(relative.Split('/'), System.Uri.EscapeDataString)));
            lock (_paths)
                _paths[uri.ToString()] = path;
            return uri;
        }

        internal static string GetPath(Android.Net.Uri uri)
        {
            lock (_paths)
                return uri != null && _paths.TryGetValue(uri.ToString(), out var path) ? path : null;
        }
    }
}
