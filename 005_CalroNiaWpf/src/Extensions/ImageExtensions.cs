/*
 * Converts images between GDI+ Image, WPF BitmapImage and BitmapSource, ImageProcessor's
 * ImageFactory, byte arrays and streams, and saves them to files. Most conversions pass through an
 * encoded byte array, usually PNG, so each one is a full encode and decode. Path-based helpers
 * pick the format from the extension. Factories are created without EXIF data, so metadata is
 * dropped.
 */
using ImageProcessor;
using ImageProcessor.Imaging.Formats;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime;
using System.Windows.Media.Imaging;

namespace CalroNia.Wpf.Extensions
{
    public static class ImageExtensions
    {
        public static byte[] ToByteArray(this Image image, ImageFormat format)
        {
            using (var ms = new MemoryStream())
            {
                // Encodes into memory in the given format; the parameterless overload uses PNG.
                image.Save(ms, format);
                return ms.ToArray();
            }
        }

        public static byte[] ToByteArray(this Image image)
        {
            return image.ToByteArray(ImageFormat.Png);
        }

        public static Image ToImage(this byte[] array)
        {
            using (var ms = new MemoryStream(array))
            using (var image = Image.FromStream(ms))
            {
                // Copying into a new Bitmap lets the result outlive the stream, which GDI+
                // otherwise needs to keep open for the image's lifetime.
                return new Bitmap(image);
            }
        }

        public static byte[] ToByteArray(this BitmapImage imageSource, BitmapEncoder encoder)
        {
            // Adds a frame to the caller's encoder, which still holds that frame after the call.
            encoder.Frames.Add(BitmapFrame.Create(imageSource));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        public static byte[] ToByteArray(this BitmapImage imageSource)
        {
            return imageSource.ToByteArray(new PngBitmapEncoder());
        }

        public static byte[] ToByteArray(this ImageFactory imageFactory)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Sets PNG as the factory's output format before saving; the other overload sets
                // the format it is given.
                imageFactory.Format(new PngFormat());
                imageFactory.Save(stream);
                return stream.ToArray();
            }
        }

        public static byte[] ToByteArray(this ImageFactory imageFactory, ImageProcessor.Imaging.Formats.ISupportedImageFormat format)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                imageFactory.Format(format);
                imageFactory.Save(stream);
                return stream.ToArray();
            }
        }

        public static BitmapImage ToBitmapImage(this byte[] array)
        {
            using (var ms = new System.IO.MemoryStream(array))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad; // Line required to disposed the memory stream (MemoryStream.dispose() will be called automatically)
                image.StreamSource = ms;
                image.EndInit();
                return image;
            }
        }

        public static BitmapImage ToBitmapImage(this string path, Rotation rotation = Rotation.Rotate0)
        {
            // FileMode.Open throws if the file is missing. With OnLoad caching, the file is read
            // fully at EndInit and released when the using block ends.
            using (var fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = fileStream;
                // Must be set between BeginInit and EndInit to take effect; it turns the decoded
                // image by the given multiple of 90 degrees.
                image.Rotation = rotation;
                image.EndInit();
                return image;
            }
        }

        public static ImageFactory ToImageFactory(this BitmapImage image)
        {
            // Re-encodes the bitmap as PNG so the factory can load it.
            return new ImageFactory(preserveExifData: false).Load(image.ToByteArray(new PngBitmapEncoder()));
        }

        public static ImageFactory ToImageFactory(this Stream stream)
        {
            // Rewinds first, so a stream that was just written, such as one from ToStream, loads
            // from its start.
            stream.Position = 0;
            return new ImageFactory(preserveExifData: false).Load(stream);
        }

        public static ImageFactory ToImageFactory(this Image image)
        {
            return new ImageFactory(preserveExifData: false).Load(image.ToByteArray());
        }

        public static BitmapImage ToBitmapImage(this ImageFactory imageFactory)
        {
            // Goes through PNG bytes, and the factory's format is set to PNG along the way.
            return imageFactory.ToByteArray().ToBitmapImage();
        }

        public static Image ToImage(this ImageFactory imageFactory)
        {
            return imageFactory.ToByteArray().ToImage();
        }

        public static Image ToImage(this BitmapImage image)
        {
            // Chains BitmapImage to PNG bytes, then to a factory, back to PNG bytes and finally to
            // a GDI+ Image.
            using (var imageFactory = image.ToImageFactory())
            {
                return imageFactory.ToByteArray().ToImage();
            }
        }

        public static ISupportedImageFormat GetImageFormat(this string path, int quality = 90)
        {
            ISupportedImageFormat format;
            // The extension is compared in lower case, so ".JPG" gives JPEG; a missing or unknown
            // extension gives PNG.
            switch (Path.GetExtension(path).ToLower())
            {
                case ".jpg":
                case ".jpeg":
                    format = new JpegFormat();
                    break;
                case ".png":
                    format = new PngFormat();
                    break;
                case ".bmp":
                    format = new BitmapFormat();
                    break;
                case ".gif":
                    format = new GifFormat();
                    break;
                case ".tif":
                case ".tiff":
                    format = new TiffFormat();
                    break;
                default:
                    format = new PngFormat();
                    break;
            }
            // Quality is set whatever the format is.
            format.Quality = quality;
            return format;
        }

        public static void SaveImage(this ImageFactory imageFactory, string path, int quality = 90)
        {
            var format = path.GetImageFormat(quality);
            // The format comes from the target path's extension, so "out.jpg" is written as JPEG
            // at the given quality.
            imageFactory.Format(format).Save(path);
        }

        public static void SaveImage(this Stream stream, string path)
        {
            // Uses the default quality of 90.
            using (var imageFactory = stream.ToImageFactory())
            {
                imageFactory.SaveImage(path);
            }
        }

        /// <summary>
        /// Extension method to convert a BitmapSource to a Stream
        /// </summary>
        /// <param name="bitmapSource"></param>
        /// <returns></returns>
        public static Stream ToStream(this BitmapSource bitmapSource)
        {
            // The caller owns the returned BMP-encoded stream, which is left at its end and must
            // be rewound before reading, as ToImageFactory does.
            var stream = new MemoryStream();
            var encoder = new BmpBitmapEncoder() { Frames = { BitmapFrame.Create(bitmapSource) } };

            encoder.Save(stream);

            return stream;
        }
    }
}
