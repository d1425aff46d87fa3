/*
 * Lets a behaviors-library trigger fire its actions on any routed event of a framework element. On
 * attach, it adds a handler for RoutedEvent either to the associated element or, when the trigger
 * sits on a behavior, to that behavior's element. Each raise of the event is passed on to the base
 * OnEvent. Any other kind of target makes attaching throw.
 */
using System;
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace iSiMAN5.App.Caliburn
{
    /// <summary>
    /// Supports per object events. For use with Blend.
    /// </summary>
    public class RoutedEventTrigger : EventTriggerBase<DependencyObject>
    {
        private RoutedEvent _routedEvent;

        /// <summary>
        /// Gets or sets the RoutedEvent to filter. 
        /// </summary>
        public RoutedEvent RoutedEvent
        {
            get
            {
                return _routedEvent;
            }
            set
            {
                _routedEvent = value;
            }
        }

        protected override void OnAttached()
        {
            Behavior behavior = AssociatedObject as Behavior;
            FrameworkElement associatedElement = AssociatedObject as FrameworkElement;

            if (behavior != null)
            {
                // When the trigger is placed on a behavior, the handler goes on the element the
                // behavior is attached to, not on the behavior itself.
                associatedElement = ((IAttachedObject)behavior).AssociatedObject as FrameworkElement;
            }

            if (associatedElement == null)
            {
                throw new ArgumentException("Routed Event trigger can only be associated to framework elements");
            }

            // RoutedEvent must be set before the trigger attaches. Setting it later adds no
            // handler, and a null event attaches silently.
            if (RoutedEvent != null)
            {
                associatedElement.AddHandler(RoutedEvent, new RoutedEventHandler(OnRoutedEvent));
            }
        }

        private void OnRoutedEvent(object sender, RoutedEventArgs args)
        {
            OnEvent(args);
        }

        /// <summary>
        /// This method needs RoutedEvent to be set; if it is null, reading Name throws.
        /// </summary>
        protected override string GetEventName()
        {
            return RoutedEvent.Name;
        }
    }
}
