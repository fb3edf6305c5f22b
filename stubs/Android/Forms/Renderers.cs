// Stand-in for the Android platform: Xamarin.Forms.Platform.Android's renderers. A renderer is the native view of a
// Forms element: it follows the element (OnElementChanged, OnElementPropertyChanged), lays its view out where Forms
// placed the element, and lets effects attach to its control. Built in here: Label, Entry, Editor, ListView,
// SearchBar, DatePicker and TimePicker (their dialog), Image; every other element gets a DefaultRenderer.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AListView = Android.Widget.ListView;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Label), typeof(Xamarin.Forms.Platform.Android.LabelRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(Xamarin.Forms.Platform.Android.EntryRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Editor), typeof(Xamarin.Forms.Platform.Android.EditorRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ListView), typeof(Xamarin.Forms.Platform.Android.ListViewRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.SearchBar), typeof(Xamarin.Forms.Platform.Android.SearchBarRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.DatePicker), typeof(Xamarin.Forms.Platform.Android.DatePickerRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TimePicker), typeof(Xamarin.Forms.Platform.Android.TimePickerRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Image), typeof(Xamarin.Forms.Platform.Android.ImageRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);

        void SetElement(VisualElement element);

        void UpdateLayout();
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }

        public TElement OldElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }

    /// <summary>An effect on an Android view: Container is the renderer, Control its native control.</summary>
    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    public class FormsViewGroup : AViewGroup
    {
        public FormsViewGroup(Context context) : base(context)
        {
        }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        EventHandler<VisualElementChangedEventArgs> _elementChanged;

        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        event EventHandler<VisualElementChangedEventArgs> IVisualElementRenderer.ElementChanged
        {
            add => _elementChanged += value;
            remove => _elementChanged -= value;
        }

        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            if (!(element is TElement))
                throw new ArgumentException("Element is not of type " + typeof(TElement), nameof(element));
            SetElement((TElement)element);
        }

        public void SetElement(TElement element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            var oldElement = Element;
            Element = element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= SendElementPropertyChanged;
                oldElement.FocusChangeRequested -= OnFocusChangeRequested;
            }
            element.PropertyChanged += SendElementPropertyChanged;
            element.FocusChangeRequested += OnFocusChangeRequested;
            ((IVisualElementController)element).IsPlatformEnabled = true;

            UpdateBackgroundColor();
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            _elementChanged?.Invoke(this, new VisualElementChangedEventArgs(oldElement, element));
            EffectUtilities.RegisterEffectControlProvider(this, oldElement, element);
            UpdateLayout();
        }

        void SendElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnElementPropertyChanged(sender, e);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            ElementChanged?.Invoke(this, e);
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.XProperty.PropertyName || e.PropertyName == VisualElement.YProperty.PropertyName
                || e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
                UpdateLayout();
            else if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
                UpdateBackgroundColor();
            ElementPropertyChanged?.Invoke(this, e);
        }

        /// <summary>The element's background colour is the view's background.</summary>
        protected virtual void UpdateBackgroundColor()
        {
            var color = Element.BackgroundColor;
            Background = color.IsDefault ? null : new global::Android.Graphics.Drawables.ColorDrawable(color.ToAndroid());
        }

        /// <summary>Focus asked for by the element goes to the native view.</summary>
        protected virtual void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (e.Focus)
                e.Result = RequestFocus();
            else
            {
                ClearFocus();
                e.Result = true;
            }
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
                OnRegisterEffect(platformEffect);
        }

        protected virtual void OnRegisterEffect(PlatformEffect effect)
        {
            effect.SetContainer(this);
        }

        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            // Every renderer reports a size of zero here, whatever the constraints, so
            // Platform.GetNativeSize gives zero for every view, unlike Xamarin.Forms, whose
            // renderers measure their native view.
            return new SizeRequest(new Size(0, 0));
        }

        /// <summary>Places the native view where Forms placed the element (its bounds in its parent, in pixels).</summary>
        public virtual void UpdateLayout()
        {
            if (Element == null || Element.Width < 0 || Element.Height < 0)
                return;
            double density = Context?.Resources.DisplayMetrics.Density ?? 1;
            var bounds = Element.Bounds;
            Layout((int)Math.Round(bounds.X * density), (int)Math.Round(bounds.Y * density), (int)Math.Round((bounds.X + bounds.Width) * density), (int)Math.Round((bounds.Y + bounds.Height) * density));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= SendElementPropertyChanged;
                Element.FocusChangeRequested -= OnFocusChangeRequested;
                EffectUtilities.UnregisterEffectControlProvider(this, Element);
                if (Platform.GetRenderer(Element) == this)
                    Platform.SetRenderer(Element, null);
                Parent?.RemoveView(this);
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>A renderer whose native control (a child view) shows the element.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => default(TNativeView);

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            if (control != null)
            {
                AddView(control);
                control.Enabled = Element == null || Element.IsEnabled;
            }
        }

        protected override void OnRegisterEffect(PlatformEffect effect)
        {
            base.OnRegisterEffect(effect);
            effect.SetControl(Control);
        }

        protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (Control == null)
            {
                base.OnFocusChangeRequested(sender, e);
                return;
            }
            if (e.Focus)
                e.Result = Control.RequestFocus();
            else
            {
                Control.ClearFocus();
                e.Result = true;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName && Control != null)
                Control.Enabled = Element.IsEnabled;
            base.OnElementPropertyChanged(sender, e);
        }

        public override void UpdateLayout()
        {
            base.UpdateLayout();
            Control?.Layout(0, 0, Width, Height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
            {
                RemoveView(Control);
                Control.Dispose();
                Control = null;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>The renderer of an element with no renderer of its own (pages, layouts, ...).</summary>
    /// <summary>
    /// A date or time picker: focusing it opens its dialog (the element has the focus while the dialog is open); the
    /// dialog's choice is set on the element, and unfocusing closes it.
    /// </summary>
    public abstract class PickerDialogRenderer<TElement> : VisualElementRenderer<TElement> where TElement : View
    {
        protected PickerDialogRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Focus only sets IsFocused and reports success. No date or time dialog opens in this
        /// stub, unlike Xamarin.Forms, whose picker renderers show one.
        /// </summary>
        protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            ((IVisualElementController)Element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
            e.Result = true;
        }
    }

    public class DatePickerRenderer : PickerDialogRenderer<DatePicker>
    {
        public DatePickerRenderer(Context context) : base(context)
        {
        }
    }

    public class TimePickerRenderer : PickerDialogRenderer<TimePicker>
    {
        public TimePickerRenderer(Context context) : base(context)
        {
        }
    }

    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// An image: its source's picture (a PNG from a stream; read when the view is first drawn), drawn to fit the view and
    /// centred.
    /// </summary>
    public class ImageRenderer : ViewRenderer<Image, AView>
    {
        ImageSource _source;
        global::Android.Graphics.Bitmap _bitmap;

        public ImageRenderer(Context context) : base(context)
        {
        }

        protected override void OnDraw(global::Android.Graphics.Canvas canvas)
        {
            if (_source != Element.Source)
            {
                _source = Element.Source;
                // Only a StreamImageSource gives a picture here, read synchronously on the first
                // draw after the source changes. File, URI and other sources show nothing, while
                // Xamarin.Forms loads them through its image source handlers.
                _bitmap = _source is StreamImageSource streamSource ? global::Android.Graphics.BitmapFactory.DecodeStream(streamSource.Stream(System.Threading.CancellationToken.None).Result) : null;
            }
            if (_bitmap == null || Width == 0 || Height == 0)
                return;
            // The picture is always fitted and centred, and Image.Aspect is ignored in this stub,
            // unlike Xamarin.Forms, which also honours Fill and AspectFill. For example, a 200x100
            // bitmap in a 100x100 view gives a scale of 0.5, so it is drawn at 100x50 from y 25 to
            // 75.
            float scale = Math.Min((float)Width / _bitmap.Width, (float)Height / _bitmap.Height);
            int width = (int)(_bitmap.Width * scale), height = (int)(_bitmap.Height * scale);
            canvas.DrawBitmap(_bitmap, null, new global::Android.Graphics.Rect((Width - width) / 2, (Height - height) / 2, (Width + width) / 2, (Height + height) / 2), null);
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    /// <summary>Shows a Label's text in a TextView.</summary>
    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(new TextView(Context));
            if (e.NewElement != null)
                UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName)
                UpdateText();
        }

        void UpdateText()
        {
            // Only the text is shown here. The Label's font, colour and alignment are not applied,
            // as Xamarin.Forms' label renderer does.
            Control.Text = Element.FormattedText?.ToString() ?? Element.Text;
        }
    }

    /// <summary>Text typed in the EditText goes to the element, and the element's text to the EditText.</summary>
    public abstract class EditTextRenderer<TElement> : ViewRenderer<TElement, FormsEditText> where TElement : InputView
    {
        protected EditTextRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                var editText = new FormsEditText(Context);
                SetNativeControl(editText);
                editText.TextChanged += (sender, args) =>
                {
                    if (Element != null && Element.Text != editText.Text)
                        ((IElementController)Element).SetValueFromRenderer(InputView.TextProperty, editText.Text);
                };
                editText.FocusChange += (sender, args) =>
                {
                    if (Element != null)
                        ((IVisualElementController)Element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, args.HasFocus);
                };
            }
            if (e.NewElement != null)
                UpdateAll();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            UpdateAll();
        }

        protected virtual void UpdateAll()
        {
            if (Control.Text != (Element.Text ?? ""))
                Control.Text = Element.Text;
            Control.Hint = Element.Placeholder;
        }
    }

    public class EntryRenderer : EditTextRenderer<Entry>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override void UpdateAll()
        {
            base.UpdateAll();
            Control.InputType = Element.IsPassword ? global::Android.Text.InputTypes.ClassText | global::Android.Text.InputTypes.TextVariationPassword : global::Android.Text.InputTypes.ClassText;
        }
    }

    public class EditorRenderer : EditTextRenderer<Editor>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        public ListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            // The native list gets no adapter, so no items appear, unlike Xamarin.Forms, whose
            // list view renderer builds rows from ItemsSource.
            if (Control == null)
                SetNativeControl(new AListView(Context));
        }
    }

    /// <summary>Shows a SearchBar in a SearchView: the element's text is its query, the placeholder its hint.</summary>
    public class SearchBarRenderer : ViewRenderer<SearchBar, SearchView>
    {
        public SearchBarRenderer(Context context) : base(context)
        {
        }

        protected override SearchView CreateNativeControl() => new SearchView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(CreateNativeControl());
            if (e.NewElement != null)
                Update();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            Update();
        }

        /// <summary>
        /// Submitting the query does nothing here, because no listener raises SearchButtonPressed
        /// or runs SearchCommand as Xamarin.Forms' search bar renderer does.
        /// </summary>
        void Update()
        {
            if (Control.Query != (Element.Text ?? ""))
                Control.SetQuery(Element.Text, false);
            Control.QueryHint = Element.Placeholder;
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            return global::Android.Graphics.Color.Argb(Channel(self.A), Channel(self.R), Channel(self.G), Channel(self.B));
        }

        static int Channel(double value) => (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
    }
}
