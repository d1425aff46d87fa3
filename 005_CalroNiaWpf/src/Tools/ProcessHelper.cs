/*
 * Brings the main window of another running process with a given name to the front, restoring it
 * first if it is minimized, through User32 calls. The skipProcess argument excludes one process
 * object from the search.
 */
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace CalroNia.Wpf.Tools {
    public static class ProcessHelper {
        public const int SW_RESTORE = 9;
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(nint handle);
        [DllImport("User32.dll")]
        private static extern bool ShowWindow(nint handle, int nCmdShow);
        [DllImport("User32.dll")]
        private static extern bool IsIconic(nint handle);

        public static void FocusProcess(string procName, Process skipProcess = null) {
            Process[] processes = Process.GetProcessesByName(procName);
            Process runningProcess = processes
                .Where(x => skipProcess == null || x.Id != skipProcess.Id).FirstOrDefault();
            // Only the first matching process is used, and nothing happens when none is found.
            // IsIconic is true for a minimized window, which SetForegroundWindow alone would leave
            // minimized.
            if (runningProcess != null) {
                nint mainHandle = runningProcess.MainWindowHandle;
                if (IsIconic(mainHandle)) {
                    _ = ShowWindow(mainHandle, SW_RESTORE);
                }
                _ = SetForegroundWindow(mainHandle);
            }
            foreach (Process process in processes) {
                process.Dispose();
            }
        }
    }
}
