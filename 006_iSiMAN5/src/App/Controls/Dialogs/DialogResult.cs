/*
 * Carries a dialog's outcome kind together with an optional payload object.
 */
using System;

namespace iSiMAN5.App.Controls.Dialogs;

public class DialogResult
{
    public DialogResultType Type { get; set; }

    public object? Data { get; set; }
}
