/*
 * Carries a marker's new map position back into the layer data and tells subscribers about it.
 * Each of the two switch methods takes a feature type, a layer name and an index. It finds the
 * layer with the getter for that type, overwrites the marker's Lat and Lng, and only then invokes
 * the one delegate field that belongs to that type. Both methods handle the same eighteen types
 * but invoke two separate sets of fields. The third method writes nothing and only raises a mouse
 * event built from the same values. The handler fields are state held on the class; a null field
 * means the event is skipped, but the stored position still changes.
 */
using System.Drawing;
using System.Windows.Forms;

using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Picks one of eighteen feature types, writes latitude and longitude into the marker at
        /// index in the named layer, then raises that type's event with a FeatureDragEventArgs. For
        /// example, featureType Pin2, layerName "roads", index 3, mouseX 120.8 and mouseY 45.2
        /// update marker 3 of the Pin2 layer named "roads" and pass the point (120, 45) along with
        /// the new LatLng. A type with no case leaves every layer unchanged and raises nothing.
        /// </summary>
        internal override void OnMarkerDragStart(EFeatureLayerType featureType, string layerName, int index, double mouseX, double mouseY, double latitude, double longitude)
        {
            // Built once before the switch and handed to whichever event fires. It is built even
            // when featureType matches no case.
            var latLng = new LatLng(latitude, longitude);
            // Each case follows the same three steps: look up the layer by name, write both
            // coordinates into one marker, raise one field. Only the getter and the field differ
            // from case to case.
            switch (featureType)
            {
                // The case label alone selects both the getter and the handler field. Adding a new
                // feature type therefore needs a case in this method and a matching case in
                // OnMarkerDrag.
                case EFeatureLayerType.Icon:
                    {
                        // The two icon types read IconCollection, while every other type reads
                        // MarkerCollection. The shown code checks neither the layer name nor the
                        // index first. A bad name or an out-of-range index is handled by the
                        // getter or the indexer, and that result reaches the caller before any
                        // coordinate is written.
                        var icon = this.GetIconLayer(layerName).IconCollection[index];
                        // Both coordinates are written before the event is raised, so a handler
                        // that reads the marker back already sees the new latitude and longitude.
                        icon.Lat = latitude;
                        icon.Lng = longitude;
                        // The null-conditional call reads the field once and skips the event when
                        // nothing is subscribed. The marker keeps its new position either way. The
                        // casts to int truncate toward zero, so 120.8 becomes 120 and -0.6 becomes
                        // 0.
                        this.dragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                // Clusterable variants have their own getter and their own handler field. A marker
                // in a clusterable layer therefore never reaches subscribers of the plain type,
                // and the reverse is also true.
                case EFeatureLayerType.ClusterableIcon:
                    {
                        var icon = this.GetClusterableIconLayer(layerName).IconCollection[index];
                        icon.Lat = latitude;
                        icon.Lng = longitude;
                        // Changing the field named here changes which subscribers hear about this
                        // type. The same type in OnMarkerDrag raises a different field, so
                        // the two must be edited separately.
                        this.clusterableIconDragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                // Char pins, dot pins, icon pins and text pins all expose MarkerCollection. The
                // writes here go to the object returned by the indexer, so later reads through the
                // same layer see the new values.
                case EFeatureLayerType.CharPin:
                    {
                        var charPin = this.GetCharPinLayer(layerName).MarkerCollection[index];
                        charPin.Lat = latitude;
                        charPin.Lng = longitude;
                        this.charPinDragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableCharPin:
                    {
                        var charPin = this.GetClusterableCharPinLayer(layerName).MarkerCollection[index];
                        charPin.Lat = latitude;
                        charPin.Lng = longitude;
                        this.clusterableCharPinDragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.DotPin:
                    {
                        var dotPin = this.GetDotPinLayer(layerName).MarkerCollection[index];
                        dotPin.Lat = latitude;
                        dotPin.Lng = longitude;
                        this.dotPinDragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    {
                        var dotPin = this.GetClusterableDotPinLayer(layerName).MarkerCollection[index];
                        dotPin.Lat = latitude;
                        dotPin.Lng = longitude;
                        this.clusterableDotPinDragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.IconPin:
                    {
                        var iconPin = this.GetIconPinLayer(layerName).MarkerCollection[index];
                        iconPin.Lat = latitude;
                        iconPin.Lng = longitude;
                        this.iconPinDragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    {
                        var iconPin = this.GetClusterableIconPinLayer(layerName).MarkerCollection[index];
                        iconPin.Lat = latitude;
                        iconPin.Lng = longitude;
                        this.clusterableIconPinDragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.TextPin:
                    {
                        var textPin = this.GetTextPinLayer(layerName).MarkerCollection[index];
                        textPin.Lat = latitude;
                        textPin.Lng = longitude;
                        this.textPinDragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    {
                        var textPin = this.GetClusterableTextPinLayer(layerName).MarkerCollection[index];
                        textPin.Lat = latitude;
                        textPin.Lng = longitude;
                        this.clusterableTextPinDragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                // Pin1 to Pin4 and their clusterable forms repeat the same pattern. Only the
                // getter and the raised field change between them.
                case EFeatureLayerType.Pin1:
                    {
                        var pin1 = this.GetPin1Layer(layerName).MarkerCollection[index];
                        pin1.Lat = latitude;
                        pin1.Lng = longitude;
                        this.pin1DragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    {
                        var pin1 = this.GetClusterablePin1Layer(layerName).MarkerCollection[index];
                        pin1.Lat = latitude;
                        pin1.Lng = longitude;
                        this.clusterablePin1DragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.Pin2:
                    {
                        var pin2 = this.GetPin2Layer(layerName).MarkerCollection[index];
                        pin2.Lat = latitude;
                        pin2.Lng = longitude;
                        this.pin2DragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    {
                        var pin2 = this.GetClusterablePin2Layer(layerName).MarkerCollection[index];
                        pin2.Lat = latitude;
                        pin2.Lng = longitude;
                        this.clusterablePin2DragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.Pin3:
                    {
                        var pin = this.GetPin3Layer(layerName).MarkerCollection[index];
                        pin.Lat = latitude;
                        pin.Lng = longitude;
                        this.pin3DragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    {
                        var pin = this.GetClusterablePin3Layer(layerName).MarkerCollection[index];
                        pin.Lat = latitude;
                        pin.Lng = longitude;
                        this.clusterablePin3DragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.Pin4:
                    {
                        var pin = this.GetPin4Layer(layerName).MarkerCollection[index];
                        pin.Lat = latitude;
                        pin.Lng = longitude;
                        this.pin4DragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    {
                        var pin = this.GetClusterablePin4Layer(layerName).MarkerCollection[index];
                        pin.Lat = latitude;
                        pin.Lng = longitude;
                        this.clusterablePin4DragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    // There is no default branch. An unlisted type produces no write, no event and
                    // no error.
                    break;
            }
        }

        /// <summary>
        /// Uses the same lookup and write as OnMarkerDragStart for the same eighteen types, but
        /// each type raises a field from a second set. A subscriber attached to one set never
        /// receives calls made through the other method. Each call writes its own latitude and
        /// longitude into the marker, so the most recent call decides the stored position.
        /// </summary>
        internal override void OnMarkerDrag(EFeatureLayerType featureType, string layerName, int index, double mouseX, double mouseY, double latitude, double longitude)
        {
            // As above, the LatLng is created before the switch, whether or not a case matches.
            var latLng = new LatLng(latitude, longitude);
            switch (featureType)
            {
                // Icon raises iconDragHandler here, not dragStartHandler. The link between a
                // type and its field is set case by case and follows no pattern that can be relied
                // on when editing.
                case EFeatureLayerType.Icon:
                    {
                        var icon = this.GetIconLayer(layerName).IconCollection[index];
                        icon.Lat = latitude;
                        icon.Lng = longitude;
                        // The FeatureDragEventArgs carries the layer name and index unchanged, so
                        // a handler can find the same marker again through the matching layer
                        // getter.
                        this.iconDragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableIcon:
                    {
                        var icon = this.GetClusterableIconLayer(layerName).IconCollection[index];
                        icon.Lat = latitude;
                        icon.Lng = longitude;
                        this.clusterableIconDragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.CharPin:
                    {
                        var charPin = this.GetCharPinLayer(layerName).MarkerCollection[index];
                        charPin.Lat = latitude;
                        charPin.Lng = longitude;
                        this.charPinDragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableCharPin:
                    {
                        var charPin = this.GetClusterableCharPinLayer(layerName).MarkerCollection[index];
                        charPin.Lat = latitude;
                        charPin.Lng = longitude;
                        this.clusterableCharPinDragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.DotPin:
                    {
                        var dotPin = this.GetDotPinLayer(layerName).MarkerCollection[index];
                        dotPin.Lat = latitude;
                        dotPin.Lng = longitude;
                        this.dotPinDragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    {
                        var dotPin = this.GetClusterableDotPinLayer(layerName).MarkerCollection[index];
                        dotPin.Lat = latitude;
                        dotPin.Lng = longitude;
                        this.dragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                // The pairs of icon pin and text pin types raise fields different from those used
                // for the same types in OnMarkerDragStart. Swapping a field here would send
                // overlay calls to the other method's subscribers.
                case EFeatureLayerType.IconPin:
                    {
                        var iconPin = this.GetIconPinLayer(layerName).MarkerCollection[index];
                        iconPin.Lat = latitude;
                        iconPin.Lng = longitude;
                        this.iconPinDragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    {
                        var iconPin = this.GetClusterableIconPinLayer(layerName).MarkerCollection[index];
                        iconPin.Lat = latitude;
                        iconPin.Lng = longitude;
                        this.clusterableIconPinDragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.TextPin:
                    {
                        var textPin = this.GetTextPinLayer(layerName).MarkerCollection[index];
                        textPin.Lat = latitude;
                        textPin.Lng = longitude;
                        this.textPinDragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    {
                        var textPin = this.GetClusterableTextPinLayer(layerName).MarkerCollection[index];
                        textPin.Lat = latitude;
                        textPin.Lng = longitude;
                        this.clusterableTextPinDragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                // For Pin1 the write goes through MarkerCollection as in the other method. Only
                // the raised field differs.
                case EFeatureLayerType.Pin1:
                    {
                        var pin1 = this.GetPin1Layer(layerName).MarkerCollection[index];
                        pin1.Lat = latitude;
                        pin1.Lng = longitude;
                        this.pin1DragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    {
                        var pin1 = this.GetClusterablePin1Layer(layerName).MarkerCollection[index];
                        pin1.Lat = latitude;
                        pin1.Lng = longitude;
                        this.clusterablePin1DragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.Pin2:
                    {
                        var pin2 = this.GetPin2Layer(layerName).MarkerCollection[index];
                        pin2.Lat = latitude;
                        pin2.Lng = longitude;
                        this.pin2DragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    {
                        var pin2 = this.GetClusterablePin2Layer(layerName).MarkerCollection[index];
                        pin2.Lat = latitude;
                        pin2.Lng = longitude;
                        this.PinDragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.Pin3:
                    {
                        var pin = this.GetPin3Layer(layerName).MarkerCollection[index];
                        pin.Lat = latitude;
                        pin.Lng = longitude;
                        this.pin3DragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    {
                        var pin = this.GetClusterablePin3Layer(layerName).MarkerCollection[index];
                        pin.Lat = latitude;
                        pin.Lng = longitude;
                        this.clusterablePin3DragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                // Pin4 and ClusterablePin4 raise different fields from each other and from their
                // counterparts in OnMarkerDragStart.
                case EFeatureLayerType.Pin4:
                    {
                        var pin = this.GetPin4Layer(layerName).MarkerCollection[index];
                        pin.Lat = latitude;
                        pin.Lng = longitude;
                        this.pin4DragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
                // This is the last case. Any type after it in the enum, if one exists, falls
                // through to no action.
                case EFeatureLayerType.ClusterablePin4:
                    {
                        var pin = this.GetClusterablePin4Layer(layerName).MarkerCollection[index];
                        pin.Lat = latitude;
                        pin.Lng = longitude;
                        this.clusterablePin4DragHandler?.Invoke(this, new FeatureDragEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), latLng));
                    }
                    break;
            }
        }

        /// <summary>
        /// Raises a FeatureMouseEventArgs rather than a drag event. Unlike the two switch methods,
        /// it takes no feature type and writes no coordinates into any layer, so the marker at
        /// index keeps whatever position is already stored. The point uses the same truncating
        /// casts, so mouseX 99.9 becomes 99.
        /// </summary>
        internal override void OnPolylineMouseMove(string layerName, int index, double mouseX, double mouseY, double latitude, double longitude)
        {
            // With no subscriber, the call does nothing at all. With subscribers, the same layer
            // name, index, point and LatLng are passed that a drag call would pass.
            if (this.polylineMouseMoveHandler != null)
                this.polylineMouseMoveHandler(this, new FeatureMouseEventArgs(layerName, index, new Point((int)mouseX, (int)mouseY), new LatLng(latitude, longitude)));
        }
    }
}
