// Stand-in for the Android platform: the Java.* members that 003 and 005 call (Java.Lang, Java.IO, Java.Util, Java.Interop).
using System;
using System.Globalization;

namespace Java.Lang
{
    /// <summary>Base of every Android object; Dispose releases it.</summary>
    public class Object : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            Dispose(true);
            IsDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    /// <summary>A path on the phone's storage.</summary>
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }

        /// <summary>
        /// GetFullPath also resolves "." and ".." segments, unlike Java's getAbsolutePath, which
        /// only prefixes the working directory.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    /// <summary>A language and country, written "nl_NL" as Java does.</summary>
    public class Locale : Java.Lang.Object
    {
        static Locale _default;
        static Locale _format;

        public Locale(string language) : this(language, "")
        {
        }

        public Locale(string language, string country)
        {
            Language = (language ?? "").ToLowerInvariant();
            Country = (country ?? "").ToUpperInvariant();
        }

        public string Language { get; }

        public string Country { get; }

        /// <summary>The device language; the phone may set it, else it follows the machine's culture.</summary>
        public static Locale Default
        {
            get
            {
                if (_default == null)
                    _default = FromCulture(CultureInfo.CurrentCulture);
                return _default;
            }
            set
            {
                _default = value;
                _format = value;
            }
        }

        /// <summary>The locale used for one category (Format); the default when none was set.</summary>
        public static Locale GetDefault(Category category) => _format ?? Default;

        /// <summary>
        /// Setting the Display category replaces Locale.Default here, unlike Java, whose
        /// setDefault(Category, Locale) leaves getDefault() alone; GetDefault returns the Format
        /// locale for every category.
        /// </summary>
        public static void SetDefault(Category category, Locale locale)
        {
            if (category == Category.Format)
                _format = locale;
            else
                _default = locale;
        }

        /// <summary>Reads a BCP 47 tag such as "nl-NL".</summary>
        public static Locale ForLanguageTag(string languageTag)
        {
            // The last subtag becomes the country, so "en-US-POSIX" gives country POSIX, unlike
            // Java; null gives an empty locale where Java throws.
            var parts = (languageTag ?? "").Split('-');
            return new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
        }

        static Locale FromCulture(CultureInfo culture)
        {
            if (string.IsNullOrEmpty(culture.Name))
                return new Locale("en", "US");
            return ForLanguageTag(culture.Name);
        }

        public string ToLanguageTag() => Country.Length > 0 ? Language + "-" + Country : Language;

        public override string ToString() => Country.Length > 0 ? Language + "_" + Country : Language;

        public sealed class Category
        {
            readonly string _name;

            Category(string name) { _name = name; }

            public static readonly Category Display = new Category("DISPLAY");
            public static readonly Category Format = new Category("FORMAT");

            public override string ToString() => _name;
        }
    }

    /// <summary>A 128-bit identifier in its canonical lower-case text form.</summary>
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _value;

        UUID(Guid value) { _value = value; }

        /// <summary>Throws IllegalArgumentException on text that is not a UUID.</summary>
        public static UUID FromString(string name)
        {
            Guid value;
            // Only the canonical 8-4-4-4-12 form is accepted, after trimming, stricter than Java's
            // fromString; null throws IllegalArgumentException here, not NullPointerException.
            if (name == null || !Guid.TryParseExact(name.Trim(), "D", out value))
                throw new Java.Lang.IllegalArgumentException("Invalid UUID string: " + name);
            return new UUID(value);
        }

        public override bool Equals(object obj) => obj is UUID other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value.ToString("D");
    }
}

namespace Java.Interop
{
    /// <summary>Names the Java method a C# method is exported as (used for JavaScript interfaces).</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }

        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
