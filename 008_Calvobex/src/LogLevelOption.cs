/*
 * Log levels numbered 0 to 3 from Trace to Warning; Trace is the default value.
 */
using System.Windows.Forms;

internal enum LogLevelOption
{
    Trace,
    Debug,
    Information,
    Warning
}
