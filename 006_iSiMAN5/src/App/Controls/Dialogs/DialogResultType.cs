/*
 * Lists the possible dialog results: Ok, Cancel, Yes or No.
 */
using MaterialDesignThemes.Wpf;

namespace iSiMAN5.App.Controls.Dialogs
{
    public enum DialogResultType
    {
        Ok, Cancel, Yes, No
    }
}
