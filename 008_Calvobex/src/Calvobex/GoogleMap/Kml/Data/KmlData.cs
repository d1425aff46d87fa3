/*
 * Defines the plain data objects for KML layers: author details, clicked-feature data, layer
 * metadata, layer display options and the mouse-event payload. KmlMouseEvent bundles a
 * KmlFeatureData, a LatLng and a GSize pixel offset, and KmlClickEventArgs carries it.
 * GetLayerMetadata fills KmlLayerMetadata from the JSON string the map script returns.
 * KmlLayerOptions works with the extensions in KmlLayerExtensions: CopyOptionsFrom backs its copy
 * constructor, and ValidateOptions rejects a negative ZIndex.
 */
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GoogleData;
using System;

// ReSharper disable once CheckNamespace
namespace Calvobex.GoogleMap.Kml.Data
{
    public class KmlAuthor
    {
        private string _email;
        private string _name;
        private string _uri;

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Uri
        {
            get { return _uri; }
            set { _uri = value; }
        }

        /// <summary>
        /// Starts every field as an empty string rather than null, so code reading a new author can
        /// use the values without null checks until a caller assigns null.
        /// </summary>
        public KmlAuthor()
        {
            Email = string.Empty;

            Name = string.Empty;

            Uri = string.Empty;
        }
    }

    /// <summary>
    /// Has no constructor, so Author and every string start as null until set.
    /// </summary>
    public class KmlFeatureData
    {
        private KmlAuthor _author;
        private string _description;
        private string _id;
        private string _infoHtml;
        private string _name;
        private string _snippet;

        public KmlAuthor Author
        {
            get { return _author; }
            set { _author = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string InfoHtml
        {
            get { return _infoHtml; }
            set { _infoHtml = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Snippet
        {
            get { return _snippet; }
            set { _snippet = value; }
        }
    }

    public class KmlLayerMetadata
    {
        private KmlAuthor _author;
        private string _description;
        /// <summary>
        /// Nullable, so an absent value stays null instead of becoming false.
        /// </summary>
        private bool? _hasScreenOverlays;
        private string _name;
        private string _snippet;
        
        public KmlAuthor Author
        {
            get { return _author; }
            set { _author = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public bool? HasScreenOverlays
        {
            get { return _hasScreenOverlays; }
            set { _hasScreenOverlays = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Snippet
        {
            get { return _snippet; }
            set { _snippet = value; }
        }
    }

    public class KmlLayerOptions
    {
        private bool _clickable;

        private bool _preserveViewport;

        private bool _screenOverlays;

        private int _zIndex;

        public bool Clickable
        {
            get { return _clickable; }
            set { _clickable = value; }
        }

        public bool PreserveViewport
        {
            get { return _preserveViewport; }
            set { _preserveViewport = value; }
        }

        public bool ScreenOverlays
        {
            get { return _screenOverlays; }
            set { _screenOverlays = value; }
        }

        public int ZIndex
        {
            get { return _zIndex; }
            set { _zIndex = value; }
        }

        /// <summary>
        /// The defaults are clickable, viewport not preserved, screen overlays shown and ZIndex 0,
        /// and a ZIndex of 0 passes ValidateOptions.
        /// </summary>
        public KmlLayerOptions()
        {
            Clickable = true;

            PreserveViewport = false;

            ScreenOverlays = true;

            ZIndex = 0;
        }

        /// <summary>
        /// Copies all four options from other. A null other gives the same defaults as the
        /// parameterless constructor, which is why CloneOptions on a null options object returns a
        /// default instance.
        /// </summary>
        public KmlLayerOptions(KmlLayerOptions other)
        {
            if(other == null)
            {
                Clickable = true;

                PreserveViewport = false;

                ZIndex = 0;

                ScreenOverlays = true;

                return;
            }

            // CopyOptionsFrom is an extension method in KmlLayerExtensions. Its own null check is
            // not reached from here, because a null other has already returned above.
            this.CopyOptionsFrom(other);
        }
    }

    /// <summary>
    /// Payload of a KML click: the clicked feature's data, its map position and a pixel offset, all
    /// three starting as null.
    /// </summary>
    public class KmlMouseEvent
    {
        private KmlFeatureData _featureData;
        private LatLng _latLng;
        private GSize _pixelOffset;

        public KmlFeatureData FeatureData
        {
            get { return _featureData; }
            set { _featureData = value; }
        }
        public Calvobex.GoogleMap.GeoData.LatLng LatLng
        {
            get { return _latLng; }
            set { _latLng = value; }
        }
        public Calvobex.GoogleMap.GoogleData.GSize PixelOffset
        {
            get { return _pixelOffset; }
            set { _pixelOffset = value; }
        }
    }
}
