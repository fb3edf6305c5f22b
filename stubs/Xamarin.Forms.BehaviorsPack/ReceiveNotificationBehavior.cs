// Stand-in for Xamarin.Forms.BehaviorsPack.ReceiveNotificationBehavior<TType, TEventArgs> (package
// Xamarin.Forms.BehaviorsPack, not served): subscribes the event named EventName of the element it is attached to and
// hands each notification to OnReceived.
using System;
using System.Reflection;

namespace Xamarin.Forms.BehaviorsPack
{
    public abstract class ReceiveNotificationBehavior<TType, TEventArgs> : InheritBindingBehavior<TType>
        where TType : BindableObject
        where TEventArgs : EventArgs
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(ReceiveNotificationBehavior<TType, TEventArgs>), null, propertyChanged: OnEventNameChanged);

        BindableObject _associatedObject;
        EventInfo _eventInfo;
        Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        protected abstract void OnReceived(object sender, TEventArgs e);

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            _associatedObject = bindable;
            Subscribe();
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            Unsubscribe();
            _associatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (ReceiveNotificationBehavior<TType, TEventArgs>)bindable;
            behavior.Unsubscribe();
            behavior.Subscribe();
        }

        void Subscribe()
        {
            if (_associatedObject == null || string.IsNullOrEmpty(EventName))
                return;

            _eventInfo = _associatedObject.GetType().GetRuntimeEvent(EventName);
            if (_eventInfo == null)
                throw new ArgumentException($"{GetType().Name}: {_associatedObject.GetType().Name} has no event {EventName}.");

            // (object, EventArgs) binds to every handler type whose event args are reference types.
            var method = typeof(ReceiveNotificationBehavior<TType, TEventArgs>).GetTypeInfo().GetDeclaredMethod(nameof(OnEventRaised));
            _handler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(_associatedObject, _handler);
        }

        void Unsubscribe()
        {
            if (_eventInfo != null && _handler != null && _associatedObject != null)
                _eventInfo.RemoveEventHandler(_associatedObject, _handler);
            _eventInfo = null;
            _handler = null;
        }

        void OnEventRaised(object sender, EventArgs e)
        {
            OnReceived(sender, (TEventArgs)e);
        }
    }
}
