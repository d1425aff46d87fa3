/*
 * Converts images between the WPF and System.Drawing bitmap types. WPF to System.Drawing encodes
 * the frame as BMP in memory and decodes it again. System.Drawing to WPF goes either through a GDI
 * bitmap handle or through a BMP-encoded stream.
 */
using System;
using System.Drawing;
using System.IO;
using Calvobex.Lib.Shared.GdiPlus;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows;

internal static class ImageConversionExtensions
{
    internal static System.Drawing.Bitmap ToBitmap(this System.Windows.Media.Imaging.BitmapImage bitmapImage)
    {
        System.Drawing.Bitmap bitmap;

        using (MemoryStream outStream = new MemoryStream())
        {
            BitmapEncoder enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bitmapImage));
            enc.Save(outStream);
            // GDI+ reads a stream-backed bitmap's stream for as long as it lives, so the bitmap
            // returned is a copy that no longer needs the stream.
            using (var streamBitmap = new System.Drawing.Bitmap(outStream))
                bitmap = new System.Drawing.Bitmap(streamBitmap);
        }
        return bitmap;
    }
    
    internal static BitmapSource ToBitmapSource(this System.Drawing.Bitmap bitmap)
    {
        // GetHbitmap creates a GDI object the caller owns, and the finally block deletes it
        // whether the conversion succeeds or fails.
        nint hBitmap = bitmap.GetHbitmap();

        try
        {
            // Any failure while building the source returns null instead of throwing.
            return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
        catch
        {
            return null;
        }
        finally
        {
            Gdi32.DeleteObject(hBitmap);
        }
    }

    // Convert Bitmap to BitmapImage.
    internal static BitmapImage ToBitmapImage(this System.Drawing.Bitmap inBitmap)
    {
        BitmapImage bmpImg = new BitmapImage();
        System.IO.MemoryStream stream = new MemoryStream();

        using (stream)
        {
            inBitmap.Save(stream, ImageFormat.Bmp);
            // Rewind so that the decoder reads the BMP data written above from its start.
            stream.Position = 0;
            bmpImg.BeginInit();
            // OnLoad decodes all pixels during EndInit, so the image stays valid after the using
            // block disposes the stream.
            bmpImg.CacheOption = BitmapCacheOption.OnLoad;
            bmpImg.StreamSource = stream;
            bmpImg.EndInit();
            // Freezing makes the image read-only and usable from other threads.
            bmpImg.Freeze();
        }
        return bmpImg;
    }
}
