/*
 * Icon choices for a message dialog, including a Custom option.
 */
namespace iSiMAN5.ViewModels.Global.Dialogs
{
    public enum MessageDialogIcons
    {
        Info,
        Warning,
        Error,
        Question,
        Custom
    }
}
