// Stand-in for Syncfusion.SfImageEditor.WPF (package not served: paid licence). Plain stand-in: the
// editor shows its image unedited; Save encodes that image, raises ImageSaving (which may cancel the
// write) and ImageSaved, as the app's save path expects.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.ImageEditor")]

namespace Syncfusion.UI.Xaml.ImageEditor
{
    public class ToolbarItem
    {
        public string Name { get; set; }
    }

    public class ToolbarItemSelectedEventArgs : CancelEventArgs
    {
        public ToolbarItem ToolbarItem { get; set; }
    }

    public class ToolbarSettings : DependencyObject
    {
        /// <summary>The stand-in editor shows no toolbar, so no item is ever selected.</summary>
        public event EventHandler<ToolbarItemSelectedEventArgs> ToolbarItemSelected;
    }

    public class ImageSavingEventArgs : CancelEventArgs
    {
        public Stream Stream { get; set; }
        public string FileName { get; set; }
    }

    public class ImageSavedEventArgs : EventArgs
    {
        public string Location { get; set; }
    }

    public class SfImageEditor : Control, IDisposable
    {
        public static readonly DependencyProperty ToolbarSettingsProperty =
            DependencyProperty.Register(nameof(ToolbarSettings), typeof(ToolbarSettings), typeof(SfImageEditor));
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(SfImageEditor));

        public ToolbarSettings ToolbarSettings { get => (ToolbarSettings)GetValue(ToolbarSettingsProperty); set => SetValue(ToolbarSettingsProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public Stream Image { get; set; }

        /// <summary>The stand-in offers no editing tools, so the image is never edited.</summary>
        public bool IsImageEdited => false;

        public event EventHandler<ImageSavingEventArgs> ImageSaving;
        public event EventHandler<ImageSavedEventArgs> ImageSaved;

        public void Save() => Save("png", default(Size), null);

        /// <summary>
        /// Encodes the shown image in <paramref name="format"/> (jpg, png, bmp, gif, tif) and writes it
        /// to <paramref name="location"/> unless an ImageSaving handler cancels; the size is ignored.
        /// </summary>
        public void Save(string format, Size size, string location)
        {
            if (!(ImageSource is BitmapSource bitmap)) return;
            var encoder = CreateEncoder(format);
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Position = 0;
                var args = new ImageSavingEventArgs { Stream = stream, FileName = location };
                ImageSaving?.Invoke(this, args);
                if (!args.Cancel && !string.IsNullOrEmpty(location))
                    File.WriteAllBytes(location, stream.ToArray());
            }
            ImageSaved?.Invoke(this, new ImageSavedEventArgs { Location = location });
        }

        static BitmapEncoder CreateEncoder(string format)
        {
            switch ((format ?? "").Trim('.').ToLowerInvariant())
            {
                case "jpg":
                case "jpeg": return new JpegBitmapEncoder();
                case "bmp": return new BmpBitmapEncoder();
                case "gif": return new GifBitmapEncoder();
                case "tif":
                case "tiff": return new TiffBitmapEncoder();
                default: return new PngBitmapEncoder();
            }
        }

        public void Dispose()
        {
            Image = null;
            ImageSource = null;
        }
    }
}
