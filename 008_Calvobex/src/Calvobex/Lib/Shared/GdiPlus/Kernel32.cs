using System.Runtime.InteropServices;
namespace Calvobex.Lib.Shared.GdiPlus
{
    /// <summary>
    /// Wraps kernel32.dll functions...
    /// </summary>
    public static class Kernel32
    {
        /// <summary>
        /// [kernel32.dll] Retrieves the calling thread's last-error code value.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        public static extern uint GetLastError();
    }
}
