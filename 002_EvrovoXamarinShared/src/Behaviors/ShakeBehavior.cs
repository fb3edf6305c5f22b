/*
 * Shakes the attached view sideways each time its Shaking value is set to true, using the coerce
 * callback as the trigger.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;

namespace Evrovo.Xamarin.Shared.Behaviors
{
    public class ShakeBehavior : InheritBindingBehavior<View>
    {
        public static readonly BindableProperty ShakingProperty = BindableProperty.Create("Shaking", typeof(bool), typeof(ShakeBehavior), false, BindingMode.OneWay, null, null, null, CoerceShaking);


        View _view;
        bool _shaking;

        /// <summary>
        /// Four 100 ms translations move the view 10 units right, 10 left, 10 right and back to 0,
        /// about 400 ms in all. A true set while _shaking is still true is ignored, not queued.
        /// </summary>
        async void Shake()
        {
            if (!_shaking)
            {
                _shaking = true;
                await _view.TranslateTo(10, 0, 100);
                await _view.TranslateTo(-10, 0, 100);
                await _view.TranslateTo(10, 0, 100);
                await _view.TranslateTo(0, 0, 100);
                _shaking = false;
            }
        }


        private static object CoerceShaking(BindableObject bindable, object value)
        {
            ShakeBehavior control = (ShakeBehavior)bindable;
            if ((bool)value == true)
            {
                control.Shake();
            }
            // The value is returned unchanged, so Shaking stays true until something sets it to
            // false.
            return value;
        }



        protected override void OnDetachingFrom(BindableObject bindable)
        {
            base.OnDetachingFrom(bindable);
            _view = null;
        }


        protected override void OnAttachedTo(BindableObject bindable)
        {
            // The view is kept first: the base applies the bindings, and a bound Shaking of true shakes it.
            _view = (View)bindable;

            base.OnAttachedTo(bindable);
        }
    }
}
