// Stand-in for the Android platform: Android.Views (View, ViewGroup, MotionEvent, Window) and Android.Views.Animations.
// Views keep their properties and raise their events when the phone acts on them (touch, focus, layout, click).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Views
{
    /// <summary>Something on the screen.</summary>
    public class View : Java.Lang.Object
    {
        /// <summary>
        /// The focused view is one static field shared by every view in this stub, unlike Android,
        /// where each window keeps its own focused view.
        /// </summary>
        static View _focused;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public virtual Resources Resources => Context?.Resources ?? Resources.System;

        public int Id { get; set; }

        public ViewGroup Parent { get; internal set; }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public Drawable Background { get; set; }

        public ColorStateList BackgroundTintList { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public string ContentDescription { get; set; }

        public bool VerticalScrollBarEnabled { get; set; } = true;

        public virtual bool Enabled { get; set; } = true;

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        /// <summary>The animation last started on the view.</summary>
        public Android.Views.Animations.Animation Animation { get; private set; }

        public bool IsFocused => _focused == this;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public event EventHandler Click;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>Draws the background, the view itself and its children.</summary>
        public void Draw(Canvas canvas)
        {
            Background?.SetBounds(0, 0, Width, Height);
            Background?.Draw(canvas);
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void DispatchDraw(Canvas canvas)
        {
        }

        /// <summary>
        /// An id of 0 matches no view in this stub, while Android leaves out only NO_ID (-1).
        /// </summary>
        public virtual View FindViewById(int id) => Id == id && id != 0 ? this : null;

        /// <summary>The view's top-left corner on the screen, in pixels.</summary>
        public void GetLocationOnScreen(int[] location)
        {
            int x = 0, y = 0;
            for (View view = this; view != null; view = view.Parent)
            {
                x += view.Left;
                y += view.Top;
            }
            location[0] = x;
            location[1] = y;
        }

        public bool Post(Action action)
        {
            Looper.MainLooper.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.MainLooper.PostDelayed(action, delayMillis);
            return true;
        }

        /// <summary>
        /// This stub only records the animation, unlike Android, where it is played on the next
        /// draws.
        /// </summary>
        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
            Animation = animation;
        }

        /// <summary>Places the view; a change of bounds raises LayoutChange.</summary>
        public void Layout(int left, int top, int right, int bottom)
        {
            int oldLeft = Left, oldTop = Top, oldRight = Left + Width, oldBottom = Top + Height;
            Left = left;
            Top = top;
            Width = right - left;
            Height = bottom - top;
            OnLayout(oldLeft != left || oldTop != top || oldRight != right || oldBottom != bottom, left, top, right, bottom);
            if (oldLeft != left || oldTop != top || oldRight != right || oldBottom != bottom)
                LayoutChange?.Invoke(this, new LayoutChangeEventArgs(left, top, right, bottom, oldLeft, oldTop, oldRight, oldBottom));
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        /// <summary>A touch on the view: Touch handlers get it first.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // This stub calls Touch handlers even on a disabled view, and with no handler returns
            // false at once, unlike Android, which skips the listener when disabled and then runs
            // OnTouchEvent, which can click the view.
            var handler = Touch;
            if (handler == null)
                return false;
            var args = new TouchEventArgs(true, e);
            handler(this, args);
            return args.Handled;
        }

        public virtual bool PerformClick()
        {
            var handler = Click;
            handler?.Invoke(this, EventArgs.Empty);
            return handler != null;
        }

        /// <summary>Gives the view the focus, taking it from the view that had it.</summary>
        public bool RequestFocus()
        {
            // This stub gives focus to any view and always returns true, unlike Android, which
            // returns false for a view that is not focusable.
            if (_focused == this)
                return true;
            var previous = _focused;
            _focused = this;
            previous?.FocusChange?.Invoke(previous, new FocusChangeEventArgs(false));
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void ClearFocus()
        {
            if (_focused != this)
                return;
            _focused = null;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
                OldLeft = oldLeft;
                OldTop = oldTop;
                OldRight = oldRight;
                OldBottom = oldBottom;
            }

            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
            public int OldLeft { get; }
            public int OldTop { get; }
            public int OldRight { get; }
            public int OldBottom { get; }
        }
    }

    /// <summary>A view that holds other views.</summary>
    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child) => AddView(child, -1);

        public void AddView(View child, int index)
        {
            // A child that has a parent is moved here, unlike Android, which throws
            // IllegalStateException when the child already has a parent.
            child.Parent?.RemoveView(child);
            if (index < 0 || index > _children.Count)
                _children.Add(child);
            else
                _children.Insert(index, child);
            child.Parent = this;
        }

        public void RemoveView(View view)
        {
            if (_children.Remove(view))
                view.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children)
                child.Parent = null;
            _children.Clear();
        }

        public override View FindViewById(int id)
        {
            var self = base.FindViewById(id);
            if (self != null)
                return self;
            foreach (var child in _children)
            {
                var found = child.FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            foreach (var child in _children)
            {
                canvas.Save();
                canvas.Translate(child.Left, child.Top);
                child.Draw(canvas);
                canvas.Restore();
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        Mask = 255,
    }

    /// <summary>A touch: what happened and where (in pixels).</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float _x;
        readonly float _y;

        MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y)
        {
            DownTime = downTime;
            EventTime = eventTime;
            Action = action;
            _x = x;
            _y = y;
        }

        /// <summary>
        /// The metaState argument is dropped in this stub, unlike Android, which keeps it in the
        /// event.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent(downTime, eventTime, action, x, y);
        }

        public long DownTime { get; }

        public long EventTime { get; }

        public MotionEventActions Action { get; }

        public float GetX() => _x;

        public float GetY() => _y;
    }

    [Flags]
    public enum WindowManagerFlags
    {
        DimBehind = 0x00000002,
        Fullscreen = 0x00000400,
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }

        public float DimAmount { get; set; } = 1.0f;

        public WindowManagerFlags Flags { get; set; }
    }

    /// <summary>The window of an activity or dialog: its attributes and flags.</summary>
    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public void AddFlags(WindowManagerFlags flags)
        {
            Attributes.Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Attributes.Flags &= ~flags;
        }
    }
}

namespace Android.Views.Animations
{
    /// <summary>An animation resource (by its id).</summary>
    public class Animation : Java.Lang.Object
    {
        public Animation(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }
    }

    public static class AnimationUtils
    {
        /// <summary>
        /// No resource is read in this stub: any id gives an animation, unlike Android, which
        /// inflates the animation resource and throws Resources.NotFoundException for an unknown
        /// id.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id) => new Animation(id);
    }
}
