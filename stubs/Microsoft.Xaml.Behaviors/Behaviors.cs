// Stand-in for the package Microsoft.Xaml.Behaviors.Wpf, which is not served here: behaviors,
// triggers and actions with their attach/detach hooks and event-driven invocation.
using System;
using System.Reflection;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>Adds behaviour to the object it is attached to.</summary>
    public abstract class Behavior : AttachedObjectBase
    {
        internal Behavior(Type associatedType) : base(associatedType) { }

        public DependencyObject AssociatedObject => AssociatedObjectCore;

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        internal override void OnAttachedCore() => OnAttached();
        internal override void OnDetachingCore() => OnDetaching();
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }

        protected new T AssociatedObject => (T)AssociatedObjectCore;
    }

    /// <summary>Something a trigger runs when it fires.</summary>
    public abstract class TriggerAction : AttachedObjectBase
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(TriggerAction), new PropertyMetadata(true));

        internal TriggerAction(Type associatedType) : base(associatedType) { }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        protected DependencyObject AssociatedObject => AssociatedObjectCore;

        /// <summary>
        /// This stub checks only IsEnabled; in the library an action also does not run while its
        /// associated UIElement is disabled.
        /// </summary>
        internal void CallInvoke(object parameter)
        {
            if (IsEnabled)
                Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        internal override void OnAttachedCore() => OnAttached();
        internal override void OnDetachingCore() => OnDetaching();
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction() : base(typeof(T)) { }

        protected new T AssociatedObject => (T)AssociatedObjectCore;
    }

    /// <summary>Runs its actions when the condition it watches occurs.</summary>
    [System.Windows.Markup.ContentProperty("Actions")]
    public abstract class TriggerBase : AttachedObjectBase
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        internal TriggerBase(Type associatedType) : base(associatedType)
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public DependencyObject AssociatedObject => AssociatedObjectCore;

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        /// <summary>Runs every action in order with the given parameter.</summary>
        protected void InvokeActions(object parameter)
        {
            // In the library, a PreviewInvoke event is raised first and can cancel the actions;
            // this stub has no such event and always runs them.
            foreach (var action in Actions)
                action.CallInvoke(parameter);
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        internal override void OnAttachedCore()
        {
            OnAttached();
            Actions.Attach(AssociatedObjectCore);
        }

        internal override void OnDetachingCore()
        {
            OnDetaching();
            Actions.Detach();
        }
    }

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected TriggerBase() : base(typeof(T)) { }

        protected new T AssociatedObject => (T)AssociatedObjectCore;
    }

    /// <summary>A trigger that fires on a named CLR event of its source (by default the associated object).</summary>
    public abstract class EventTriggerBase : TriggerBase
    {
        public static readonly DependencyProperty SourceObjectProperty =
            DependencyProperty.Register("SourceObject", typeof(object), typeof(EventTriggerBase), new PropertyMetadata(null, OnSourceObjectChanged));

        private object _hookedSource;
        private EventInfo _hookedEvent;
        private Delegate _handler;

        /// <summary>
        /// The source type is ignored here, so a SourceObject of any type is accepted, and there is
        /// no SourceName. The library checks the source against this type and throws if it does not
        /// match.
        /// </summary>
        internal EventTriggerBase(Type sourceType) : base(typeof(DependencyObject))
        {
        }

        public object SourceObject
        {
            get => GetValue(SourceObjectProperty);
            set => SetValue(SourceObjectProperty, value);
        }

        public object Source => SourceObject ?? AssociatedObject;

        protected abstract string GetEventName();

        protected virtual void OnEvent(EventArgs eventArgs) => InvokeActions(eventArgs);

        protected override void OnAttached()
        {
            base.OnAttached();
            Hook(Source);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            Unhook();
        }

        /// <summary>Called when the event name changes, to re-register on the current source.</summary>
        protected void RegisterEvent()
        {
            Unhook();
            if (AssociatedObject != null)
                Hook(Source);
        }

        private static void OnSourceObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (EventTriggerBase)d;
            if (trigger.AssociatedObject != null)
                trigger.RegisterEvent();
        }

        private void Hook(object source)
        {
            var name = GetEventName();
            if (source == null || string.IsNullOrEmpty(name))
                return;
            var ev = source.GetType().GetEvent(name);
            if (ev == null)
                throw new ArgumentException("The event " + name + " is not found on " + source.GetType().Name + ".");
            var invoke = typeof(EventTriggerBase).GetMethod(nameof(OnEventImpl), BindingFlags.NonPublic | BindingFlags.Instance);
            _handler = Delegate.CreateDelegate(ev.EventHandlerType, this, invoke);
            ev.AddEventHandler(source, _handler);
            _hookedSource = source;
            _hookedEvent = ev;
        }

        private void Unhook()
        {
            if (_hookedEvent != null)
                _hookedEvent.RemoveEventHandler(_hookedSource, _handler);
            _hookedSource = null;
            _hookedEvent = null;
            _handler = null;
        }

        private void OnEventImpl(object sender, EventArgs eventArgs) => OnEvent(eventArgs);
    }

    public abstract class EventTriggerBase<T> : EventTriggerBase where T : class
    {
        protected EventTriggerBase() : base(typeof(T)) { }

        public new T Source => (T)base.Source;
    }

    /// <summary>Fires on the event named by EventName.</summary>
    public class EventTrigger : EventTriggerBase<object>
    {
        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register("EventName", typeof(string), typeof(EventTrigger), new FrameworkPropertyMetadata("Loaded", (d, e) => ((EventTrigger)d).RegisterEvent()));

        public EventTrigger() { }

        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        protected override string GetEventName() => EventName;
    }
}
