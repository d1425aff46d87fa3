/*
 * Renders a WPF element into a bitmap and writes it as an image. The file overload picks an
 * encoder from the extension, creates the file and passes both on. The stream overload lays out
 * the element, draws it at its actual size and 96 DPI, and saves one frame.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CalroNia.Wpf.Extensions
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Save the FrameworkElement to an image file.
        /// </summary>
        /// <param name="control">The FrameworkElement to save.</param>
        /// <param name="fileName">File name for saving.</param>
        public static void SaveAsImage(this FrameworkElement control, string fileName)
        {
            if (control != null)
            {
                // Lower-cased invariantly so "Photo.JPG" matches ".jpg"; an unknown or missing
                // extension falls back to BMP whatever the name says.
                string extension = new FileInfo(fileName).Extension.ToLower(CultureInfo.InvariantCulture);
                BitmapEncoder pngEncoder;
                switch (extension)
                {
                    case ".bmp":
                        pngEncoder = new BmpBitmapEncoder();
                        break;
                    case ".jpg":
                    case ".jpeg":
                        pngEncoder = new JpegBitmapEncoder();
                        break;
                    case ".png":
                        pngEncoder = new PngBitmapEncoder();
                        break;
                    case ".gif":
                        pngEncoder = new GifBitmapEncoder();
                        break;
                    case ".tif":
                    case ".tiff":
                        pngEncoder = new TiffBitmapEncoder();
                        break;
                    case ".wdp":
                        pngEncoder = new WmpBitmapEncoder();
                        break;
                    default:
                        pngEncoder = new BmpBitmapEncoder();
                        break;
                }

                // File.Create overwrites an existing file, and the using block closes it even if
                // encoding throws.
                using (Stream outStream = File.Create(fileName))
                {
                    SaveAsImage(control, outStream, pngEncoder);
                }
            }
        }

        /// <summary>
        /// Save the FrameworkElement to a stream.
        /// </summary>
        /// <param name="control">The FrameworkElement to save.</param>
        /// <param name="stream">Stream for saving.</param>
        /// <param name="imgEncoder">Encoder used to write the image.</param>
        public static void SaveAsImage(this FrameworkElement control, Stream stream, BitmapEncoder imgEncoder)
        {
            // Any null argument makes the call do nothing, with no exception.
            if (control != null && stream != null && imgEncoder != null)
            {
                // Forces a layout pass so ActualWidth and ActualHeight reflect the current state
                // before they size the bitmap.
                control.UpdateLayout();

                double actualHeight = control.ActualHeight;
                double actualWidth = control.ActualWidth;

                // Sizes are truncated, so an element 100.7 units wide gives a 100-pixel bitmap; at
                // 96 DPI one device-independent unit is one pixel.
                RenderTargetBitmap bitmap = new RenderTargetBitmap((int)actualWidth, (int)actualHeight, 96.0, 96.0, PixelFormats.Pbgra32);

                // Painting the element through a brush into a rectangle at the origin puts it at
                // (0, 0) in the bitmap, whatever its offset within its parent.
                VisualBrush sourceBrush = new VisualBrush(control);
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    drawingContext.DrawRectangle(sourceBrush, null, new Rect(new Point(0, 0), new Point(actualWidth, actualHeight)));
                }

                bitmap.Render(drawingVisual);
                imgEncoder.Frames.Add(BitmapFrame.Create(bitmap));
                // The stream is written but not closed or rewound; the caller keeps ownership of
                // it.
                imgEncoder.Save(stream);
            }
        }
    }
}
