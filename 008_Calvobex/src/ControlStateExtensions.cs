using System;
using System.Windows.Forms;

///
//
// A class to extend 'Control'.
//
///

internal static class ControlStateExtensions
{
    #region Extension method that returns if a form window is usable (i.e., has been created and not disposed).

    ///
    //    
    // A function to check if a form window is usable (i.e., has been created and not disposed).
    //    
    ///

    internal static Boolean IsUsable(this Form val)
    {
        for (Form sControl = val; sControl != null; sControl = null)
            if (val.IsDisposed)
                return false;
            else
                return val.IsHandleCreated;
        return false;
    }
    #endregion

    #region Extension method that returns if a control window is usable (i.e., has been created and not disposed).

    ///
    //    
    // A function to check if a control window is usable (i.e., has been created and not disposed).
    //    
    ///

    internal static Boolean IsUsable(this Control val)
    {
        for (Control sControl = val; sControl != null; sControl = null)
            if (val.IsDisposed)
                return false;
            else
                return val.IsHandleCreated;
        return false;
    }
    #endregion
}
