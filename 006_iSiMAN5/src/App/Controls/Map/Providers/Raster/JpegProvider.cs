/*
 * Shows JPEG images placed by a .jgw, .wld or .jpgw world file, tried in that order.
 */
using System.Collections.Generic;

namespace iSiMAN5.App.Controls.Map.Providers.Raster
{
    internal class JpegProvider : WorldFileRasterProvider
    {
        public JpegProvider(List<string> paths, int crs) : base(paths, crs)
        {
        }

        protected override List<string> WorldFileExtensions => new List<string>{".jgw", ".wld", ".jpgw"};
    }
}
