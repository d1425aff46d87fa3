/*
 * Moves keyboard focus between screen elements from bindings. FocusElement names a control that
 * gets focus each time its host loads. IsFocused mirrors an element's focus state in both
 * directions. IsFocusedChanged hooks GotFocus and LostFocus the first time the value leaves null,
 * so later focus changes write true or false back to the binding. A true value given while the
 * element is hidden waits in IsVisibleChanged until the element becomes visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace iSiMAN5.App.Controls.AttachedProperties
{
    internal class UIElementAttachedProperties
    {
        public static readonly DependencyProperty FocusElementProperty =
            DependencyProperty.RegisterAttached("FocusElement", typeof(UIElement), typeof(UIElementAttachedProperties),
                new FrameworkPropertyMetadata(null, FocusElementChanged));

        public static void SetFocusElement(DependencyObject element, UIElement value)
        {
            element.SetValue(FocusElementProperty, value);
        }

        public static UIElement GetFocusElement(DependencyObject element)
        {
            return (UIElement)element.GetValue(FocusElementProperty);
        }

        /// <summary>
        /// Acts only on a FrameworkElement host with a UIElement target. Every Loaded raised
        /// afterwards queues one focus request, so a view that loads again focuses the target
        /// again.
        /// </summary>
        private static void FocusElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (d is FrameworkElement el)
                if (args.NewValue is UIElement control)
                    el.Loaded += (o, e) =>
                    {
                        // ContextIdle runs after pending layout and rendering work, by which time
                        // the target is displayed and can take focus.
                        el.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                        {
                            // The largest index asks for the caret after the last character, so
                            // typing continues the existing text.
                            if (control is TextBox textBox) textBox.CaretIndex = int.MaxValue;

                            control.Focus();
                        }));
                    };
        }

        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool?), typeof(UIElementAttachedProperties),
                new FrameworkPropertyMetadata(IsFocusedChanged)
                {
                    BindsTwoWayByDefault = true
                });

        public static bool? GetIsFocused(DependencyObject element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (bool?)element.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject element, bool? value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(IsFocusedProperty, value);
        }

        private static void IsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var frameworkElement = (FrameworkElement)d;
            // The default value is null, so this branch runs only on the first assignment and
            // later changes never add the focus handlers twice.
            if (e.OldValue == null)
            {
                frameworkElement.GotFocus += FrameworkElement_GotFocus;
                frameworkElement.LostFocus += FrameworkElement_LostFocus;
            }

            // A hidden element cannot take focus, so the request is retried from IsVisibleChanged
            // once the element is shown.
            if (!frameworkElement.IsVisible) frameworkElement.IsVisibleChanged += IsVisibleChanged;

            if (e.NewValue != null && (bool)e.NewValue) frameworkElement.Focus();
        }

        private static void IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var frameworkElement = (FrameworkElement)sender;
            if (frameworkElement.IsVisible && (bool?)((FrameworkElement)sender).GetValue(IsFocusedProperty) == true)
            {
                // Unsubscribes once focus has been given, so later visibility changes leave focus
                // alone.
                frameworkElement.IsVisibleChanged -= IsVisibleChanged;
                frameworkElement.Focus();
            }
        }

        private static void FrameworkElement_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus events bubble up from child elements; comparing the two sources keeps a
            // child's focus from being written to this element.
            if (e.Source == e.OriginalSource) ((FrameworkElement)sender).SetValue(IsFocusedProperty, true);
        }

        private static void FrameworkElement_LostFocus(object sender, RoutedEventArgs e)
        {
            if (e.Source == e.OriginalSource) ((FrameworkElement)sender).SetValue(IsFocusedProperty, false);
        }
    }
}
