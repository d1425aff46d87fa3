///
//
// Classes for creating bitmaps.
//
///
using System;
using System.Security;
using System.Drawing;
using System.Windows.Forms;
using Calvobex.Lib.Shared.GdiPlus;

internal static class ControlCaptureExtensions
{
    [SecuritySafeCritical]
    internal static Image CaptureWindowImage(this Control control)
    {
        return ScreenCapture.CaptureWindow(control.Handle);
    }
}

internal static class ScreenCapture
{
    [SecuritySafeCritical]
    internal static Image CaptureDesktop()
    {
        return ScreenCapture.CaptureWindow(User32.GetDesktopWindow());
    }

    [SecuritySafeCritical]
    internal static Image CaptureWindow(IntPtr windowHandle)
    {
        // Get device context for the window.
        IntPtr deviceContext = User32.GetWindowDC(windowHandle);

        // Get the dimensions of the window.
        Rect32 rect32 = new Rect32();
        User32.GetWindowRect(windowHandle, ref rect32);
        Int32 width = rect32.Right - rect32.Left;
        Int32 height = rect32.Bottom - rect32.Top;

        // Create a device context we can copy to.
        IntPtr dcCopy = Gdi32.CreateCompatibleDC(deviceContext);

        // Create a bitmap we can copy it to.
        IntPtr hBitmap = Gdi32.CreateCompatibleBitmap(deviceContext, width, height);

        // Select the bitmap object.
        IntPtr oldSelection = Gdi32.SelectObject(dcCopy, hBitmap);

        // Bit block transfer into our compatible memory DC.
        Gdi32.BitBlt(dcCopy, 0, 0, width, height, deviceContext, 0, 0, NativeConstants.SourceCopy);

        // Restore the old selection.
        Gdi32.SelectObject(dcCopy, oldSelection);

        // Clean up
        Gdi32.DeleteDC(dcCopy);
        User32.ReleaseDC(windowHandle, deviceContext);

        // Get a .NET image object for it
        Bitmap bitmap = Image.FromHbitmap(hBitmap);
        Gdi32.DeleteObject(hBitmap);

        return bitmap;
    }
}
