/*
 * Represents one KML overlay in a KmlLayerCollection, holding its identifier, source address,
 * options and last reported status. Changes go through extension helpers rather than the layer's
 * own fields: SetUrl passes the collection and identifier to UpdateLayerUrl, and SetOptions merges
 * values into the stored options object before calling SyncLayerOptions. Status is written by the
 * collection when the map reports a change.
 */
using Calvobex.GoogleMap.Kml.Data;

namespace Calvobex.GoogleMap.Kml
{
    public class KmlLayer
    {
        KmlLayerCollection __Collection;
        string __LayerId;
        string __Url;
        KmlLayerOptions __Options;
        KmlLayerStatusOption __Status;

        internal KmlLayerCollection Collection
        {
            get { return __Collection; }
            private set { __Collection = value; }
        }
        internal string LayerId
        {
            get { return __LayerId; }
            private set { __LayerId = value; }
        }
        internal string Url
        {
            get { return __Url; }
            set { __Url = value; }
        }
        internal KmlLayerOptions Options
        {
            get { return __Options; }
            private set { __Options = value; }
        }
        public KmlLayerStatusOption Status
        {
            get { return __Status; }
            internal set { __Status = value; }
        }

        internal KmlLayer(KmlLayerCollection kmlLayers, string layerId, string url)
        {
            this.Collection = kmlLayers;

            // Status starts as UNKNOWN and changes only when the collection's RaiseStatusChanged
            // records a reported value.
            this.Status = KmlLayerStatusOption.Unknown;
            this.Options = new KmlLayerOptions();
            this.Url = url;
            this.LayerId = layerId;
        }
        internal KmlLayer(KmlLayerCollection kmlLayers, string layerId, string url, KmlLayerOptions options)
        {
            this.Collection = kmlLayers;

            // A new options object is built from the given one, so the caller's reference is not
            // the one the layer stores.
            this.Options = new KmlLayerOptions(options);
            this.Status = KmlLayerStatusOption.Unknown;
            this.LayerId = layerId;
            this.Url = url;
        }

        public string GetLayerId()
        {
            return LayerId;
        }
        public string GetUrl()
        {
            return Url;
        }
        public void SetUrl(string url)
        {
            // A null or empty address is ignored without an exception, unlike AddLayer, and the
            // current Url stays.
            if(string.IsNullOrEmpty(url))
            {
                return;
            }

            // Url is not assigned here; the change is handed to the collection helper, keyed by
            // LayerId.
            KmlLayerCollectionExtensions.UpdateLayerUrl(Collection, LayerId, url);
        }
        public KmlLayerOptions GetOptions()
        {
            // Returns a new object built from Options, so the stored instance is never handed out
            // and edits reach the layer only through SetOptions.
            return new KmlLayerOptions(Options);
        }
        public void SetOptions(KmlLayerOptions options)
        {
            // A null argument is ignored and the current options stay.
            if(options == null)
            {
                return;
            }
            // Values are merged into the existing Options object first, so SyncLayerOptions
            // receives the layer with the merged values.
            KmlLayerExtensions.CopyOptionsFrom(Options, options);
            KmlLayerExtensions.SyncLayerOptions(this);
        }
        public KmlLayerMetadata GetMetadata()
        {
            return KmlLayerExtensions.GetLayerMetadata(this);
        }
    }
}
