/*
 * Button sets that a message dialog can show: one button or a pair.
 */
namespace iSiMAN5.ViewModels.Global.Dialogs
{
    public enum MessageDialogButtons
    {
        Ok,
        OkCancel,
        YesNo
    }
}
