/*
 * Shows one image placed by a world file the caller supplies; the empty extension list means none
 * is searched for on disk.
 */
using System.Collections.Generic;

namespace iSiMAN5.App.Controls.Map.Providers.Raster
{
    internal class MemoryProvider : WorldFileRasterProvider
    {
        public MemoryProvider(string imagePath, WorldFile worldFile, int crs) : base(imagePath, worldFile, crs)
        {
        }

        protected override List<string> WorldFileExtensions => new List<string>();
    }
}
