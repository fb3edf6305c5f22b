// Stand-in for the Android platform: Android.Widget (TextView, EditText, Button, ImageView, SearchView, ListView,
// LinearLayout, AbsoluteLayout) and Android.Text. Widgets keep what they are given and raise their events.
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 0x00000001,
        ClassNumber = 0x00000002,
        TextVariationEmailAddress = 0x00000020,
        TextVariationPassword = 0x00000080,
    }

    /// <summary>The laid-out lines of a text view's text.</summary>
    public abstract class Layout : Java.Lang.Object
    {
        public abstract int LineCount { get; }

        public abstract int GetEllipsisCount(int line);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public string Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    /// <summary>Shows text; setting Text raises TextChanged.</summary>
    public class TextView : View
    {
        string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => _text;
            set
            {
                var old = _text;
                _text = value ?? "";
                // Listeners are told only when the text differs from the old text; Android's
                // setText notifies them even when the new text equals the old.
                if (old != _text)
                    TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(_text, 0, old.Length, _text.Length));
            }
        }

        public string Hint { get; set; }

        public Color TextColor { get; private set; } = Color.Black;

        public Typeface Typeface { get; private set; } = Typeface.Default;

        public TypefaceStyle TypefaceStyle { get; private set; }

        public Android.Text.InputTypes InputType { get; set; } = Android.Text.InputTypes.ClassText;

        public PaintFlags PaintFlags { get; set; }

        public int MaxLines { get; private set; } = int.MaxValue;

        public bool IsSingleLine { get; private set; }

        /// <summary>Null until the text is laid out; the stand-in lays out no text.</summary>
        public Android.Text.Layout Layout => null;

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
            TypefaceStyle = style;
        }

        public void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }

        public void SetSingleLine(bool singleLine)
        {
            IsSingleLine = singleLine;
            if (singleLine)
                MaxLines = 1;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public int SelectionStart { get; private set; }

        public int SelectionEnd { get; private set; }

        public void SetSelection(int start, int stop)
        {
            // A bad range throws .NET's IndexOutOfRangeException here, where Android throws
            // Java.Lang.IndexOutOfBoundsException.
            if (start < 0 || stop > Text.Length || start > stop)
                throw new IndexOutOfRangeException("setSelection " + start + ", " + stop + " out of range of " + Text.Length);
            SelectionStart = start;
            SelectionEnd = stop;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public Color? ColorFilter { get; private set; }

        public PorterDuff.Mode? ColorFilterMode { get; private set; }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            ColorFilter = color;
            ColorFilterMode = mode;
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height, int x, int y) : base(width, height)
            {
                X = x;
                Y = y;
            }

            public int X { get; set; }

            public int Y { get; set; }
        }
    }

    /// <summary>A search field: a magnifier icon and a plate holding the query text.</summary>
    public class SearchView : LinearLayout
    {
        readonly EditText _queryText;

        public SearchView(Context context) : base(context)
        {
            var magIcon = new ImageView(context) { Id = Android.Content.Res.Resources.Identifier("android:id/search_mag_icon") };
            var plate = new LinearLayout(context) { Id = Android.Content.Res.Resources.Identifier("android:id/search_plate") };
            _queryText = new EditText(context) { Id = Android.Content.Res.Resources.Identifier("android:id/search_src_text") };
            plate.AddView(_queryText);
            AddView(magIcon);
            AddView(plate);
        }

        public string Query => _queryText.Text;

        public string QueryHint
        {
            get => _queryText.Hint;
            set => _queryText.Hint = value;
        }

        /// <summary>
        /// The submit argument is ignored, so the query is only put in the text field; Android's
        /// SearchView also submits the query when submit is true.
        /// </summary>
        public void SetQuery(string query, bool submit)
        {
            _queryText.Text = query;
        }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context)
        {
        }
    }
}
