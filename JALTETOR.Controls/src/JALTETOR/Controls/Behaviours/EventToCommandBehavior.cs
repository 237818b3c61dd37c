/*
 * Bridges a view event to an ICommand. On attach it looks up the event named EventName on the
 * view's runtime type by reflection, builds a delegate to OnEvent of that event's own handler
 * type, and subscribes it. On detach it unsubscribes that same delegate. Command and
 * CommandParameter are read afresh on every raise, so bindings can change them while the behaviour
 * is attached, but EventName is read only at attach.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace JALTETOR.Controls.Behaviours
{
    /// <summary>
    /// Runs Command with CommandParameter whenever the attached view raises the event named
    /// EventName; a false CanExecute skips it.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        /// <summary>
        /// Kept from attach so detach can remove the very delegate that was added; removing a
        /// different delegate instance would leave the subscription in place.
        /// </summary>
        private EventInfo _eventInfo;
        private Delegate _handler;

        public string EventName
        {
            get => (string) GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand) GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // Throws ArgumentException when the view's type has no public event of that name, so a
            // misspelt EventName fails at attach, not at the first raise.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
                         ?? throw new ArgumentException($"{bindable.GetType().Name} has no event {EventName}");
            // CreateDelegate throws unless the event's sender and argument types can be passed as
            // OnEvent's object and EventArgs parameters.
            _handler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent))
                .CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Null when attach never got as far as finding the event; then there is nothing to
            // remove.
            _eventInfo?.RemoveEventHandler(bindable, _handler);
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            // A null Command makes the comparison false, so nothing runs; CanExecute and Execute
            // both get the same CommandParameter.
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }
}
