/*
 * Defines the event argument types raised for KML layers: a click, a default-viewport change and a
 * status change. Each carries the LayerId string, the same key used for the collection's Layers
 * lookup, so a handler can find the KmlLayer the event belongs to.
 */
using Calvobex.GoogleMap.Kml.Data;
using System;

// ReSharper disable once CheckNamespace
namespace Calvobex.GoogleMap.Kml.Events
{
    public class KmlClickEventArgs:EventArgs
    {
        private string _layerId;
        private KmlMouseEvent _mouseEvent;

        public string LayerId
        {
            get { return _layerId; }
            set { _layerId = value; }
        }
        public KmlMouseEvent MouseEvent
        {
            get { return _mouseEvent; }
            set { _mouseEvent = value; }
        }
    }

    public class KmlDefaultViewportChangedEventArgs : EventArgs
    {
        private string _layerId;

        public string LayerId
        {
            get { return _layerId; }
            set { _layerId = value; }
        }
    }

    public class KmlStatusChangedEventArgs : EventArgs
    {
        private string _layerId;
        private KmlLayerStatusOption _status;

        public string LayerId
        {
            get { return _layerId; }
            set { _layerId = value; }
        }
        /// <summary>
        /// Holds KmlLayerStatusOption values such as Unknown, which UpdateLayerUrl assigns when a
        /// layer's URL changes.
        /// </summary>
        public KmlLayerStatusOption Status
        {
            get { return _status; }
            set { _status = value; }
        }
    }
}
