// Stand-in for the package MaterialDesignThemes, which is not served here (a UI suite): the
// snackbar message queue and the popup box, as plain classes.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>Queues messages for a snackbar; this stand-in has no snackbar, so they stay queued.</summary>
    public class SnackbarMessageQueue
    {
        private readonly Queue<Tuple<object, object, Action>> _pending = new Queue<Tuple<object, object, Action>>();

        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
            MessageDuration = messageDuration;
        }

        public TimeSpan MessageDuration { get; }

        public void Enqueue(object content, object actionContent, Action actionHandler)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));
            _pending.Enqueue(Tuple.Create(content, actionContent, actionHandler));
        }
    }

    /// <summary>A button that opens a popup; here a plain content control.</summary>
    public class PopupBox : ContentControl
    {
    }
}
