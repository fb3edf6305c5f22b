// Stand-in for Xamarin.Forms.BehaviorsPack.InheritBindingBehavior<T> (package Xamarin.Forms.BehaviorsPack, not served):
// a behavior that takes the BindingContext of the element it is attached to, so its own bindings see the element's data.
namespace Xamarin.Forms.BehaviorsPack
{
    public class InheritBindingBehavior<T> : Behavior<T> where T : BindableObject
    {
        BindableObject _associatedObject;

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            _associatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnAssociatedObjectBindingContextChanged;
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            bindable.BindingContextChanged -= OnAssociatedObjectBindingContextChanged;
            _associatedObject = null;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        void OnAssociatedObjectBindingContextChanged(object sender, System.EventArgs e)
        {
            BindingContext = _associatedObject.BindingContext;
        }
    }
}
