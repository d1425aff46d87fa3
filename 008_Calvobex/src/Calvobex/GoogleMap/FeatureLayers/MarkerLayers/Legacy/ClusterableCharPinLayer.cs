/*
 * Holds one layer's state for lettered pins and their clusters. The constructor builds per-size
 * normal and highlight cluster styles and two pin style objects, creates the marker and cluster
 * collections bound to this layer, and only then sets the behaviour flags to their defaults. Every
 * setter compares the new value with the stored one and returns early when nothing changes.
 * Otherwise it stores the value and walks the collections by index to pass it on. The pin style
 * objects are readonly and are changed only in place through CopyFrom, so a reference taken from
 * their getters follows later changes.
 */
using Calvobex.GoogleMap.DataLayers;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.Legacy;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;
using System;
using System.ComponentModel;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy
{
    /// <summary>
    /// The constructor is internal, so instances are created only inside the assembly and are tied
    /// to one BridgeBase source for their whole life.
    /// </summary>
    public sealed class ClusterableCharPinLayer : IFeatureLayer
    {
        #region Members

        #region - Properties' Members

        bool _clusterClickable;
        bool _clusterInspectable;
        bool _showMarkerDescription;
        bool _markerInspectable;
        bool _markerClickable;
        bool _markerDoubleClickable;
        bool _markerDraggable;
        bool _visible;
        int _zIndex;

        /// <summary>
        /// Readonly, so a new value is copied into this instance rather than replacing it; callers
        /// holding the getter's reference keep seeing current settings.
        /// </summary>
        readonly CharPinDisplaySettings _markerDisplaySettings;
        readonly CharPinDisplaySettings _markerHighlightDisplaySettings;

        #endregion

        #region - A Members

        BridgeBase _source;
        EFeatureLayerType _featureLayerType;
        string _id;
        string _displayName;
        /// <summary>
        /// Both cache arrays are indexed by the integer value of EClusterSize and sized to the
        /// enum's value count, so indexing holds only while the enum values run from 0 to count
        /// minus 1 without gaps.
        /// </summary>
        ClusterDisplaySettings[] _clusterNormalDisplayModeCache;
        ClusterDisplaySettings[] _clusterHighlightDisplayModeCache;
        ClusterableCharPinCollection _markerCollection;
        ClusterableCharPinClusterCollection _clusterCollection;
        object _tag;

        #endregion

        #endregion

        #region Constructors

        internal ClusterableCharPinLayer( BridgeBase source, string displayName, object tag = null )
        {
            Source = source;
            FeatureLayerType = EFeatureLayerType.ClusterableCharPin;
            // Id comes from the display name once and has a private setter, so renaming the layer
            // through DisplayName later leaves Id unchanged.
            Id = displayName;
            DisplayName = displayName;

            // 为 EClusterSize 的每个值建立一般显示模式与高亮显示模式的缓存
            Array eClusterSizeAll = Enum.GetValues( typeof(EClusterSize) );
            // Each size gets its own object in both arrays. The normal fill comes from
            // ClusterSizeTable per size, and every highlight fill starts as the shared default
            // color. For example, a size whose integer value is 2 fills slot 2 of each array.
            _clusterNormalDisplayModeCache = new ClusterDisplaySettings[eClusterSizeAll.Length];
            _clusterHighlightDisplayModeCache = new ClusterDisplaySettings[eClusterSizeAll.Length];
            foreach ( EClusterSize eClusterSize in eClusterSizeAll )
            {
                _clusterNormalDisplayModeCache[ (int)eClusterSize ] = new ClusterDisplaySettings() { ClusterSize = eClusterSize, FillColor = ClusterSizeTable.GetColor( eClusterSize ) };
                _clusterHighlightDisplayModeCache[ (int)eClusterSize ] = new ClusterDisplaySettings() { ClusterSize = eClusterSize, FillColor = ClusterSizeTable.DefaultColor };
            }

            // 自行实例化 Display Settings
            _markerDisplaySettings = new CharPinDisplaySettings();
            // Normal pins keep the type's own defaults, while highlight pins start with a light
            // blue fill.
            _markerHighlightDisplaySettings = new CharPinDisplaySettings { FillColor = Color.LightBlue };

            // 实例化 MarkerCollection
            MarkerCollection = new ClusterableCharPinCollection( this );

            // 实例化 ClusterCollection
            ClusterCollection = new ClusterableCharPinClusterCollection( this );

            // The flags below are written straight to the fields, not through the properties, so
            // none of the setter loops run against the newly created collections.
            Tag = tag;

            // 默认可点击
            _clusterClickable = true;

            // 默认可检查
            _clusterInspectable = true;

            // 默认显示信息视窗
            _showMarkerDescription = true;

            // 默认可检查
            _markerInspectable = true;

            // 默认可点击
            _markerClickable = true;

            // 默认可双击
            _markerDoubleClickable = true;

            // 默认不可拖拉
            _markerDraggable = false;

            // 默认显示
            _visible = true;

            // 默认Z-Order值为0
            _zIndex = 0;
        }

        #endregion

        #region Properties
        internal BridgeBase Source
        {
            get
            {
                return _source;
            }
            private set
            {
                _source = value;
            }
        }

        public EFeatureLayerType FeatureLayerType
        {
            get
            {
                return _featureLayerType;
            }
            private set
            {
                _featureLayerType = value;
            }
        }

        public string Id
        {
            get
            {
                return _id;
            }
            private set
            {
                _id = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }

        /// <summary>
        /// Returns the cache array itself, not a copy, so fill changes made by SetClusterColor show
        /// through any reference obtained here.
        /// </summary>
        internal ClusterDisplaySettings[] ClusterStyles
        {
            get
            {
                return _clusterNormalDisplayModeCache;
            }
            private set
            {
                _clusterNormalDisplayModeCache = value;
            }
        }

        /// <summary>
        /// Like ClusterStyles, this hands out the live highlight array that
        /// SetClusterHighlightColor edits in place.
        /// </summary>
        internal ClusterDisplaySettings[] ClusterHighlightStyles
        {
            get
            {
                return _clusterHighlightDisplayModeCache;
            }
            private set
            {
                _clusterHighlightDisplayModeCache = value;
            }
        }

        public CharPinDisplaySettings MarkerDisplaySettings
        {
            get
            {
                return _markerDisplaySettings;
            }
            set
            {
                // A null assignment is ignored, and the current settings stay as they are.
                if (value == null)
                    return;

                // Copies into the owned instance, then reapplies it to every marker's normal mode
                // by index; with no markers, only the stored settings change.
                _markerDisplaySettings.CopyFrom( value );

                for ( int i = 0; i < MarkerCollection.Count; i++ )
                    MarkerCollection.SetDisplaySettings( i, DisplayModeOption.Normal, _markerDisplaySettings );
            }
        }

        public CharPinDisplaySettings MarkerHighlightDisplaySettings
        {
            get
            {
                return _markerHighlightDisplaySettings;
            }
            set
            {
                if ( value == null )
                    return;

                // Same pattern as the normal settings, but the copy is pushed only to each
                // marker's highlight mode.
                _markerHighlightDisplaySettings.CopyFrom( value );

                for ( int i = 0; i < MarkerCollection.Count; i++ )
                    MarkerCollection.SetDisplaySettings( i, DisplayModeOption.Highlight, _markerHighlightDisplaySettings );
            }
        }

        public ClusterableCharPinCollection MarkerCollection
        {
            get
            {
                return _markerCollection;
            }
            private set
            {
                _markerCollection = value;
            }
        }

        public ClusterableCharPinClusterCollection ClusterCollection
        {
            get
            {
                return _clusterCollection;
            }
            private set
            {
                _clusterCollection = value;
            }
        }

        public Object Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        public void SetClusterColor( EClusterSize size, Color color )
        {
            // An equal color returns at once, so no cluster is revisited and PushCharClusterSizes
            // is not called.
            if ( _clusterNormalDisplayModeCache[ (int)size ].FillColor.Equals( color ) )
                return;

            _clusterNormalDisplayModeCache[ (int)size ].FillColor = color;

            // Called once for each actual color change, before the clusters are scanned.
            ClusterableCharPinExtensions.PushCharClusterSizes( ClusterCollection );

            for ( int i = 0; i < ClusterCollection.Count; i++ )
            {
                // Only clusters of the changed size that are currently in normal mode are
                // reapplied. For example, with three clusters of that size, two normal and one
                // highlighted, ApplyDisplayMode runs twice and the highlighted one is left as it
                // is.
                if ( ClusterableCharPinExtensions.GetCharClusterSize( ClusterCollection, i ) != size )
                    continue;

                DisplayModeOption currentDisplayMode = ClusterCollection.GetDisplayMode( i );
                if ( currentDisplayMode != DisplayModeOption.Normal )
                    continue;

                ClusterCollection.ApplyDisplayMode( i, currentDisplayMode, size );
            }
        }

        public void SetClusterHighlightColor( EClusterSize size, Color color )
        {
            // An equal color returns without scanning the clusters.
            if ( _clusterHighlightDisplayModeCache[ (int)size ].FillColor.Equals( color ) )
                return;

            _clusterHighlightDisplayModeCache[ (int)size ].FillColor = color;

            for ( int i = 0; i < ClusterCollection.Count; i++ )
            {
                // Mirror of SetClusterColor. Only clusters of this size that are currently
                // highlighted are reapplied, and clusters in normal mode are skipped.
                if ( ClusterableCharPinExtensions.GetCharClusterSize( ClusterCollection, i ) != size )
                    continue;

                DisplayModeOption currentDisplayMode = ClusterCollection.GetDisplayMode( i );
                if ( currentDisplayMode != DisplayModeOption.Highlight )
                    continue;

                ClusterCollection.ApplyDisplayMode( i, currentDisplayMode, size );
            }
        }

        public bool ClusterClickable
        {
            get
            {
                return _clusterClickable;
            }
            set
            {
                // An unchanged value returns before the collection is touched; every flag setter
                // below follows this same guard.
                if ( _clusterClickable == value )
                    return;

                _clusterClickable = value;

                ClusterCollection.SetVisible( value );
            }
        }

        public bool ClusterInspectable
        {
            get
            {
                return _clusterInspectable;
            }
            set
            {
                if ( _clusterInspectable == value )
                    return;

                _clusterInspectable = value;

                ClusterCollection.SetLabelsVisible( value );
            }
        }

        public bool ShowMarkerDescription
        {
            get
            {
                return _showMarkerDescription;
            }
            set
            {
                if ( _showMarkerDescription == value )
                    return;

                _showMarkerDescription = value;

                // Only markers present at the time of the assignment are updated here, one index
                // at a time.
                for ( int i = 0; i < MarkerCollection.Count; i++ )
                    MarkerCollection.SetShowDescription( i, value );
            }
        }

        public bool MarkerInspectable
        {
            get
            {
                return _markerInspectable;
            }
            set
            {
                if ( _markerInspectable == value )
                    return;

                _markerInspectable = value;

                // Loops over every current marker by index to pass on the new inspectable state.
                for ( int i = 0; i < MarkerCollection.Count; i++ )
                    MarkerCollection.SetInspectable( i, value );
            }
        }

        public bool MarkerClickable
        {
            get
            {
                return _markerClickable;
            }
            set
            {
                if ( _markerClickable == value )
                    return;

                _markerClickable = value;

                // Loops over every current marker by index to pass on the new clickable state.
                for ( int i = 0; i < MarkerCollection.Count; i++ )
                    MarkerCollection.SetClickable( i, value );
            }
        }

        public bool MarkerDoubleClickable
        {
            get
            {
                return _markerDoubleClickable;
            }
            set
            {
                if ( _markerDoubleClickable == value )
                    return;

                _markerDoubleClickable = value;

                // Loops over every current marker by index to pass on the new double-click state.
                for ( int i = 0; i < MarkerCollection.Count; i++ )
                    MarkerCollection.SetDoubleClickable( i, value );
            }
        }

        public bool MarkerDraggable
        {
            get
            {
                return _markerDraggable;
            }
            set
            {
                if ( _markerDraggable == value )
                    return;

                _markerDraggable = value;

                // Loops over every current marker by index to pass on the new draggable state.
                for ( int i = 0; i < MarkerCollection.Count; i++ )
                    MarkerCollection.SetDraggable( i, value );
            }
        }

        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                if ( _visible == value )
                    return;

                _visible = value;

                // The Count guard skips the call on an empty layer, but the new value is still
                // stored first. Only the marker collection receives it.
                if ( MarkerCollection.Count > 0 )
                    MarkerCollection.SetAllVisible( value );
            }
        }

        public int ZIndex
        {
            get
            {
                return _zIndex;
            }
            set
            {
                if ( _zIndex == value )
                    return;

                // Negative values are clamped to 0; for example, -3 stores 0. The equality check
                // above compares the raw value, so assigning -3 while the stored value is already
                // 0 still reaches SetAllZIndex(0).
                if ( value < 0 )
                    _zIndex = 0;
                else
                    _zIndex = value;

                // Passes the clamped field, not the raw value, and skips the call when there are
                // no markers.
                if ( MarkerCollection.Count > 0 )
                    MarkerCollection.SetAllZIndex( _zIndex );
            }
        }

        #endregion
    }
}
