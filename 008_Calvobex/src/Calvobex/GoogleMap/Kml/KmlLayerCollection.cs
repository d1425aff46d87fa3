/*
 * Holds the KML layers of one map bridge, keyed by identifier, and turns map notifications into
 * host events. AddLayer first makes sure the map is initialized, then checks its arguments, then
 * hands creation to an extension helper. Remove and RemoveAll likewise hand each removal to a
 * helper. The internal Raise methods are the entry points for map notifications:
 * RaiseStatusChanged also stores the new status on the layer, and RaiseClick parses the mouse
 * event from a JSON string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Calvobex.GoogleMap.Kml.Data;
using Calvobex.GoogleMap.Kml.Events;

namespace Calvobex.GoogleMap.Kml
{
    public sealed class KmlLayerCollection
    {
        #region Events
        public event EventHandler<KmlStatusChangedEventArgs> StatusChanged;
        public event EventHandler<KmlDefaultViewportChangedEventArgs> DefaultViewportChanged;
        public event EventHandler<KmlClickEventArgs> Click;
        #endregion // Events

        #region Properties
        BridgeBase __Map;
        /// <summary>
        /// Uses the default ordinal comparer, so identifiers differing only in case, such as "a"
        /// and "A", are separate layers.
        /// </summary>
        Dictionary<string, KmlLayer> __Layers;

        internal BridgeBase Map
        {
            get { return __Map; }
            private set { __Map = value; }
        }
        internal Dictionary<string, KmlLayer> Layers
        {
            get { return __Layers; }
            private set { __Layers = value; }
        }

        public KmlLayer this[string layerId]
        {
            get
            {
                // An unknown identifier returns null instead of throwing, but a null identifier
                // makes ContainsKey throw ArgumentNullException.
                if(!Layers.ContainsKey(layerId))
                {
                    return null;
                }
                return Layers[layerId];
            }
        }
        #endregion // Properties

        internal KmlLayerCollection(BridgeBase map)
        {
            this.Map    = map;
            this.Layers = new Dictionary<string, KmlLayer>();
        }

        #region OnEvent
        internal void RaiseStatusChanged(string id, KmlLayerStatusOption status)
        {
            // The status is stored before handlers run, so a handler reading the layer's Status
            // sees the new value; an identifier not in Layers throws KeyNotFoundException.
            Layers[id].Status = status;
            if(StatusChanged != null)
            {
                var eventArgs = new KmlStatusChangedEventArgs
                {
                    LayerId = id,
                    Status  = status
                };
                StatusChanged(this, eventArgs);
            }
        }
        internal void RaiseDefaultViewportChanged(string id)
        {
            if(DefaultViewportChanged != null)
            {
                var eventArgs = new KmlDefaultViewportChangedEventArgs
                {
                    LayerId = id
                };
                DefaultViewportChanged(this, eventArgs);
            }
        }
        /// <summary>
        /// mouseEvent arrives as a JSON string and is parsed only when a Click handler is attached.
        /// </summary>
        internal void RaiseClick(string id, string mouseEvent)
        {
            if(Click != null)
            {
                var eventArgs = new KmlClickEventArgs
                {
                    LayerId     = id,
                    MouseEvent  = JsonHelper.Deserialize<KmlMouseEvent>(mouseEvent)
                };
                Click(this, eventArgs);
            }
        }
        #endregion // OnEvent

        #region Public Method
        public KmlLayer AddLayer(string layerId, string url)
        {
            // Map initialization runs before argument validation, so it happens even when the call
            // then throws.
            Map.EnsureInitialized();

            // A null or empty layerId or url throws ArgumentNullException, which carries no
            // parameter name.
            if(string.IsNullOrEmpty(layerId) || string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException();
            }
            return KmlLayerCollectionExtensions.AddLayer(this, layerId, url);
        }
        public KmlLayer AddLayer(string layerId, string url, KmlLayerOptions options)
        {
            Map.EnsureInitialized();

            if(string.IsNullOrEmpty(layerId) || string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException();
            }
            return KmlLayerCollectionExtensions.AddLayerWithOptions(this, layerId, url, options);
        }
        public void Remove(string layerId)
        {
            // An unknown identifier is ignored; a null one throws from ContainsKey.
            if(!Layers.ContainsKey(layerId))
            {
                return;
            }
            KmlLayerCollectionExtensions.RemoveLayer(this, layerId);
        }
        public void RemoveAll()
        {
            // The keys are first copied to a list, so the loop does not enumerate the dictionary
            // while RemoveLayer works on the collection.
            foreach(var layerId in Layers.Keys.ToList())
            {
                KmlLayerCollectionExtensions.RemoveLayer(this, layerId);
            }
        }
        #endregion // Public Method
    }
}
