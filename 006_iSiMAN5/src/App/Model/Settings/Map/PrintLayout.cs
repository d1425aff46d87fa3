/*
 * Holds the settings of one print page layout: its name, how the map sits on the page (rotation,
 * location, resolution), the page size, the paper and margins, and the items placed on the
 * designer canvas. Every setter returns early when the value is unchanged. Otherwise it stores the
 * value and raises a change notification for that property alone, so listeners hear only about
 * real changes. Nothing here checks ranges or keeps page size, paper and margins consistent with
 * one another.
 */
using System.Collections.Generic;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Model.Base;
using Mapsui.Geometries;
using CalroNia.Wpf.Designer.Items;

namespace iSiMAN5.App.Model.Settings.Map
{
    public class PrintLayout : NotifyPropertyChangedBase
    {
        private string _name;
        private bool _ignoreInventoryItemSelection;
        private int _mapRotation;
        private Point _mapLocation;
        private double? _mapResolution;
        private int? _pageWidth;
        private int? _pageHeight;
        private PaperSize _paperSize;
        private PaperOrientation _paperOrientation;
        private int? _leftMargin;
        private int? _topMargin;
        private int? _rightMargin;
        private int? _bottomMargin;
        /// <summary>
        /// Held by reference, so the layout shares the list the caller assigned.
        /// </summary>
        private List<ICanvasItem> _designerItems;

        #region Properties

        public string Name
        {
            get => _name;
            set
            {
                // The comparison is ordinal, so a change of letter case alone still counts as a
                // new name.
                if (string.Equals(_name, value, System.StringComparison.Ordinal))
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public bool IgnoreInventoryItemSelection
        {
            get => _ignoreInventoryItemSelection;
            set
            {
                if (_ignoreInventoryItemSelection == value)
                    return;
                _ignoreInventoryItemSelection = value;
                OnPropertyChanged(nameof(IgnoreInventoryItemSelection));
            }
        }
        /// <summary>
        /// Stored as given; no range of degrees is enforced.
        /// </summary>
        public int MapRotation
        {
            get => _mapRotation;
            set
            {
                if (_mapRotation == value)
                    return;
                _mapRotation = value;
                OnPropertyChanged(nameof(MapRotation));
            }
        }
        public Point MapLocation
        {
            get => _mapLocation;
            set
            {
                // Static object.Equals handles null on either side. Whether two separate Point
                // objects with the same coordinates count as equal depends on Point's own Equals.
                if (Equals(_mapLocation, value))
                    return;
                _mapLocation = value;
                OnPropertyChanged(nameof(MapLocation));
            }
        }
        public double? MapResolution
        {
            get => _mapResolution;
            set
            {
                // Nullable comparison: null equals null, and null against any number is a change,
                // e.g. going from null to 0.5 raises a notification.
                if (_mapResolution == value)
                    return;
                _mapResolution = value;
                OnPropertyChanged(nameof(MapResolution));
            }
        }
        /// <summary>
        /// The page dimensions and margins are nullable, and setting one to null is a change like
        /// any other.
        /// </summary>
        public int? PageWidth
        {
            get => _pageWidth;
            set
            {
                if (_pageWidth == value)
                    return;
                _pageWidth = value;
                OnPropertyChanged(nameof(PageWidth));
            }
        }
        public int? PageHeight
        {
            get => _pageHeight;
            set
            {
                if (_pageHeight == value)
                    return;
                _pageHeight = value;
                OnPropertyChanged(nameof(PageHeight));
            }
        }
        public PaperSize PaperSize
        {
            get => _paperSize;
            set
            {
                if (_paperSize == value)
                    return;
                _paperSize = value;
                OnPropertyChanged(nameof(PaperSize));
            }
        }
        public PaperOrientation PaperOrientation
        {
            get => _paperOrientation;
            set
            {
                if (_paperOrientation == value)
                    return;
                _paperOrientation = value;
                OnPropertyChanged(nameof(PaperOrientation));
            }
        }
        public int? LeftMargin
        {
            get => _leftMargin;
            set
            {
                if (_leftMargin == value)
                    return;
                _leftMargin = value;
                OnPropertyChanged(nameof(LeftMargin));
            }
        }
        public int? TopMargin
        {
            get => _topMargin;
            set
            {
                if (_topMargin == value)
                    return;
                _topMargin = value;
                OnPropertyChanged(nameof(TopMargin));
            }
        }
        public int? RightMargin
        {
            get => _rightMargin;
            set
            {
                if (_rightMargin == value)
                    return;
                _rightMargin = value;
                OnPropertyChanged(nameof(RightMargin));
            }
        }
        public int? BottomMargin
        {
            get => _bottomMargin;
            set
            {
                if (_bottomMargin == value)
                    return;
                _bottomMargin = value;
                OnPropertyChanged(nameof(BottomMargin));
            }
        }
        public List<ICanvasItem> DesignerItems
        {
            get => _designerItems;
            set
            {
                // Equals on two lists compares references, so adding or removing items inside the
                // same list raises no notification; only assigning a different list does.
                if (Equals(DesignerItems, value))
                    return;
                _designerItems = value;
                OnPropertyChanged(nameof(DesignerItems));
            }
        }

        #endregion

        /// <summary>
        /// Leaves every field at its default: null name and designer list, zero rotation, null
        /// resolution, size and margins, and the zero values of the paper enums.
        /// </summary>
        public PrintLayout() { }
    }
}
