/*
 * Orders map features: a tree sorts before a tag. Between two trees, unselected comes before
 * selected, and unfiltered before filtered, with selection checked first. Otherwise a polygon
 * sorts before a point, and any other pair compares equal.
 */
using System.Collections.Generic;
using iSiMAN5.App.Controls.Map.Features;
using Mapsui.Geometries;
using Mapsui.Providers;

namespace iSiMAN5.App.Comparers
{
    internal class FeatureComparer : IComparer<IFeature>
    {
        public int Compare(IFeature x, IFeature y)
        {
            if (x is TreeFeature && y is TagFeature)
                return -1;
            if (x is TagFeature && y is TreeFeature)
                return 1;
            if (x is TreeFeature tx && y is TreeFeature ty)
            {
                if (tx.IsSelected && !ty.IsSelected)
                    return 1;
                if (!tx.IsSelected && ty.IsSelected)
                    return -1;
                if (tx.IsFiltered && !ty.IsFiltered)
                    return 1;
                if (!tx.IsFiltered && ty.IsFiltered)
                    return -1;
            }
            // Two trees that tie on selection and filter state also reach this check, so a tree
            // with a polygon geometry still sorts before a tree with a point.
            if (x.Geometry is Polygon && y.Geometry is Point)
                return -1;
            if (x.Geometry is Point && y.Geometry is Polygon)
                return 1;
            return 0;
        }
    }
}
