/*
 * Holds a message text and an optional action to run on click; neither property raises change
 * notifications.
 */
using System;

namespace iSiMAN5.App.Controls
{
    public class LongRunningMessage
    {
        public LongRunningMessage(string message, Action clickAction = null)
        {
            Message = message;
            ClickAction = clickAction;
        }

        public string Message { get; set; }
        public Action ClickAction { get; set; }
    }
}
