/*
 * A trigger for Caliburn's action messages ("[Key F5]", "[Gesture Ctrl+S]") that runs its actions
 * when the key, with exactly the given modifier keys held, is pressed on the element.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace iSiMAN5.App.Caliburn.Input
{
    public class KeyTrigger : TriggerBase<UIElement>
    {
        public Key Key { get; set; }

        public ModifierKeys Modifiers { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewKeyDown += OnKeyDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewKeyDown -= OnKeyDown;
            base.OnDetaching();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key && Keyboard.Modifiers == Modifiers)
                InvokeActions(e);
        }
    }
}
