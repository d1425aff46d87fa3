/*
 * Declares the user32 calls needed to capture a window's pixels: get a window and its device
 * context, read its screen rectangle, and release the context afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Calvobex.Lib.Shared.GdiPlus
{
    /// <summary>
    /// [USER32.dll] Window functions used to capture a window.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll", EntryPoint = "GetDesktopWindow"), SecuritySafeCritical]
        public static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Each device context obtained here has to be handed back through ReleaseDC once the
        /// capture is done.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowDC"), SecuritySafeCritical]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect"), SecuritySafeCritical]
        public static extern IntPtr GetWindowRect(IntPtr hWnd, ref Rect32 rect);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC"), SecuritySafeCritical]
        public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);
    }

    /// <summary>
    /// Raster operation codes of Gdi32.BitBlt.
    /// </summary>
    public static class NativeConstants
    {
        /// <summary>
        /// The BitBlt code that copies the source rectangle unchanged onto the destination.
        /// </summary>
        public const int SourceCopy = 0x00CC0020;
    }
}
