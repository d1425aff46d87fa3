using System;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

internal static class IntPtrExtensions
{
    internal static System.Windows.Controls.Image ToImageControl(this IntPtr intPtr)
    {
        System.Windows.Controls.Image test = null;

        try
        {
            using (var sourceGDIBitmap = ScreenCapture.CaptureWindow(intPtr))
            using (var memoryStream = new System.IO.MemoryStream())
            {
                sourceGDIBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                memoryStream.Seek(0, System.IO.SeekOrigin.Begin);

                var decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(memoryStream,
                    BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);

                test = new System.Windows.Controls.Image
                {
                    Source = decoder.Frames[0]
                };
            }
        }
        catch
        {
            test = null;
        }

        return test;
    }

    internal static BitmapImage ToBitmapImage(this IntPtr bitPtr)
    {
        BitmapImage bi = null;

        try
        {
            using (var graphicImage = ScreenCapture.CaptureWindow(bitPtr))
            {
                bi = ((Bitmap)graphicImage).ToBitmapImage();
            }
        }
        catch
        {
            bi = null;
        }

        return bi;
    }
}
