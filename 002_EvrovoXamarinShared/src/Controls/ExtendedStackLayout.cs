/*
 * Keeps a StackLayout at a fixed aspect ratio by deriving one dimension from the other each time
 * it is given a size. With LeadingAxis x the height becomes width × AspectRatio and is written to
 * HeightRequest; with y the width becomes height × AspectRatio and goes to WidthRequest. For
 * example, width 300 and ratio 0.5 give a height of 150.
 */
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Controls
{
    public class ExtendedStackLayout : StackLayout
    {
        public static BindableProperty AspectRatioProperty = BindableProperty.Create(propertyName: "AspectRatio", returnType: typeof(double), declaringType: typeof(ExtendedStackLayout), defaultValue: 1.0);
        /// <summary>
        /// The default x makes width the driving dimension.
        /// </summary>
        public static BindableProperty LeadingAxisProperty = BindableProperty.Create(propertyName: "LeadingAxis", returnType: typeof(LeadingAxisType), declaringType: typeof(ExtendedStackLayout), defaultValue: LeadingAxisType.x);

        public enum LeadingAxisType
        {
            x = 1,
            y = 2
        }

        public double AspectRatio
        {
            get { return (double)this.GetValue(AspectRatioProperty); }
            set
            {
                this.SetValue(AspectRatioProperty, value);
            }
        }

        public LeadingAxisType LeadingAxis
        {
            get { return (LeadingAxisType)this.GetValue(LeadingAxisProperty); }
            set
            {
                this.SetValue(LeadingAxisProperty, value);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Xamarin.Forms reports -1 before a view is laid out, so no ratio is applied until a
            // real width arrives.
            if (width > -1.0d)
            {
                if (LeadingAxis == LeadingAxisType.x)
                {
                    height = width * AspectRatio;
                    // Setting the request makes the parent lay the view out again with the derived
                    // height.
                    HeightRequest = height;
                }
                else if (LeadingAxis == LeadingAxisType.y)
                {
                    width = height * AspectRatio;
                    WidthRequest = width;
                }
            }

            base.OnSizeAllocated(width, height);
        }
    }
}
