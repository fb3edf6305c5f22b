// Stand-in for the Android platform: the Android part of SignaturePad, the renderer of the pad's canvas
// (SignaturePadCanvasView in stubs/Plugins). It keeps the strokes a finger draws on it, each in the pad's stroke colour
// and width when it began, draws them over what lies below, and erases them when the pad is cleared.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SignaturePad.Forms.SignaturePadCanvasView), typeof(SignaturePad.Forms.SignaturePadCanvasRenderer))]

namespace SignaturePad.Forms
{
    public class SignaturePadCanvasRenderer : ViewRenderer<SignaturePadCanvasView, View>
    {
        readonly List<(Paint paint, List<(float x, float y)> points)> _strokes = new List<(Paint, List<(float, float)>)>();

        public SignaturePadCanvasRenderer(Context context) : base(context)
        {
        }

        SignaturePadView Pad => Element?.Parent as SignaturePadView;

        protected override void OnElementChanged(ElementChangedEventArgs<SignaturePadCanvasView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement?.Parent is SignaturePadView oldPad)
                oldPad.Cleared -= PadCleared;
            if (Pad != null)
                Pad.Cleared += PadCleared;
        }

        void PadCleared(object sender, EventArgs e) => _strokes.Clear();

        /// <summary>A finger down starts a stroke; each move and the lift add a point to it.</summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (Pad == null)
                return false;
            if (e.Action == MotionEventActions.Down)
                _strokes.Add((new Paint { Color = Pad.StrokeColor.ToAndroid(), StrokeWidth = Pad.StrokeWidth * Resources.DisplayMetrics.Density }, new List<(float, float)>()));
            if (_strokes.Count > 0)
                _strokes[_strokes.Count - 1].points.Add((e.GetX(), e.GetY()));
            return true;
        }

        protected override void OnDraw(Canvas canvas)
        {
            foreach (var (paint, points) in _strokes)
                for (int i = 1; i < points.Count; i++)
                    canvas.DrawLine(points[i - 1].x, points[i - 1].y, points[i].x, points[i].y, paint);
        }
    }
}
