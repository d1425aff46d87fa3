using System;
using System.Runtime.InteropServices;
using System.Security;
namespace Calvobex.Lib.Shared.GdiPlus
{
    /// <summary>
    /// Wraps gdi32.dll functions...
    /// </summary>
    public static class Gdi32
    {
        /// <summary>
        /// Performs a bit-block transfer of the color data corresponding to a rectangle of pixels from the specified source device context into a destination device context.
        /// </summary>
        /// <param name="hObject">Handle to the destination device context.</param>
        /// <param name="nXDest">The x-coordinate, in logical units, of the upper-left corner of the destination rectangle.</param>
        /// <param name="nYDest">The y-coordinate, in logical units, of the upper-left corner of the destination rectangle.</param>
        /// <param name="nWidth">The width, in logical units, of the source and destination rectangles.</param>
        /// <param name="nHeight">The height, in logical units, of the source and the destination rectangles.</param>
        /// <param name="hObjectSource">Handle to the source device context.</param>
        /// <param name="nXSrc">The x-coordinate, in logical units, of the upper-left corner of the source rectangle.</param>
        /// <param name="nYSrc">The y-coordinate, in logical units, of the upper-left corner of the source rectangle.</param>
        /// <param name="dwRop">A raster-operation code.</param>
        /// <returns>If the function succeeds, the return value is true. If the function fails, the return value is false. </returns>
        [DllImport("gdi32.dll", EntryPoint = "BitBlt"), SecuritySafeCritical]
        public static extern bool BitBlt(IntPtr hObject, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hObjectSource, int nXSrc, int nYSrc, int dwRop);

        /// <summary>
        /// [GDI32.dll] Creates a bitmap compatible with the device that is associated with the specified device context.
        /// </summary>
        /// <param name="hDc">Handle to a device context.</param>
        /// <param name="nWidth">The bitmap width, in pixels.</param>
        /// <param name="nHeight">The bitmap height, in pixels.</param>
        /// <returns>
        /// If the function succeeds, the return value is a handle to the compatible bitmap (DDB). 
        /// If the function fails, the return value is NULL. 
        /// </returns>
        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap"), SecuritySafeCritical]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hDc, int nWidth, int nHeight);

        /// <summary>
        /// Creates a memory device context (DC) compatible with the specified device.
        /// </summary>
        /// <param name="hDc">Handle to an existing device context. If this handle is NULL, the function creates a memory DC compatible with the application's current screen.</param>
        /// <returns>If the function succeeds, the return value is the handle to a memory device context. If the function fails, the return value is NULL.</returns>
        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC"), SecuritySafeCritical]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDc);

        /// <summary>
        /// Deletes the specified device context (DC).
        /// </summary>
        /// <param name="hDc">Handle to the device context.</param>
        /// <returns>If the function succeeds, the return value is nonzero. If an application attempts to delete a device context that was not created by using the CreateDC or CreateCompatibleDC function, an error occurs.
        /// If the function fails, the return value is zero. 
        /// </returns>
        [DllImport("gdi32.dll", EntryPoint = "DeleteDC"), SecuritySafeCritical]
        public static extern bool DeleteDC(IntPtr hDc);

        /// <summary>
        /// [gdi32.dll] Deletes a logical pen, brush, font, bitmap, region, or palette, freeing all system resources associated with the object. After the object is deleted, the specified handle is no longer valid.
        /// </summary>
        /// <param name="hObject">Handle to a logical pen, brush, font, bitmap, region, or palette to delete. If the function succeeds, the return value is nonzero.</param>
        /// <returns>
        /// If the function succeeds, the return value is nonzero.
        /// If the specified handle is not valid or is currently selected into a DC, the return value is zero. 
        /// </returns>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject"), SecuritySafeCritical]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// [gdi32.dll] SelectObject function selects an object into the specified device context (DC). The new object replaces the previous object of the same type.
        /// </summary>
        /// <param name="hDc">Handle to the DC. </param>
        /// <param name="hObject">Handle to the object to be selected. The specified object must have been created by using one of the following functions. </param>
        /// <returns>
        /// If the selected object is not a region and the function succeeds, the return value is the handle of the object being replaced. If the selected object is a region and the function succeeds, the return value is one of the following values. 
        /// SIMPLEREGION (2) Region consists of a single rectangle. 
        /// COMPLEXREGION (3) Region consists of more than one rectangle. 
        /// NULLREGION (1) Region is empty. 
        /// If an error occurs and the selected object is not a region, the return value is NULL. Otherwise, it is HGDI_ERROR.
        /// </returns>
        [DllImport("gdi32.dll", EntryPoint = "SelectObject"), SecuritySafeCritical]
        public static extern IntPtr SelectObject(IntPtr hDc, IntPtr hObject);
    }
}
