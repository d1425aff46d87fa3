/*
 * Links one work record to the tree feature it belongs to, with selection, label and legend colour
 * used when it is shown.
 */
using System.Runtime.CompilerServices;
using iSiMAN5.App.Model.Dto.TableView;
using Mapsui.Providers;

namespace iSiMAN5.App.Controls.Map.Features
{
    internal class TagFeature : Feature
    {
        /// <summary>
        /// Both references are fixed here and cannot be replaced afterwards.
        /// </summary>
        public TagFeature(WorkTableDto work, TreeFeature treeFeature)
        {
            Work = work;
            TreeFeature = treeFeature;
        }

        public WorkTableDto Work { get; private set; }

        public TreeFeature TreeFeature { get; private set; }

        public bool IsSelected { get; set; }

        public string Label { get; set; }

        public System.Windows.Media.Color? LegendColor { get; set; }
    }
}
