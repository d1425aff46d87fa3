// Stand-in for the package MahApps.Metro, which is not served here (a UI suite): the dialog
// coordinator, shown here with plain WPF message boxes instead of in-window dialogs.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative = 0,
        AffirmativeAndNegative = 1,
        AffirmativeAndNegativeAndSingleAuxiliary = 2,
        AffirmativeAndNegativeAndDoubleAuxiliary = 3
    }

    public enum MessageDialogResult
    {
        Canceled = -1,
        Negative = 0,
        Affirmative = 1,
        FirstAuxiliary,
        SecondAuxiliary
    }

    public class MetroDialogSettings
    {
        public ResourceDictionary CustomResourceDictionary { get; set; }
    }

    /// <summary>Registers a view as the place dialogs for a context (its view model) are shown.</summary>
    public static class DialogParticipation
    {
        private static readonly ConditionalWeakTable<object, DependencyObject> ContextRegistrationIndex = new ConditionalWeakTable<object, DependencyObject>();

        public static readonly DependencyProperty RegisterProperty =
            DependencyProperty.RegisterAttached("Register", typeof(object), typeof(DialogParticipation), new PropertyMetadata(null, RegisterPropertyChangedCallback));

        public static void SetRegister(DependencyObject element, object context) => element.SetValue(RegisterProperty, context);

        public static object GetRegister(DependencyObject element) => element.GetValue(RegisterProperty);

        internal static DependencyObject GetAssociation(object context)
            => context != null && ContextRegistrationIndex.TryGetValue(context, out var d) ? d : null;

        private static void RegisterPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
                ContextRegistrationIndex.Remove(e.OldValue);
            if (e.NewValue != null)
            {
                ContextRegistrationIndex.Remove(e.NewValue);
                ContextRegistrationIndex.Add(e.NewValue, d);
            }
        }
    }

    public interface IDialogCoordinator
    {
        Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null);
        Task<ProgressDialogController> ShowProgressAsync(object context, string title, string message, bool isCancelable = false, MetroDialogSettings settings = null);
    }

    /// <summary>Shows dialogs for a context: over the window registered for it, else over the active window.</summary>
    public class DialogCoordinator : IDialogCoordinator
    {
        public static readonly IDialogCoordinator Instance = new DialogCoordinator();

        public Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            var owner = FindOwner(context);
            // Every style but Affirmative gets OK and Cancel, so FirstAuxiliary and
            // SecondAuxiliary are never returned, unlike MahApps.Metro, and settings are ignored.
            // Closing an OK/Cancel box with its close button gives Cancel, which maps to Negative.
            var buttons = style == MessageDialogStyle.Affirmative ? MessageBoxButton.OK : MessageBoxButton.OKCancel;
            // MessageBox.Show blocks until the user answers, so the returned task is already
            // complete, whereas MahApps.Metro's dialog is awaited without blocking.
            var answer = owner != null ? MessageBox.Show(owner, message, title, buttons) : MessageBox.Show(message, title, buttons);
            var result = answer == MessageBoxResult.OK || answer == MessageBoxResult.Yes
                ? MessageDialogResult.Affirmative
                : answer == MessageBoxResult.Cancel || answer == MessageBoxResult.No ? MessageDialogResult.Negative : MessageDialogResult.Canceled;
            return Task.FromResult(result);
        }

        public Task<ProgressDialogController> ShowProgressAsync(object context, string title, string message, bool isCancelable = false, MetroDialogSettings settings = null)
        {
            return Task.FromResult(new ProgressDialogController(title, message, isCancelable));
        }

        private static Window FindOwner(object context)
        {
            var association = DialogParticipation.GetAssociation(context);
            var window = association == null ? null : Window.GetWindow(association);
            // A context with no registered view falls back to the active window, or to no owner at
            // all. MahApps.Metro's coordinator throws for an unregistered context.
            return window ?? Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        }
    }

    /// <summary>Holds the state of a progress dialog (no UI in this stand-in).</summary>
    public class ProgressDialogController
    {
        internal ProgressDialogController(string title, string message, bool isCancelable)
        {
            Title = title;
            Message = message;
            IsCancelable = isCancelable;
            IsOpen = true;
        }

        public string Title { get; }
        public string Message { get; }
        public bool IsCancelable { get; }
        public bool IsOpen { get; private set; }

        public Task CloseAsync()
        {
            IsOpen = false;
            return Task.FromResult(true);
        }
    }
}
