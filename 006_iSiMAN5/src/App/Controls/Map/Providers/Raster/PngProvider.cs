/*
 * Shows PNG images placed by a .pgw, .wld or .pngw world file, tried in that order.
 */
using System.Collections.Generic;

namespace iSiMAN5.App.Controls.Map.Providers.Raster
{
    internal class PngProvider : WorldFileRasterProvider
    {
        public PngProvider(List<string> paths, int crs) : base(paths, crs)
        {
        }

        protected override List<string> WorldFileExtensions => new List<string> {".pgw", ".wld", ".pngw"};
    }
}
