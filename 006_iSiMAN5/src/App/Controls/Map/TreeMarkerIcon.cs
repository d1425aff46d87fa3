/*
 * Holds two pack icons for tree markers, one under Broadleaf and one under Conifer, both
 * replaceable after construction.
 */
using MahApps.Metro.IconPacks;

namespace iSiMAN5.App.Controls.Map
{
    internal class TreeMarkerIcon
    {
        public TreeMarkerIcon(PackIconControlBase broadleaf, PackIconControlBase conifer)
        {
            Broadleaf = broadleaf;
            Conifer = conifer;
        }

        public PackIconControlBase Broadleaf { get; set; }

        public PackIconControlBase Conifer { get; set; }
    }
}
