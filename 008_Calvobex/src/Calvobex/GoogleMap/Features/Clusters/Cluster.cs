/*
 * Holds one marker cluster: a latitude/longitude pair, a display mode and the indices of the
 * markers grouped into it, with value equality over all four. The index list is created once in
 * the constructor. Its setter is private, so callers can only change it by filling the list they
 * get back. Visibility and hashing both come from that list's size.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;

namespace Calvobex.GoogleMap.Features.Clusters
{
    public class Cluster
    {
        private DisplayModeOption sDisplayModeOption;
        private double sDeltaLat;
        private double sDeltaLng;
        private List<int> sMarkerIndices;

        /// <summary>
        /// Internal, so only library code switches a cluster's display mode; a new cluster starts
        /// at Default.
        /// </summary>
        internal DisplayModeOption DisplayMode
        {
            get
            {
                return sDisplayModeOption;
            }
            set
            {
                sDisplayModeOption = value;
            }
        }

        public double Lat
        {
            get
            {
                return sDeltaLat;
            }
            set
            {
                sDeltaLat = value;
            }
        }

        public double Lng
        {
            get
            {
                return sDeltaLng;
            }
            set
            {
                sDeltaLng = value;
            }
        }

        public List<int> MarkerIndices
        {
            get
            {
                return sMarkerIndices;
            }
            private set
            {
                sMarkerIndices = value;
            }
        }

        public Cluster()
        {
            DisplayMode = DisplayModeOption.Normal;
            MarkerIndices = new List<int>();
        }

        /// <summary>
        /// A cluster is shown only when it groups at least two markers; with zero or one index it
        /// reports false.
        /// </summary>
        public bool Visible
        {
            get
            {
                return MarkerIndices.Count > 1;
            }
        }

        public override bool Equals(object obj)
        {
            var cluster = obj as Cluster;
            if (cluster == null)
            {
                return false;
            }
            if (DisplayMode != cluster.DisplayMode)
            {
                return false;
            }
            if (Lat != cluster.Lat)
            {
                return false;
            }
            if (Lng != cluster.Lng)
            {
                return false;
            }
            // Indices must match in the same order, so [1, 2] and [2, 1] make two clusters
            // unequal.
            return System.Linq.Enumerable.SequenceEqual(MarkerIndices, cluster.MarkerIndices);
        }

        public override int GetHashCode()
        {
            // Hashes the index count, not the indices, so equal clusters always hash alike; lists
            // of the same length with different contents simply collide.
            return DisplayMode.GetHashCode() ^ Lat.GetHashCode() ^ Lng.GetHashCode() ^ MarkerIndices.Count.GetHashCode();
        }
    }
}
