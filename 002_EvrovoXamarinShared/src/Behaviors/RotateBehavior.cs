/*
 * Rotates the attached view to the Rotation angle when its Rotate value becomes true, and back to
 * 0 when it becomes false. It reacts to the view's PropertyChanged notifications for Rotate.
 */
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;

namespace Evrovo.Xamarin.Shared.Behaviors
{
    public class RotateBehavior : InheritBindingBehavior<View>
    {
        public static readonly BindableProperty RotateProperty = BindableProperty.Create(nameof(Rotate), typeof(bool), typeof(RotateBehavior), false, BindingMode.OneWay);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(RotateBehavior), 0.0, BindingMode.OneWay);

        View _view;

        /// <summary>
        /// Reads and writes the value on the attached view rather than on the behavior, unlike
        /// Rotation.
        /// </summary>
        public bool Rotate
        {
            get => (bool)_view.GetValue(RotateProperty);
            set => _view.SetValue(RotateProperty, value);
        }

        public double Rotation
        {
            get => (double)GetValue(RotationProperty);
            set => SetValue(RotationProperty, value);
        }


        protected override void OnAttachedTo(View view)
        {
            _view = view;
            _view.PropertyChanged += OnPropertyChanged;
        }

        protected override void OnDetachingFrom(View view)
        {
            _view = null;
        }

        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Rotate))
            {
                // The angle comparisons skip an animation when the view is already at its target.
                // RotateTo is not awaited, so the handler returns while the rotation runs with its
                // default duration.
                if (Rotate && _view.Rotation != Rotation)
                    _view.RotateTo(Rotation);
                else if (!Rotate && _view.Rotation != 0)
                    _view.RotateTo(0);
            }
        }
    }
}
