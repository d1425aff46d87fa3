/*
 * Groups the configured map layers and print layouts into one settings object.
 */
using System.Collections.Generic;

namespace iSiMAN5.App.Model.Settings.Map
{
    public class MapSettings
    {
        public List<BaseLayer> Layers { get; set; }
        public List<PrintLayout> PrintLayouts { get; set; }
    }
}
