// Stand-in for Xamarin.Forms.BehaviorsPack.EventToCommandBehavior (package Xamarin.Forms.BehaviorsPack, not served):
// when the named event of its element fires, executes Command with CommandParameter, or, when no parameter is set,
// with the event args passed through EventArgsConverter.
using System;
using System.Globalization;
using System.Windows.Input;

namespace Xamarin.Forms.BehaviorsPack
{
    public class EventToCommandBehavior : ReceiveNotificationBehavior<VisualElement, EventArgs>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public IValueConverter EventArgsConverter { get; set; }

        protected override void OnReceived(object sender, EventArgs e)
        {
            var command = Command;
            if (command == null)
                return;

            object parameter = IsSet(CommandParameterProperty) ? CommandParameter
                : EventArgsConverter?.Convert(e, typeof(object), null, CultureInfo.CurrentUICulture);
            if (command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
