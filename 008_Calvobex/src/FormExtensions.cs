using System.Windows.Forms;

internal static class FormExtensions
{
    internal static bool IsFormUsable(this Form control)
    {
        #region Guard Clause

        if (control == null || control.IsDisposed)
            return false;

        #endregion

        return control.IsHandleCreated;
    }
}
