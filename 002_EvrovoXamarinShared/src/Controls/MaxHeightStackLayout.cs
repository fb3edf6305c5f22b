/*
 * A StackLayout that limits its measured height to MaxHeight and animates HeightRequest whenever
 * MaxHeight changes. A MaxHeight of -1 lifts the limit: the layout grows to its natural height and
 * then clears HeightRequest. GetActualHeight finds the unlimited content height by clearing
 * HeightRequest and setting a flag that tells OnMeasure not to clamp. Each Height change pushes
 * IsExpandable out to its binding.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Controls
{
    public class MaxHeightStackLayout : StackLayout
    {
        public static BindableProperty MaxHeightProperty = BindableProperty.Create(
            "MaxHeight", typeof(int), typeof(MaxHeightStackLayout), 0,
            BindingMode.OneWay);

        private bool _skipMaxHeightMeasureCheck;

        public int MaxHeight
        {
            get { return (int) GetValue(MaxHeightProperty); }
            set { SetValue(MaxHeightProperty, value); }
        }

        public static BindableProperty IsExpandableProperty = BindableProperty.Create(
            "IsExpandable", typeof(bool), typeof(MaxHeightStackLayout), true,
            BindingMode.OneWayToSource);

        public bool IsExpandable
        {
            get { return (bool)GetValue(IsExpandableProperty); }
            set { SetValue(IsExpandableProperty, value); }
        }

        public MaxHeightStackLayout()
        {
            // MaxHeight still holds its default of 0 here, so the layout starts at zero height.
            HeightRequest = MaxHeight;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "MaxHeight")
            {
                var height = GetActualHeight();
                if (MaxHeight == -1)
                {
                    // Animates over 250 ms from the current Height to the natural height, then
                    // sets HeightRequest to -1 so later content changes resize the layout freely.
                    new Animation(v => HeightRequest = v, Height, height).Commit(this, "HeightAnimation", 16, 250, Easing.CubicOut, (final, canceled) => HeightRequest = -1d);
                } else
                {
                    // With 400 of content and MaxHeight 150 the target is 150; with 100 of content
                    // it is 100.
                    double finalHeight = Math.Min(height, MaxHeight);
                    new Animation(v => HeightRequest = v, Height, finalHeight).Commit(this, "HeightAnimation", 16, 250, Easing.CubicOut);
                }
            }
            if (propertyName == "Height")
            {
                
                // True when there is no limit or when the content is taller than what is shown.
                IsExpandable = MaxHeight == -1 || GetActualHeight() > Height;
            }
        }

        private double GetActualHeight()
        {
            var previousHeight = HeightRequest;
            HeightRequest = -1d;
            // Without this flag OnMeasure would clamp the result to MaxHeight.
            _skipMaxHeightMeasureCheck = true;
            var measured = Measure(Width, 1000d).Request;
            _skipMaxHeightMeasureCheck = false;
            var height = measured.Height;
            HeightRequest = previousHeight;
            return height;
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var sizeRequest = base.OnMeasure(widthConstraint, heightConstraint);
            // Any value of -1 or lower turns the limit off, while 0 clamps the height to zero.
            if (!_skipMaxHeightMeasureCheck && MaxHeight > -1)
            {
                if (sizeRequest.Request.Height > MaxHeight)
                {
                    var adjustedSize = sizeRequest.Request;
                    adjustedSize.Height = MaxHeight;
                    sizeRequest.Request = adjustedSize;
                }
            }

            return sizeRequest;
        }
    }
}
