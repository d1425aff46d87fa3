/*
 * Shows TIFF images placed by a .tfw, .wld or .tifw world file, tried in that order; for drawing,
 * each image is decoded and re-encoded as BMP into a new memory stream.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace iSiMAN5.App.Controls.Map.Providers.Raster
{
    internal class TiffProvider : WorldFileRasterProvider
    {
        public TiffProvider(List<string> paths, int crs) : base(paths, crs)
        {
        }

        protected override List<string> WorldFileExtensions => new List<string>{".tfw", ".wld", ".tifw"};

        protected override Stream GetRasterStream(string path)
        {
            using (var image = Image.FromFile(path))
            {
                var memoryStream = new MemoryStream();
                image.Save(memoryStream, ImageFormat.Bmp);
                return memoryStream;
            }
        }
    }
}
