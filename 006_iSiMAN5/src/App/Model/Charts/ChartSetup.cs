/*
 * Holds every display setting of one chart and the list of per-series setups, and turns those
 * setups into the series collections a chart view binds to. The constructor subscribes to its own
 * property changes, so replacing SeriesSetup or toggling SizeAuto runs follow-up work at once.
 * Each series setup is validated and watched. Its IsValid changes roll up into IsValid here, and
 * its ChartSeries or ChartSeries3D changes rebuild Series and Series3D. Changes to its grouping,
 * filtering or sorting raise DataRequested for that series. Serialize and Deserialize round-trip
 * the setup as XML; members marked XmlIgnore are either derived or runtime-only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Media;
using ExtendedXmlSerializer;
using ExtendedXmlSerializer.ContentModel.Conversion;
using ExtendedXmlSerializer.Core.Specifications;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Base;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using ExtendedXmlSerializer.Configuration;
using iSiMAN5.App.Enums;
using Syncfusion.UI.Xaml.Charts;
using System.Windows;
using ExtendedXmlSerializer.ExtensionModel.Content;

namespace iSiMAN5.App.Model.Charts
{
    internal class ChartSetup:NotifyPropertyChangedBase
    {
        /// <summary>
        /// Every setter below reports through OnPropertyChanged, and this constructor listens to
        /// those same notifications. Assigning SeriesSetup or changing SizeAuto therefore triggers
        /// the extra work here with no separate call.
        /// </summary>
        public ChartSetup()
        {
            // The handler is attached before SeriesSetup is first assigned, so that first
            // assignment already runs through it. Setting SeriesSetup to null does nothing here.
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(SeriesSetup))
                {
                    if (SeriesSetup != null)
                    {
                        SeriesSetupChanged();
                        // SeriesSetupChanged re-hooks every item, so it runs again on each add,
                        // remove or replace within the collection. New items are hooked and
                        // validated, and the drawn series are rebuilt.
                        SeriesSetup.CollectionChanged += (a, b) => SeriesSetupChanged();
                    }
                }
                else if (e.PropertyName == nameof(SizeAuto))
                {
                    // Copies the rendered size into the stored size whenever SizeAuto flips.
                    // Example: a chart showing at 800 x 600 keeps 800 by 600 when auto sizing is
                    // switched off, instead of falling back to an empty or stale size. Switching
                    // it back on also copies, but SizeWrapperWidth and SizeWrapperHeight then
                    // return NaN anyway.
                    SizeWidth = SizeActualWidth;
                    SizeHeight = SizeActualHeight;
                }
            };

            // Goes through the property setter, which starts the hookup above. Right after
            // construction IsValid is true, because an empty list counts as valid, and Series and
            // Series3D are rebuilt empty.
            SeriesSetup = new ObservableCollection<ChartSeriesSetup>();
        }

        #region ShowValueLabel property
        private bool _showValueLabel = true;
        public bool ShowValueLabel
        {
            get { return _showValueLabel; }
            set
            {
                if (_showValueLabel == value)
                    return;

                _showValueLabel = value;
                var notify = nameof(ShowValueLabel);
                OnPropertyChanged(notify);
            }
        }
        #endregion

        #region Series (readonly) property
        /// <summary>
        /// Built only by UpdateSeriesCollection, which always assigns a brand new collection
        /// instead of editing this one. The reference check in the setter therefore always lets the
        /// change notification through.
        /// </summary>
        private ChartSeriesCollection _series = new ChartSeriesCollection();
        [System.Xml.Serialization.XmlIgnore]
        public ChartSeriesCollection Series
        {
            get { return _series; }
            private set
            {
                if (Equals(_series, value))
                    return;
                
                _series = value;
                var notify = nameof(Series);
                OnPropertyChanged(notify);
            }
        }
        #endregion

        #region Series3D (readonly) property
        /// <summary>
        /// Filled instead of Series when Is3D is true; otherwise it is replaced with an empty
        /// collection.
        /// </summary>
        private ChartSeries3DCollection _series3D = new ChartSeries3DCollection();
        [System.Xml.Serialization.XmlIgnore]
        public ChartSeries3DCollection Series3D
        {
            get { return _series3D; }
            private set
            {
                if (Equals(_series3D, value))
                    return;
                
                _series3D = value;
                var notify = nameof(Series3D);
                OnPropertyChanged(notify);
            }
        }
        #endregion

        #region SeriesSetup property
        /// <summary>
        /// The saved list of per-series setups and the single source for IsValid, Series and
        /// Series3D. Replacing the whole collection triggers the constructor's handler, which hooks
        /// the new collection's CollectionChanged.
        /// </summary>
        private ObservableCollection<ChartSeriesSetup> _seriesSetup;
        public ObservableCollection<ChartSeriesSetup> SeriesSetup
        {
            get { return _seriesSetup; }
            set
            {
                if (Equals(SeriesSetup, value))
                    return;
                
                _seriesSetup = value;
                var notify = nameof(SeriesSetup);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        
        #region IsValid property
        /// <summary>
        /// Kept only by Revalidate: true when every series setup is valid, including when there are
        /// none.
        /// </summary>
        private bool _isValid;
        public bool IsValid
        {
            get { return _isValid; }
            private set
            {
                if (_isValid == value)
                    return;
                
                _isValid = value;
                var nofify = nameof(IsValid);
                OnPropertyChanged(nofify);
            }
        }
        #endregion
        
        #region Foreground property
        private Color _foreground = Colors.Black;
        public Color Foreground
        {
            get { return _foreground; }
            set
            {
                if (Color.Equals(_foreground, value))
                    return;

                // These four checks must run before the field is overwritten, because they compare
                // against the old foreground. A title, legend or axis-title colour that still
                // equals the old foreground follows the new one; a colour set separately is left
                // alone. Example: all black, title set to blue, then Foreground set to red makes
                // the legend and both axis titles red and leaves the title blue.
                if (_foreground == TitleForeground)
                    TitleForeground = value;

                if (_foreground == LegendForeground)
                    LegendForeground = value;

                if (_foreground == PrimaryAxisTitleForeground)
                    PrimaryAxisTitleForeground = value;

                if (_foreground == SecondaryAxisTitleForeground)
                    SecondaryAxisTitleForeground = value;

                _foreground = value;
                var notify = nameof(Foreground);
                OnPropertyChanged(notify);
            }
        }
        #endregion

        #region Background property
        private Color _background = Colors.White;
        public Color Background
        {
            get { return _background; }
            set
            {
                if (Color.Equals(_background, value))
                    return;

                _background = value;
                var notify = nameof(Background);
                OnPropertyChanged(notify);
            }
        }
        #endregion

        #region WallColor property
        private Color _wallColor = Colors.LightGray;
        public Color WallColor
        {
            get { return _wallColor; }
            set
            {
                if (Color.Equals(_wallColor, value))
                    return;

                _wallColor = value;
                var notify = nameof(WallColor);
                OnPropertyChanged(notify);
            }
        }
        #endregion


        #region SizeAuto PROPERTY
        private bool _sizeAuto = true;
        public bool SizeAuto
        {
            get { return _sizeAuto; }
            set
            {
                if (_sizeAuto == value)
                    return;

                _sizeAuto = value;
                // The two wrapper sizes depend on SizeAuto, so views bound to them are told as
                // well. The SizeAuto notification itself runs the constructor's size copy.
                var notify = nameof(SizeWrapperWidth);
                OnPropertyChanged(notify);
                notify = nameof(SizeWrapperHeight);
                OnPropertyChanged(notify);
                notify = nameof(SizeAuto);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region SizeWidth property
        /// <summary>
        /// Width is kept as text so an input box can bind to it directly; the number is derived
        /// from it. This string carries the Int attribute and is marked XmlIgnore, while the
        /// numeric SizeWidth is not.
        /// </summary>
        private string _sizeWidth;
        [Int]
        [System.Xml.Serialization.XmlIgnore]
        public string SizeWidthString
        {
            get { return _sizeWidth; }
            set

            {
                if (string.Equals(_sizeWidth, value, StringComparison.Ordinal))
                    return;

                _sizeWidth = value;
                var notify = nameof(SizeWidth);
                OnPropertyChanged(notify);
                notify = nameof(SizeWrapperWidth);
                OnPropertyChanged(notify);
                notify = nameof(SizeWidthString);
                OnPropertyChanged(notify);
            }

        }

        public double SizeWidth
        {
            // Reads the number from the stored text, with NaN handed to TryConvert as the fallback
            // for text that can't be converted.
            get { return SizeWidthString.TryConvert(double.NaN); }
            set
            {
                // NaN never equals itself, so assigning NaN always passes this check and rewrites
                // the text. Writing the text already raises SizeWidth and SizeWrapperWidth, and
                // the two raises below repeat them.
                if (SizeWidth == value)
                    return;

                SizeWidthString = value.ToString();
                var notify = nameof(SizeWrapperWidth);
                OnPropertyChanged(notify);
                notify = nameof(SizeWidth);
                OnPropertyChanged(notify);
            }
        }
        
        #endregion
        
        #region SizeWrapperWidth property (readonly)
        /// <summary>
        /// The width a view should use: NaN while SizeAuto is on, which in WPF means size to the
        /// available space, otherwise the stored width. Example: SizeAuto off and SizeWidthString
        /// "640" gives 640.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public double SizeWrapperWidth => SizeAuto ? double.NaN : SizeWidth;
        #endregion

        #region SizeHeight property
        /// <summary>
        /// Height text, handled the same way as the width text, with SizeHeight derived from it.
        /// </summary>
        private string _sizeHeight;
        [Int]
        [System.Xml.Serialization.XmlIgnore]
        public string SizeHeightString
        {
            get { return _sizeHeight; }
            set

            {
                if (string.Equals(_sizeHeight, value, StringComparison.Ordinal))
                    return;

                _sizeHeight = value;
                var notify = nameof(SizeHeight);
                OnPropertyChanged(notify);
                notify = nameof(SizeWrapperHeight);
                OnPropertyChanged(notify);
                notify = nameof(SizeHeightString);
                OnPropertyChanged(notify);
            }

        }

        public double SizeHeight
        {
            // Same conversion as SizeWidth, with NaN as the fallback.
            get { return SizeHeightString.TryConvert(double.NaN); }
            set
            {
                // As with the width, assigning NaN always gets past this check.
                if (SizeHeight == value)
                    return;

                SizeHeightString = value.ToString();
                var notify = nameof(SizeWrapperHeight);
                OnPropertyChanged(notify);
                notify = nameof(SizeHeight);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region SizeWrapperHeight property (readonly)
        /// <summary>
        /// NaN while SizeAuto is on, otherwise the stored height.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public double SizeWrapperHeight => SizeAuto ? double.NaN : SizeHeight;
        #endregion

        #region SizeActualWidth property
        /// <summary>
        /// The size the chart actually rendered at, written from outside and not saved. The
        /// constructor copies it into SizeWidth when SizeAuto changes. Each change also refreshes
        /// the SizeActual text.
        /// </summary>
        private double _sizeActualWidth;
        [System.Xml.Serialization.XmlIgnore]
        public double SizeActualWidth
        {
            get { return _sizeActualWidth; }
            set
            {
                if (_sizeActualWidth == value)
                    return;

                _sizeActualWidth = value;
                var notify = nameof(SizeActual);
                OnPropertyChanged(notify);
                notify = nameof(SizeActualWidth);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region SizeActualHeight property
        private double _sizeActualHeight;
        [System.Xml.Serialization.XmlIgnore]
        public double SizeActualHeight
        {
            get { return _sizeActualHeight; }
            set
            {
                if (_sizeActualHeight == value)
                    return;

                _sizeActualHeight = value;
                var notify = nameof(SizeActual);
                OnPropertyChanged(notify);
                notify = nameof(SizeActualHeight);
                OnPropertyChanged(notify);
            }
        }
        #endregion

        #region SizeActual (readonly) property
        /// <summary>
        /// Display text of the rendered size, for example "800 x 600".
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string SizeActual => SizeActualWidth + " x " + SizeActualHeight;
        #endregion

        #region Title property
        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                _title = value;
                // TitleVisible is derived from the title, so it is announced before the title
                // itself.
                var notify = nameof(TitleVisible);
                OnPropertyChanged(notify);
                notify = nameof(Title);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region TitleFontSize property
        private double _titleFontSize = 20;
        public double TitleFontSize
        {
            get { return _titleFontSize; }
            set
            {
                if (_titleFontSize == value)
                    return;

                _titleFontSize = value;
                var notify = nameof(TitleFontSize);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region TitleVisible (readonly) property
        /// <summary>
        /// A title that is null, empty or only whitespace hides the title element.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool TitleVisible => !string.IsNullOrWhiteSpace(Title);
        #endregion

        #region TitleAlignmentIndex property
        /// <summary>
        /// Index into the alignment choices mapped by TitleAlignment; the default 1 gives Center.
        /// </summary>
        private int _titleAlignmentIndex = 1;
        public int TitleAlignmentIndex
        {
            get { return _titleAlignmentIndex; }
            set
            {
                if (_titleAlignmentIndex == value)
                    return;

                _titleAlignmentIndex = value;
                var notify = nameof(TitleAlignment);
                OnPropertyChanged(notify);
                notify = nameof(TitleAlignmentIndex);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region TitleAlignment property
        [System.Xml.Serialization.XmlIgnore]
        public HorizontalAlignment TitleAlignment
        {
            get
            {
                // Only 0 and 2 are special; 1 and any out-of-range index such as -1 or 5 fall back
                // to Center.
                switch (TitleAlignmentIndex)
                {
                    case 0:
                        return HorizontalAlignment.Left;
                    case 2:
                        return HorizontalAlignment.Right;
                    default:
                        return HorizontalAlignment.Center;
                }

            }
        }
        #endregion
        
        #region TitleItalic property
        private bool _titleItalic;
        public bool TitleItalic
        {
            get { return _titleItalic; }
            set
            {
                if (_titleItalic == value)
                    return;

                _titleItalic = value;
                var notify = nameof(TitleItalic);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region TitleBold property
        private bool _titleBold;
        public bool TitleBold
        {
            get { return _titleBold; }
            set
            {
                if (_titleBold == value)
                    return;

                _titleBold = value;
                var notify = nameof(TitleBold);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region TitleUnderline property
        private bool _titleUnderline;
        public bool TitleUnderline
        {
            get { return _titleUnderline; }
            set
            {
                if (_titleUnderline == value)
                    return;

                _titleUnderline = value;
                var notify = nameof(TitleUnderline);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region TitleForeground property
        private Color _titleForeground = Colors.Black;
        public Color TitleForeground
        {
            get { return _titleForeground; }
            set
            {
                if (Color.Equals(_titleForeground, value))
                    return;

                _titleForeground = value;
                var notify = nameof(TitleForeground);
                OnPropertyChanged(notify);
            }
        }
        #endregion

        #region PrimaryAxisVisible property
        private bool _primaryAxisVisible = true;
        public bool PrimaryAxisVisible
        {
            get { return _primaryAxisVisible; }
            set
            {
                if (_primaryAxisVisible == value)
                    return;

                _primaryAxisVisible = value;
                var notify = nameof(PrimaryAxisVisible);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region PrimaryAxisLabelPosition property
        private AxisElementPosition _primaryAxisLabelPosition = AxisElementPosition.Outside;
        public AxisElementPosition PrimaryAxisLabelPosition
        {
            get { return _primaryAxisLabelPosition; }
            set
            {
                if (_primaryAxisLabelPosition == value)
                    return;

                _primaryAxisLabelPosition = value;
                var notify = nameof(PrimaryAxisLabelPosition);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region PrimaryAxisLookuptableFormat property
        /// <summary>
        /// No initializer, so this starts at the enum's default value. The legend's format below
        /// starts at Description.
        /// </summary>
        private LookuptableFormat _primaryAxisLookuptableFormat;
        public LookuptableFormat PrimaryAxisLookuptableFormat
        {
            get { return _primaryAxisLookuptableFormat; }
            set
            {
                if (_primaryAxisLookuptableFormat == value)
                    return;

                _primaryAxisLookuptableFormat = value;
                var notify = nameof(PrimaryAxisLookuptableFormat);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region PrimaryAxisLabelRotation property
        private double _primaryAxisLabelRotation;
        public double PrimaryAxisLabelRotation
        {
            get { return _primaryAxisLabelRotation; }
            set
            {
                if (_primaryAxisLabelRotation == value)
                    return;

                _primaryAxisLabelRotation = value;
                var notify = nameof(PrimaryAxisLabelRotation);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region PrimaryAxisLabelFontSize property
        private double _primaryAxisLabelFontSize = 13;
        public double PrimaryAxisLabelFontSize
        {
            get { return _primaryAxisLabelFontSize; }
            set
            {
                if (_primaryAxisLabelFontSize == value)
                    return;

                _primaryAxisLabelFontSize = value;
                var notify = nameof(PrimaryAxisLabelFontSize);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region PrimaryAxisTitle property
        private string _primaryAxisTitle;
        public string PrimaryAxisTitle
        {
            get { return _primaryAxisTitle; }
            set
            {
                if (string.Equals(_primaryAxisTitle, value, StringComparison.Ordinal))
                    return;

                _primaryAxisTitle = value;
                // Announced first because it is derived from the new title text.
                var notify = nameof(PrimaryAxisTitleVisible);
                OnPropertyChanged(notify);
                notify = nameof(PrimaryAxisTitle);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region PrimaryAxisTitleVisible (readonly) property
        /// <summary>
        /// Whitespace-only or empty axis titles hide the axis title element.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool PrimaryAxisTitleVisible => !string.IsNullOrWhiteSpace(PrimaryAxisTitle);
        #endregion
        #region PrimaryAxisTitleFontSize property
        private double _primaryAxisTitleFontSize = 16;
        public double PrimaryAxisTitleFontSize
        {
            get { return _primaryAxisTitleFontSize; }
            set
            {
                if (_primaryAxisTitleFontSize == value)
                    return;

                _primaryAxisTitleFontSize = value;
                var notify = nameof(PrimaryAxisTitleFontSize);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region PrimaryAxisTitleItalic property
        private bool _primaryAxisTitleItalic;
        public bool PrimaryAxisTitleItalic
        {
            get { return _primaryAxisTitleItalic; }
            set
            {
                if (_primaryAxisTitleItalic == value)
                    return;

                _primaryAxisTitleItalic = value;
                var notify = nameof(PrimaryAxisTitleItalic);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region PrimaryAxisTitleBold property
        private bool _primaryAxisTitleBold;
        public bool PrimaryAxisTitleBold
        {
            get { return _primaryAxisTitleBold; }
            set
            {
                if (_primaryAxisTitleBold == value)
                    return;

                _primaryAxisTitleBold = value;
                var notify = nameof(PrimaryAxisTitleBold);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region PrimaryAxisTitleUnderline property
        private bool _primaryAxisTitleUnderline;
        public bool PrimaryAxisTitleUnderline
        {
            get { return _primaryAxisTitleUnderline; }
            set
            {
                if (_primaryAxisTitleUnderline == value)
                    return;

                _primaryAxisTitleUnderline = value;
                var notify = nameof(PrimaryAxisTitleUnderline);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region PrimaryAxisTitleForeground property
        private Color _primaryAxisTitleForeground = Colors.Black;
        public Color PrimaryAxisTitleForeground
        {
            get { return _primaryAxisTitleForeground; }
            set
            {
                if (Color.Equals(_primaryAxisTitleForeground, value))
                    return;

                _primaryAxisTitleForeground = value;
                var notify = nameof(PrimaryAxisTitleForeground);
                OnPropertyChanged(notify);
            }
        }
        #endregion

        #region SecondaryAxisVisible property
        private bool _secondaryAxisVisible = true;
        public bool SecondaryAxisVisible
        {
            get { return _secondaryAxisVisible; }
            set
            {
                if (_secondaryAxisVisible == value)
                    return;

                _secondaryAxisVisible = value;
                var notify = nameof(SecondaryAxisVisible);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region SecondaryAxisLabelPosition property
        private AxisElementPosition _secondaryAxisLabelPosition = AxisElementPosition.Outside;
        public AxisElementPosition SecondaryAxisLabelPosition
        {
            get { return _secondaryAxisLabelPosition; }
            set
            {
                if (_secondaryAxisLabelPosition == value)
                    return;

                _secondaryAxisLabelPosition = value;
                var notify = nameof(SecondaryAxisLabelPosition);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region SecondaryAxisLabelRotation property
        private double _secondaryAxisLabelRotation;
        public double SecondaryAxisLabelRotation
        {
            get { return _secondaryAxisLabelRotation; }
            set
            {
                if (_secondaryAxisLabelRotation == value)
                    return;

                _secondaryAxisLabelRotation = value;
                var notify = nameof(SecondaryAxisLabelRotation);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region SecondaryAxisLabelFontSize property
        private double _secondaryAxisLabelFontSize = 13;
        public double SecondaryAxisLabelFontSize
        {
            get { return _secondaryAxisLabelFontSize; }
            set
            {
                if (_secondaryAxisLabelFontSize == value)
                    return;

                _secondaryAxisLabelFontSize = value;
                var notify = nameof(SecondaryAxisLabelFontSize);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region SecondaryAxisTitle property
        private string _secondaryAxisTitle;
        public string SecondaryAxisTitle
        {
            get { return _secondaryAxisTitle; }
            set
            {
                if (string.Equals(_secondaryAxisTitle, value, StringComparison.Ordinal))
                    return;

                _secondaryAxisTitle = value;
                // The visibility flag is derived from the title text, so it is raised together
                // with it.
                var notify = nameof(SecondaryAxisTitleVisible);
                OnPropertyChanged(notify);
                notify = nameof(SecondaryAxisTitle);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region SecondaryAxisTitleVisible (readonly) property
        [System.Xml.Serialization.XmlIgnore]
        public bool SecondaryAxisTitleVisible => !string.IsNullOrWhiteSpace(SecondaryAxisTitle);
        #endregion
        #region SecondaryAxisTitleFontSize property
        private double _secondaryAxisTitleFontSize = 16;
        public double SecondaryAxisTitleFontSize
        {
            get { return _secondaryAxisTitleFontSize; }
            set
            {
                if (_secondaryAxisTitleFontSize == value)
                    return;

                _secondaryAxisTitleFontSize = value;
                var notify = nameof(SecondaryAxisTitleFontSize);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region SecondaryAxisTitleItalic property
        private bool _secondaryAxisTitleItalic;
        public bool SecondaryAxisTitleItalic
        {
            get { return _secondaryAxisTitleItalic; }
            set
            {
                if (_secondaryAxisTitleItalic == value)
                    return;

                _secondaryAxisTitleItalic = value;
                var notify = nameof(SecondaryAxisTitleItalic);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region SecondaryAxisTitleBold property
        private bool _secondaryAxisTitleBold;
        public bool SecondaryAxisTitleBold
        {
            get { return _secondaryAxisTitleBold; }
            set
            {
                if (_secondaryAxisTitleBold == value)
                    return;

                _secondaryAxisTitleBold = value;
                var notify = nameof(SecondaryAxisTitleBold);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region SecondaryAxisTitleUnderline property
        private bool _secondaryAxisTitleUnderline;
        public bool SecondaryAxisTitleUnderline
        {
            get { return _secondaryAxisTitleUnderline; }
            set
            {
                if (_secondaryAxisTitleUnderline == value)
                    return;

                _secondaryAxisTitleUnderline = value;
                var notify = nameof(SecondaryAxisTitleUnderline);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region SecondaryAxisTitleForeground property
        private Color _secondaryAxisTitleForeground = Colors.Black;
        public Color SecondaryAxisTitleForeground
        {
            get { return _secondaryAxisTitleForeground; }
            set
            {
                if (Color.Equals(_secondaryAxisTitleForeground, value))
                    return;

                _secondaryAxisTitleForeground = value;
                var notify = nameof(SecondaryAxisTitleForeground);
                OnPropertyChanged(notify);
            }
        }
        #endregion

        #region LegendVisible property
        private bool _legendVisible;
        public bool LegendVisible
        {
            get { return _legendVisible; }
            set
            {
                if (_legendVisible == value)
                    return;

                _legendVisible = value;
                var notify = nameof(LegendVisible);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region LegendPositionIndex property
        /// <summary>
        /// Index into the positions mapped by LegendPosition; the default 2 means Right.
        /// </summary>
        private int _legendPositionIndex = 2;
        public int LegendPositionIndex
        {
            get { return _legendPositionIndex; }
            set
            {
                if (_legendPositionIndex == value)
                    return;

                _legendPositionIndex = value;
                // Both derived legend properties depend on this index, so each is announced with
                // it.
                var notify = nameof(LegendPosition);
                OnPropertyChanged(notify);
                notify = nameof(LegendOrientation);
                OnPropertyChanged(notify);
                notify = nameof(LegendPositionIndex);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region LegendPosition property
        [System.Xml.Serialization.XmlIgnore]
        public ChartDock LegendPosition
        {
            get
            {
                // 0 Left, 1 Top, 3 Bottom; 2 and every out-of-range value fall back to Right.
                switch (LegendPositionIndex)
                {
                    case 0:
                        return ChartDock.Left;
                    case 1:
                        return ChartDock.Top;
                    case 3:
                        return ChartDock.Bottom;
                    default:
                        return ChartDock.Right;
                }
            }
        }
        #endregion
        #region LegendOrientation property
        [System.Xml.Serialization.XmlIgnore]
        public ChartOrientation LegendOrientation
        {
            get
            {
                // Follows from the dock side: a legend at Top or Bottom lays out horizontally, and
                // one at Left or Right vertically. Example: the default index 2 gives Right, so
                // Vertical.
                switch (LegendPosition)
                {
                    case ChartDock.Top:
                    case ChartDock.Bottom:
                        return ChartOrientation.Horizontal;
                    default:
                        return ChartOrientation.Vertical;
                }
            }
        }
        #endregion
        #region LegendForeground property
        private Color _legendForeground = Colors.Black;
        public Color LegendForeground
        {
            get { return _legendForeground; }
            set
            {
                if (Color.Equals(_legendForeground, value))
                    return;

                _legendForeground = value;
                var notify = nameof(LegendForeground);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region LegendFontSize property
        private double _legendFontSize = 13;
        public double LegendFontSize
        {
            get { return _legendFontSize; }
            set
            {
                if (_legendFontSize == value)
                    return;

                _legendFontSize = value;
                var notify = nameof(LegendFontSize);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region LegendLookuptableFormat property
        private LookuptableFormat _legendLookuptableFormat = LookuptableFormat.Description;
        public LookuptableFormat LegendLookuptableFormat
        {
            get { return _legendLookuptableFormat; }
            set
            {
                if (_legendLookuptableFormat == value)
                    return;

                _legendLookuptableFormat = value;
                var notify = nameof(LegendLookuptableFormat);
                OnPropertyChanged(notify);
            }
        }
        #endregion

        #region EnableZooming property
        private bool _enableZooming = true;
        public bool EnableZooming
        {
            get { return _enableZooming; }
            set
            {
                if (_enableZooming == value)
                    return;

                _enableZooming = value;
                var notify = nameof(EnableZooming);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region EnableZoomingToolbar property
        private bool _enableZoomingToolbar;

        public bool EnableZoomingToolbar
        {
            get { return _enableZoomingToolbar; }
            set
            {
                if (_enableZoomingToolbar == value)
                    return;

                _enableZoomingToolbar = value;
                var notify = nameof(EnableZoomingToolbar);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region EnableAnimations property
        private bool _enableAnimations = true;
        public bool EnableAnimations
        {
            get { return _enableAnimations; }
            set
            {
                if (_enableAnimations == value)
                    return;

                _enableAnimations = value;
                var notify = nameof(EnableAnimations);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region EnableTrackBall property
        private bool _enableTrackBall;
        public bool EnableTrackBall
        {
            get { return _enableTrackBall; }
            set
            {
                if (_enableTrackBall == value)
                    return;

                _enableTrackBall = value;
                // TrackBallActive combines this setting with the suspension flag, so both are
                // announced.
                var notify = nameof(TrackBallActive);
                OnPropertyChanged(notify);
                notify = nameof(EnableTrackBall);
                OnPropertyChanged(notify);
            }
        }
        #endregion

        #region TrackBallSuspended property
        /// <summary>
        /// Internal and not saved: a runtime switch that turns the trackball off temporarily
        /// without changing the saved EnableTrackBall choice.
        /// </summary>
        private bool _trackBallSuspended;
        [System.Xml.Serialization.XmlIgnore]
        internal bool TrackBallSuspended
        {
            get { return _trackBallSuspended; }
            set
            {
                if (_trackBallSuspended == value)
                    return;

                _trackBallSuspended = value;
                var notify = nameof(TrackBallActive);
                OnPropertyChanged(notify);

                notify = nameof(TrackBallSuspended);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region TrackBallActive property
        /// <summary>
        /// The trackball shows only when it is enabled and not suspended. Example: EnableTrackBall
        /// true and TrackBallSuspended true gives false.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool TrackBallActive => EnableTrackBall && !TrackBallSuspended;
        #endregion

        #region EnableCrossHair property
        private bool _enableCrossHair;
        public bool EnableCrossHair
        {
            get { return _enableCrossHair; }
            set
            {
                if (_enableCrossHair == value)
                    return;

                _enableCrossHair = value;
                var notify = nameof(EnableCrossHair);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        
        #region EnableRotation property
        private bool _enableRotation;
        public bool EnableRotation
        {
            get { return _enableRotation; }
            set
            {
                if (_enableRotation == value)
                    return;

                _enableRotation = value;
                var notify = nameof(EnableRotation);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region Is3D property
        /// <summary>
        /// Decides whether UpdateSeriesCollection fills Series or Series3D. Setting it alone
        /// rebuilds neither; the split is applied the next time UpdateSeriesCollection runs.
        /// </summary>
        private bool _is3D;
        public bool Is3D
        {
            get { return _is3D; }
            set
            {
                if (_is3D == value)
                    return;

                _is3D = value;
                var notify = nameof(Is3D);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region Rotation property
        private double _rotation;
        public double Rotation
        {
            get { return _rotation; }
            set
            {
                if (_rotation == value)
                    return;

                _rotation = value;
                var notify = nameof(Rotation);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        #region Tilt property
        private double _tilt;
        public double Tilt
        {
            get { return _tilt; }
            set
            {
                if (_tilt == value)
                    return;

                _tilt = value;
                var notify = nameof(Tilt);
                OnPropertyChanged(notify);
            }
        }
        #endregion
        
        /// <summary>
        /// Returns the whole setup, including the SeriesSetup list, as XML text.
        /// </summary>
        public string Serialize()
        {
            IConfigurationContainer container = new ConfigurationContainer();
            // Allows the serializer to use constructors that are not public, so types without a
            // public parameterless constructor can be handled. Deserialize sets up its container
            // the same way.
            container.EnableAllConstructors();
            
            return Serialization.ExtendedXMLSerialize(this, container);
        }


        /// <summary>
        /// Creates a new series setup owned by this chart and adds it as the only expanded one.
        /// </summary>
        public ChartSeriesSetup AddSeries()
        {
             // The number is one more than the current count. Example: two existing series give
             // the localized word for Series followed by 3. After a removal, a number can repeat;
             // with three series, removing one and adding another gives 3 again.
             ChartSeriesSetup item = 
                new ChartSeriesSetup(this)
                {
                    Title = LocalizationHelper.GetLocalized("Series", true) + " " + (SeriesSetup.Count + 1),
                    SetupExpanded = true
                };
             
            // Collapses every existing entry before the add, so only the new series ends up
            // expanded.
            SeriesSetup.ForEach(x => x.SetupExpanded = false);
            
            // Adding raises CollectionChanged, which hooks and validates the new item and rebuilds
            // Series and Series3D before this method returns.
            SeriesSetup.Add(item);
            
            return item;
        }
        
        /// <summary>
        /// An item that is not in the list is ignored. A removal goes through CollectionChanged,
        /// which refreshes IsValid and the drawn series.
        /// </summary>
        public void RemoveSeries(ChartSeriesSetup chartSeriesSetup)
        {
            if (SeriesSetup.Contains(chartSeriesSetup))
            {
                chartSeriesSetup.PropertyChanged -= ChartSeriesSetupPropertyChanged;
                SeriesSetup.Remove(chartSeriesSetup);
            }
        }

        /// <summary>
        /// Runs on every change to the collection and on every replacement of it. Each run brings
        /// every item's handler, its validation, IsValid and the drawn series up to date.
        /// </summary>
        private void SeriesSetupChanged()
        {
            if (SeriesSetup != null)
            {
                SeriesSetup.ForEach(x =>
                {
                    // Removing the handler before adding it keeps each item at exactly one
                    // subscription, however often this method runs. Validating between the two
                    // steps means the IsValid change caused by Validate doesn't call back into
                    // Revalidate here.
                    x.PropertyChanged -= ChartSeriesSetupPropertyChanged;
                    x.Validate();
                    x.PropertyChanged += ChartSeriesSetupPropertyChanged;
                });

                // Validation must come before Revalidate so IsValid reads the items' fresh
                // results, and the rebuild then uses the current list.
                Revalidate();
                UpdateSeriesCollection();
            }
        }

        /// <summary>
        /// Routes each series setup notification to one of three outcomes: refresh IsValid, rebuild
        /// the drawn series, or ask for new data for that one series. Other property names are
        /// ignored here.
        /// </summary>
        private void ChartSeriesSetupPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChartSeriesSetup.IsValid))
                Revalidate();
            else if (e.PropertyName == nameof(ChartSeriesSetup.ChartSeries) | e.PropertyName == nameof(ChartSeriesSetup.ChartSeries3D))
                UpdateSeriesCollection();

            else if (e.PropertyName == nameof(ChartSeriesSetup.PrimaryAxisItem) ||
                     e.PropertyName == nameof(ChartSeriesSetup.LegendItem) ||
                     e.PropertyName == nameof(ChartSeriesSetup.SecondaryAxisItem) ||
                     e.PropertyName == nameof(ChartSeriesSetup.HideEmpty) ||
                     e.PropertyName == nameof(ChartSeriesSetup.MinCount) ||
                     e.PropertyName == nameof(ChartSeriesSetup.CountPercent) ||
                     e.PropertyName == nameof(ChartSeriesSetup.SortItem) ||
                     e.PropertyName == nameof(ChartSeriesSetup.SortDirection)
            )
                  LoadData(sender as ChartSeriesSetup);
        }


        /// <summary>
        /// A null list and an empty list both count as valid. Example: three setups with one
        /// invalid gives false; once that one becomes valid, its IsValid notification brings this
        /// back to true.
        /// </summary>
        private void Revalidate()
        {
            IsValid = SeriesSetup?.All(x => x.IsValid) ?? true;
        }

        /// <summary>
        /// Builds fresh collections on every call, so an item that was removed or replaced never
        /// remains in them.
        /// </summary>
        private void UpdateSeriesCollection ()
        {
            ChartSeriesCollection seriesCollection = new ChartSeriesCollection();
            
            // Only the collection matching Is3D gets items; the other is replaced with an empty
            // one, so a 2D view and a 3D view never show the same data. Setups whose drawn series
            // is null are skipped. Example: three setups with one null ChartSeries and Is3D false
            // give two items in Series and none in Series3D.
            if (!Is3D)
                foreach (var x in SeriesSetup.Select(x => x.ChartSeries).Where(x => x != null))
                    seriesCollection.Add(x);

            // A new instance is always assigned here, so bound views are always told to refresh.
            Series = seriesCollection;
            
            ChartSeries3DCollection series3DCollection = new ChartSeries3DCollection();
            if (Is3D)
                foreach (var x in SeriesSetup.Select(x => x.ChartSeries3D).Where(x => x != null))
                    series3DCollection.Add(x);
            
            Series3D = series3DCollection;
        }

        /// <summary>
        /// Nothing is loaded here; the request is passed on to DataRequested subscribers.
        /// </summary>
        private void LoadData(ChartSeriesSetup series)
        {
            OnDataRequested(series);
        }
        
        /// <summary>
        /// Handlers receive the one series setup whose grouping, filtering or sorting changed, so
        /// only that series needs new data.
        /// </summary>
        public delegate void DataRequestedEventHandler(ChartSeriesSetup series);
        public event DataRequestedEventHandler DataRequested;

        /// <summary>
        /// With no subscriber the request is dropped without an error.
        /// </summary>
        private void OnDataRequested(ChartSeriesSetup series)
        {
            DataRequested?.Invoke(series);
        }
        
        /// <summary>
        /// A null or empty string gives a new setup with all defaults and an empty series list.
        /// </summary>
        public static ChartSetup Deserialize(string serializedData)
        {
            if (!string.IsNullOrEmpty(serializedData))
            {
                IConfigurationContainer container = new ConfigurationContainer();
                container.EnableAllConstructors();

                // Uses the same container setup as Serialize, so the non-public constructors used
                // on save are also available on load.
                var chartSetup = Serialization.ExtendedXMLDeserialize<ChartSetup>(serializedData, container);

                // Points every loaded series setup back at its owner, which AddSeries does through
                // the ChartSeriesSetup constructor for series created in code.
                chartSetup.SeriesSetup.ForEach(x => x.ChartSetup = chartSetup);

                return chartSetup;
            }

            return new ChartSetup();
        }
    }
}
