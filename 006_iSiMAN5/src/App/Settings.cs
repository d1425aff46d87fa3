/*
 * Holds every user preference as a notifying property, reads them from an XML file once at
 * start-up, and writes the whole object back whenever any of them changes. Load builds the
 * instance: it deserializes the file with ExtendedXmlSerializer, or falls back to defaults, and
 * then Init records the file path and connects PropertyChanged and the database history's
 * CollectionChanged to Save. Save hands a background write to the per-instance aggregator and
 * serializes under a lock, so two writes never interleave on the file. Each setter compares before
 * it assigns, so only real changes notify, and only notifications reach the disk.
 */
using ExtendedXmlSerializer;
using iSiMAN5.App;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Queries;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.App.Model.Settings.Map;
using iSiMAN5.ViewModels.InventoryItem.Detail;
using log4net;
using Mapsui.Styles;
using MaterialDesignColors;
using CalroNia.Wpf.Security;
using CalroNia.Wpf.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Serialization;
using AccessTabletDeviceType = System.Windows.Input.TabletDeviceType;
using Color = System.Windows.Media.Color;
using Brush = System.Windows.Media.Brush;
using ExtendedXmlSerializer.Configuration;

namespace iSiMAN5.App
{
    /// <summary>
    /// Single settings object whose public properties make up the saved XML. Almost every setter
    /// has the same shape: compare the incoming value with the backing field, return early when
    /// they are equal, otherwise store the value and call OnPropertyChanged. Once Init has run,
    /// that notification is the only thing besides history edits that triggers a save, so a setter
    /// that skipped it would leave its value unsaved.
    /// </summary>
    public class Settings : NotifyPropertyChangedBase
    {
        #region PRIVATE FIELDS

        /// <summary>
        /// One logger for the class, named after the declaring type found by reflection. It records
        /// only load and save failures, which are otherwise swallowed and would leave no trace.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Every save passes through this aggregator's Run instead of writing directly. It is
        /// created with 100 and belongs to this instance, so two Settings objects never share it.
        /// </summary>
        private readonly EventAggregator _saveAggregator = new EventAggregator(100);
        /// <summary>
        /// Guards the file write inside Save. Task.Run may start several writes on pool threads,
        /// and this lock makes each serialize-and-write pass finish before the next one opens the
        /// file.
        /// </summary>
        private readonly object _saveLock = new object();

        /// <summary>
        /// Full path of the settings file, and only Init assigns it. Save is reached only through
        /// handlers that Init attaches after assigning this field, so it is always set by the time
        /// any write runs.
        /// </summary>
        private string _filePath = null;
        /// <summary>
        /// Cache for the Culture getter. The getter rebuilds it whenever its Name no longer matches
        /// CultureName, and the Culture setter clears it.
        /// </summary>
        private CultureInfo _culture = null;

        #endregion

        #region PUBLIC FIELDS

        /// <summary>
        /// Persisted form of the UI culture. It defaults to the two-letter language of the thread
        /// that constructs the object, for example "de" when that thread runs a German culture. It
        /// is a plain auto-property, so assigning it directly raises no notification and does not
        /// save by itself; assigning Culture stores the name and also notifies.
        /// </summary>
        public string CultureName { get; set; } = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;

        private string _inspector = null;
        public string Inspector
        {
            get { return _inspector; }
            set
            {
                // Ordinal comparison is case-sensitive, so changing "abc" to "Abc" counts as a
                // change and saves, while assigning the same text again or null over null returns
                // early. The other string settings in this class use the same rule.
                if (string.Equals(_inspector, value, StringComparison.Ordinal)) return;
                _inspector = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Runtime view of CultureName, computed on demand and marked XmlIgnore. CultureName is the
        /// property that carries the language from one run to the next.
        /// </summary>
        [XmlIgnore]
        public CultureInfo Culture
        {
            get
            {
                // Creates a new CultureInfo only when needed. With CultureName "en-GB", the first
                // read builds the culture and later reads return the cached one. After CultureName
                // becomes "fr-FR" the names differ, and the next read builds a fresh one. A name
                // the runtime does not recognise makes the CultureInfo constructor throw here, on
                // first read.
                if (_culture == null || _culture.Name != CultureName)
                {
                    _culture = new CultureInfo(CultureName);
                }
                return _culture;
            }
            set
            {
                // Only the name is kept. A null value fails on value.Name before anything has
                // changed.
                CultureName = value.Name;
                // Dropping the cache makes the getter build a new CultureInfo from the name, not
                // return the object just assigned. Any customised formats on that object are
                // therefore not kept.
                _culture = null;
                OnPropertyChanged();
                // Language is computed from Culture and has no setter, so bindings to it refresh
                // only because of this extra notification. Unlike most setters, this one has no
                // equality check, so assigning the same culture again still notifies and triggers
                // a save.
                OnPropertyChanged(nameof(Language));
            }
        }

        /// <summary>
        /// Turns the culture into the XmlLanguage that WPF elements take in their Language
        /// property, through its IETF tag; "en-GB", for example, maps to the language for that tag.
        /// </summary>
        [XmlIgnore]
        public XmlLanguage Language => XmlLanguage.GetLanguage(Culture.IetfLanguageTag);

        /// <summary>
        /// Default is a Backup folder under Program.DataDir, combined when the object is
        /// constructed. A value assigned later, such as one read from the file, replaces it.
        /// </summary>
        private string _databaseBackupPath = Path.Combine(Program.DataDir, "Backup");
        public string DatabaseBackupPath
        {
            get { return _databaseBackupPath; }
            set
            {
                // Paths are compared ordinally, so "C:\Data" and "c:\data" count as different and
                // saving the second spelling writes the file again.
                if (string.Equals(_databaseBackupPath, value, StringComparison.Ordinal)) return;
                _databaseBackupPath = value;
                OnPropertyChanged();
            }
        }

        private bool _licenseAgreed = false;
        public bool LicenseAgreed
        {
            get { return _licenseAgreed; }
            set
            {
                if (_licenseAgreed == value) return;
                _licenseAgreed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Recently used databases. Init subscribes to this object's CollectionChanged, so adding
        /// or removing entries saves even though the property itself does not change.
        /// </summary>
        private DatabaseHistory _databaseHistory = new DatabaseHistory();
        public DatabaseHistory DatabaseHistory
        {
            get { return _databaseHistory; }
            set
            {
                // object.Equals defers to the type's own Equals; without an override that means
                // reference identity, so only handing in a different instance passes this check.
                if (Equals(_databaseHistory, value)) return;
                _databaseHistory = value;
                // Init subscribed CollectionChanged on the instance that was present when it ran.
                // An instance assigned here later saves once through this notification, but no
                // code in this class wires that instance's own edits to Save.
                OnPropertyChanged();
            }
        }

        private bool _openLastUsedDatabaseOnStartup = true;
        public bool OpenLastUsedDatabaseOnStartup
        {
            get { return _openLastUsedDatabaseOnStartup; }
            set
            {
                if (_openLastUsedDatabaseOnStartup == value) return;
                _openLastUsedDatabaseOnStartup = value;
                OnPropertyChanged();
            }
        }

        private bool _oneInstance = true;
        public bool OneInstance
        {
            get { return _oneInstance; }
            set
            {
                if (_oneInstance == value) return;
                _oneInstance = value;
                OnPropertyChanged();
            }
        }

        private bool _botanicalNames = false;
        public bool BotanicalNames
        {
            get { return _botanicalNames; }
            set
            {
                if (_botanicalNames == value) return;
                _botanicalNames = value;
                OnPropertyChanged();
            }
        }

        private bool _autoUpdate = true;
        public bool AutoUpdate
        {
            get { return _autoUpdate; }
            set
            {
                if (_autoUpdate == value) return;
                _autoUpdate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The field starts false. The parameterless constructor overwrites it with the result of
        /// probing tablet devices, and the file-bound constructor does the same by chaining to it.
        /// </summary>
        private bool _touchScreen = false;
        public bool TouchScreen
        {
            get { return _touchScreen; }
            set
            {
                if (_touchScreen == value) return;
                _touchScreen = value;
                OnPropertyChanged();
            }
        }

        private bool _translationMode = false;
        public bool TranslationMode
        {
            get { return _translationMode; }
            set
            {
                if (_translationMode == value) return;
                _translationMode = value;
                OnPropertyChanged();
            }
        }

        private bool _customizeStandardView = false;
        public bool CustomizeStandardView
        {
            get { return _customizeStandardView; }
            set
            {
                if (_customizeStandardView == value) return;
                _customizeStandardView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Version overloads ==, so two separately created Version objects with the same components
        /// compare equal and do not notify. Null against null also returns early.
        /// </summary>
        private Version _lastVersion = null;
        public Version LastVersion
        {
            get { return _lastVersion; }
            set
            {
                if (_lastVersion == value) return;
                _lastVersion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The last-used paths are kept exactly as given and start null until something first
        /// assigns them. An identical path or a repeated null saves nothing.
        /// </summary>
        private string _lastCustomLookuptablePath = null;
        public string LastCustomLookuptablePath
        {
            get { return _lastCustomLookuptablePath; }
            set
            {
                if (string.Equals(_lastCustomLookuptablePath, value, StringComparison.Ordinal)) return;
                _lastCustomLookuptablePath = value;
                OnPropertyChanged();
            }
        }

        private string _lastCustomQueriesPath = null;
        public string LastCustomQueriesPath
        {
            get { return _lastCustomQueriesPath; }
            set
            {
                if (string.Equals(_lastCustomQueriesPath, value, StringComparison.Ordinal)) return;
                _lastCustomQueriesPath = value;
                OnPropertyChanged();
            }
        }

        private string _lastCustomChartsPath = null;
        public string LastCustomChartsPath
        {
            get { return _lastCustomChartsPath; }
            set
            {
                if (string.Equals(_lastCustomChartsPath, value, StringComparison.Ordinal)) return;
                _lastCustomChartsPath = value;
                OnPropertyChanged();
            }
        }

        private bool _importAutoArchive = false;
        public bool ImportAutoArchive
        {
            get { return _importAutoArchive; }
            set
            {
                if (_importAutoArchive == value) return;
                _importAutoArchive = value;
                OnPropertyChanged();
            }
        }

        private string _importFellingCodes = null;
        public string ImportFellingCodes
        {
            get { return _importFellingCodes; }
            set
            {
                if (string.Equals(_importFellingCodes, value, StringComparison.Ordinal)) return;
                _importFellingCodes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both dialog alignments start at Center. Each setter runs on its own, so changing one
        /// alignment notifies and saves once and leaves the other untouched.
        /// </summary>
        private VerticalAlignment _dialogVerticalAlignment = VerticalAlignment.Center;
        public VerticalAlignment DialogVerticalAlignment
        {
            get { return _dialogVerticalAlignment; }
            set
            {
                if (_dialogVerticalAlignment == value) return;
                _dialogVerticalAlignment = value;
                OnPropertyChanged();
            }
        }

        private HorizontalAlignment _dialogHorizontalAlignment = HorizontalAlignment.Center;
        public HorizontalAlignment DialogHorizontalAlignment
        {
            get { return _dialogHorizontalAlignment; }
            set
            {
                if (_dialogHorizontalAlignment == value) return;
                _dialogHorizontalAlignment = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts null, not empty, so a null value here means no column order has been assigned
        /// yet.
        /// </summary>
        private List<string> _translationManagerColumnsOrder = null;
        public List<string> TranslationManagerColumnsOrder
        {
            get { return _translationManagerColumnsOrder; }
            set
            {
                // List<T> has no value equality, so this check only catches the same list object.
                // Editing the existing list in place (add, remove or reorder) raises nothing and
                // is not saved; assign a new list to persist the change. Assigning a distinct list
                // with identical contents still notifies and saves.
                if (Equals(_translationManagerColumnsOrder, value)) return;
                _translationManagerColumnsOrder = value;
                OnPropertyChanged();
            }
        }

        private bool _translationManagerInstantUpdates = true;
        public bool TranslationManagerInstantUpdates
        {
            get { return _translationManagerInstantUpdates; }
            set
            {
                if (_translationManagerInstantUpdates == value) return;
                _translationManagerInstantUpdates = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike many list settings further down, this one starts as an empty list rather than
        /// null, so it can be enumerated before anything is assigned. The reference-only equality
        /// described above applies here too.
        /// </summary>
        private List<IsiInspectColumnSettingsBase> _inventoryItemListColumns = new List<IsiInspectColumnSettingsBase>();
        public List<IsiInspectColumnSettingsBase> InventoryItemListColumns
        {
            get { return _inventoryItemListColumns; }
            set
            {
                if (Equals(_inventoryItemListColumns, value)) return;
                _inventoryItemListColumns = value;
                OnPropertyChanged();
            }
        }

        private bool _levelsInspection = false;
        public bool LevelsInspection
        {
            get { return _levelsInspection; }
            set
            {
                if (_levelsInspection == value) return;
                _levelsInspection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both level-inspection dates are nullable and start null until assigned.
        /// </summary>
        private DateTime? _levelsInspectionStartDate = null;
        public DateTime? LevelsInspectionStartDate
        {
            get { return _levelsInspectionStartDate; }
            set
            {
                // Compares through the getter, which reads the same field. object.Equals boxes
                // both nullables, so null against null and two equal dates both return early,
                // while null against a date, or a date against null, notifies and saves.
                if (Equals(LevelsInspectionStartDate, value)) return;
                _levelsInspectionStartDate = value;
                OnPropertyChanged();
            }
        }

        private DateTime? _levelsInspectionEndDate = null;
        public DateTime? LevelsInspectionEndDate
        {
            get { return _levelsInspectionEndDate; }
            set
            {
                if (Equals(LevelsInspectionEndDate, value)) return;
                _levelsInspectionEndDate = value;
                OnPropertyChanged();
            }
        }

        private bool _ecoMonitorEnabled = false;
        /// <summary>
        /// Unlike its neighbours, this flag carries XmlIgnore, so it is treated as runtime state.
        /// Every new instance starts it at false, yet setting it still raises PropertyChanged and
        /// so still saves the other values.
        /// </summary>
        [XmlIgnore]
        public bool EcoMonitorEnabled
        {
            get { return _ecoMonitorEnabled; }
            set
            {
                if (_ecoMonitorEnabled == value) return;
                _ecoMonitorEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Per-species settings, empty by default. As with the other lists, only assigning a new
        /// list saves; editing an item or the list in place does not.
        /// </summary>
        private List<EcoMonitorSpeciesSettings> _ecoMonitorSpeciesSettings = new List<EcoMonitorSpeciesSettings>();
        public List<EcoMonitorSpeciesSettings> EcoMonitorSpeciesSettings
        {
            get { return _ecoMonitorSpeciesSettings; }
            set
            {
                if (Equals(_ecoMonitorSpeciesSettings, value)) return;
                _ecoMonitorSpeciesSettings = value;
                OnPropertyChanged();
            }
        }

        private bool _themeDark = false;
        public bool ThemeDark
        {
            get { return _themeDark; }
            set
            {
                if (_themeDark == value) return;
                _themeDark = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default colours come from the MaterialDesignColors recommended swatches: Grey500 for
        /// the primary colour and YellowA200 for the accent colour below.
        /// </summary>
        private Color _primaryColor = Recommended.GreySwatch.Grey500;
        public Color PrimaryColor
        {
            get { return _primaryColor; }
            set
            {
                // Color is a struct, and its static Equals compares colour values, so a newly
                // built Color with the same channels returns early. The other Color setters in
                // this class use the same check.
                if (Color.Equals(_primaryColor, value)) return;
                _primaryColor = value;
                OnPropertyChanged();
            }
        }

        private Color _accentColor = Recommended.YellowSwatch.YellowA200;
        public Color AccentColor
        {
            get { return _accentColor; }
            set
            {
                if (Color.Equals(_accentColor, value)) return;
                _accentColor = value;
                OnPropertyChanged();
            }
        }

        private Color _highlightColor = Colors.Red;
        public Color HighlightColor
        {
            get { return _highlightColor; }
            set
            {
                if (Color.Equals(_highlightColor, value)) return;
                _highlightColor = value;
                OnPropertyChanged();
            }
        }

        #region UNSAVABLE SETTINGS

        /// <summary>
        /// Read-only and looked up on every access: it fetches the entry named ValidationErrorBrush
        /// from Program.ThemeHelper and returns it only when that entry is a Brush. A missing entry
        /// or one of another type yields null through the as cast. No change notification is raised
        /// when the theme switches, so bindings do not refresh from here.
        /// </summary>
        [XmlIgnore]
        public Brush ValidationErrorBrush { get { return Program.ThemeHelper.GetEntry(nameof(ValidationErrorBrush)) as Brush; } }

        #endregion

        private bool _projectDetailLevelsExpanded = true;
        public bool ProjectDetailLevelsExpanded
        {
            get { return _projectDetailLevelsExpanded; }
            set
            {
                if (_projectDetailLevelsExpanded == value) return;
                _projectDetailLevelsExpanded = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Panel width as a nullable double, 400 by default. Equals boxes both sides and compares
        /// doubles exactly: 400 against 400.0 returns early, but 400 against 400.0000001 counts as
        /// a change and saves. Null clears the width and is also a real change.
        /// </summary>
        private double? _projectDetailLevelsWidth = 400;
        public double? ProjectDetailLevelsWidth
        {
            get { return _projectDetailLevelsWidth; }
            set
            {
                if (Equals(ProjectDetailLevelsWidth, value)) return;
                _projectDetailLevelsWidth = value;
                OnPropertyChanged();
            }
        }

        private bool _projectDetailTreesExpanded = true;
        public bool ProjectDetailTreesExpanded
        {
            get { return _projectDetailTreesExpanded; }
            set
            {
                if (_projectDetailTreesExpanded == value) return;
                _projectDetailTreesExpanded = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same boxed-double comparison as the panel width above, with the same 400 default for
        /// this second panel.
        /// </summary>
        private double? _projectDetailTreesWidth = 400;
        public double? ProjectDetailTreesWidth
        {
            get { return _projectDetailTreesWidth; }
            set
            {
                if (Equals(ProjectDetailTreesWidth, value)) return;
                _projectDetailTreesWidth = value;
                OnPropertyChanged();
            }
        }

        private bool _projectDetailMultimediaPreviewExpanded = false;
        public bool ProjectDetailMultimediaPreviewExpanded
        {
            get { return _projectDetailMultimediaPreviewExpanded; }
            set
            {
                if (_projectDetailMultimediaPreviewExpanded == value) return;
                _projectDetailMultimediaPreviewExpanded = value;
                OnPropertyChanged();
            }
        }

        private bool _workOrderManagerLongTechnologyDescription = false;
        public bool WorkOrderManagerLongTechnologyDescription
        {
            get { return _workOrderManagerLongTechnologyDescription; }
            set
            {
                if (_workOrderManagerLongTechnologyDescription == value) return;
                _workOrderManagerLongTechnologyDescription = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The eight standard and user view lists all start null until assigned. Each one saves
        /// only when a new list is assigned, because edits inside a list raise no notification.
        /// </summary>
        private List<ViewGroupSettings> _standardViewTreeSettings = null;
        public List<ViewGroupSettings> StandardViewTreeSettings
        {
            get { return _standardViewTreeSettings; }
            set
            {
                if (Equals(_standardViewTreeSettings, value)) return;
                _standardViewTreeSettings = value;
                OnPropertyChanged();
            }
        }

        private List<ViewGroupSettings> _standardViewTreeGroupSettings = null;
        public List<ViewGroupSettings> StandardViewTreeGroupSettings
        {
            get { return _standardViewTreeGroupSettings; }
            set
            {
                if (Equals(_standardViewTreeGroupSettings, value)) return;
                _standardViewTreeGroupSettings = value;
                OnPropertyChanged();
            }
        }

        private List<ViewGroupSettings> _standardViewShrubSettings = null;
        public List<ViewGroupSettings> StandardViewShrubSettings
        {
            get { return _standardViewShrubSettings; }
            set
            {
                if (Equals(_standardViewShrubSettings, value)) return;
                _standardViewShrubSettings = value;
                OnPropertyChanged();
            }
        }

        private List<ViewGroupSettings> _standardViewShrubGroupSettings = null;
        public List<ViewGroupSettings> StandardViewShrubGroupSettings
        {
            get { return _standardViewShrubGroupSettings; }
            set
            {
                if (Equals(_standardViewShrubGroupSettings, value)) return;
                _standardViewShrubGroupSettings = value;
                OnPropertyChanged();
            }
        }

        private List<ViewGroupSettings> _userViewTreeSettings = null;
        public List<ViewGroupSettings> UserViewTreeSettings
        {
            get { return _userViewTreeSettings; }
            set
            {
                if (Equals(_userViewTreeSettings, value)) return;
                _userViewTreeSettings = value;
                OnPropertyChanged();
            }
        }

        private List<ViewGroupSettings> _userViewTreeGroupSettings = null;
        public List<ViewGroupSettings> UserViewTreeGroupSettings
        {
            get { return _userViewTreeGroupSettings; }
            set
            {
                if (Equals(_userViewTreeGroupSettings, value)) return;
                _userViewTreeGroupSettings = value;
                OnPropertyChanged();
            }
        }

        private List<ViewGroupSettings> _userViewShrubSettings = null;
        public List<ViewGroupSettings> UserViewShrubSettings
        {
            get { return _userViewShrubSettings; }
            set
            {
                if (Equals(_userViewShrubSettings, value)) return;
                _userViewShrubSettings = value;
                OnPropertyChanged();
            }
        }

        private List<ViewGroupSettings> _userViewShrubGroupSettings = null;
        public List<ViewGroupSettings> UserViewShrubGroupSettings
        {
            get { return _userViewShrubGroupSettings; }
            set
            {
                if (Equals(_userViewShrubGroupSettings, value)) return;
                _userViewShrubGroupSettings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// User presets start null. The same reference-only equality applies, so a new preset must
        /// be added through a new list for it to be saved.
        /// </summary>
        private List<ViewPreset> _userViewPresets = null;
        public List<ViewPreset> UserViewPresets
        {
            get { return _userViewPresets; }
            set
            {
                if (Equals(_userViewPresets, value)) return;
                _userViewPresets = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Editor settings, null until assigned, follow the same list rule as the view settings
        /// above.
        /// </summary>
        private List<EditorSettings> _treeWorkEditorsSettings = null;
        public List<EditorSettings> TreeWorkEditorsSettings
        {
            get { return _treeWorkEditorsSettings; }
            set
            {
                if (Equals(_treeWorkEditorsSettings, value)) return;
                _treeWorkEditorsSettings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The four scale factors are decimals starting at 1.
        /// </summary>
        private decimal _basicViewScaleFactor = 1;
        public decimal BasicViewScaleFactor
        {
            get { return _basicViewScaleFactor; }
            set
            {
                // object.Equals on boxed decimals compares values, so 1 and 1.00 count as equal
                // and save nothing, while 1 against 1.25 notifies and saves.
                if (Equals(_basicViewScaleFactor, value)) return;
                _basicViewScaleFactor = value;
                OnPropertyChanged();
            }
        }

        private decimal _tableViewScaleFactor = 1;
        public decimal TableViewScaleFactor
        {
            get { return _tableViewScaleFactor; }
            set
            {
                if (Equals(_tableViewScaleFactor, value)) return;
                _tableViewScaleFactor = value;
                OnPropertyChanged();
            }
        }

        private decimal _levelListScaleFactor = 1;
        public decimal LevelListScaleFactor
        {
            get { return _levelListScaleFactor; }
            set
            {
                if (Equals(_levelListScaleFactor, value)) return;
                _levelListScaleFactor = value;
                OnPropertyChanged();
            }
        }

        private decimal _inventoryItemListScaleFactor = 1;
        public decimal InventoryItemListScaleFactor
        {
            get { return _inventoryItemListScaleFactor; }
            set
            {
                if (Equals(_inventoryItemListScaleFactor, value)) return;
                _inventoryItemListScaleFactor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nullable enum without an initializer, so it starts null. Null against null and a repeat
        /// of the same member both return early through object.Equals.
        /// </summary>
        private DisplayTypes? _tableViewDisplayType;
        public DisplayTypes? TableViewDisplayType
        {
            get { return _tableViewDisplayType; }
            set
            {
                if (Equals(TableViewDisplayType, value)) return;
                _tableViewDisplayType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Column settings for the table view, null until assigned, replaced as a whole to be
        /// saved.
        /// </summary>
        private List<ViewGroupSettings> _tableViewColumnsSettings = null;
        public List<ViewGroupSettings> TableViewColumnsSettings
        {
            get { return _tableViewColumnsSettings; }
            set
            {
                if (Equals(_tableViewColumnsSettings, value)) return;
                _tableViewColumnsSettings = value;
                OnPropertyChanged();
            }
        }

        private List<ViewPreset> _tableViewPresets = null;
        public List<ViewPreset> TableViewPresets
        {
            get { return _tableViewPresets; }
            set
            {
                if (Equals(_tableViewPresets, value)) return;
                _tableViewPresets = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Toolbar docking uses the WPF Dock enum. The basic, table and multimedia toolbars default
        /// to Top, and the map toolbar further down defaults to Bottom.
        /// </summary>
        private Dock _basicViewToolbarDock = Dock.Top;
        public Dock BasicViewToolbarDock
        {
            get { return _basicViewToolbarDock; }
            set
            {
                if (_basicViewToolbarDock == value) return;
                _basicViewToolbarDock = value;
                OnPropertyChanged();
            }
        }

        private Dock _tableViewToolbarDock = Dock.Top;
        public Dock TableViewToolbarDock
        {
            get { return _tableViewToolbarDock; }
            set
            {
                if (_tableViewToolbarDock == value) return;
                _tableViewToolbarDock = value;
                OnPropertyChanged();
            }
        }

        private string _lastAttachmentsImportLocation = null;
        public string LastAttachmentsImportLocation
        {
            get { return _lastAttachmentsImportLocation; }
            set
            {
                if (string.Equals(_lastAttachmentsImportLocation, value, StringComparison.Ordinal)) return;
                _lastAttachmentsImportLocation = value;
                OnPropertyChanged();
            }
        }

        private bool _mapKeepToolsOpen = false;
        public bool MapKeepToolsOpen
        {
            get { return _mapKeepToolsOpen; }
            set
            {
                if (_mapKeepToolsOpen == value) return;
                _mapKeepToolsOpen = value;
                OnPropertyChanged();
            }
        }

        private Dock _mapViewToolbarDock = Dock.Bottom;
        public Dock MapViewToolbarDock
        {
            get { return _mapViewToolbarDock; }
            set
            {
                if (_mapViewToolbarDock == value) return;
                _mapViewToolbarDock = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// BaseLayer presets, null until assigned. How these objects come back from the file
        /// depends on the serializer container built in Load and Save.
        /// </summary>
        private List<BaseLayer> _mapLayerPresets = null;
        public List<BaseLayer> MapLayerPresets
        {
            get { return _mapLayerPresets; }
            set
            {
                if (Equals(_mapLayerPresets, value)) return;
                _mapLayerPresets = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Tooltip content reuses EditorSettings, the same type as the work editor list, and
        /// likewise starts null.
        /// </summary>
        private List<EditorSettings> _mapTooltipSettings = null;
        public List<EditorSettings> MapTooltipSettings
        {
            get { return _mapTooltipSettings; }
            set
            {
                if (Equals(_mapTooltipSettings, value)) return;
                _mapTooltipSettings = value;
                OnPropertyChanged();
            }
        }

        private Color _mapDrawingHintColor = Colors.Black;
        public Color MapDrawingHintColor
        {
            get { return _mapDrawingHintColor; }
            set
            {
                if (Color.Equals(_mapDrawingHintColor, value)) return;
                _mapDrawingHintColor = value;
                OnPropertyChanged();
            }
        }

        private bool _mapMultiMove = false;
        public bool MapMultiMove
        {
            get { return _mapMultiMove; }
            set
            {
                if (_mapMultiMove == value) return;
                _mapMultiMove = value;
                OnPropertyChanged();
            }
        }

        private bool _mapCenterMarkerVisible = false;
        public bool MapCenterMarkerVisible
        {
            get { return _mapCenterMarkerVisible; }
            set
            {
                if (_mapCenterMarkerVisible == value) return;
                _mapCenterMarkerVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Marker sizes, icon indices and opacities are plain ints, and these setters do no range
        /// check. Any int, including a negative one, is stored and saved as given, and validation,
        /// if any, must happen where the value is entered.
        /// </summary>
        private int _mapCenterMarkerSize = 40;
        public int MapCenterMarkerSize
        {
            get { return _mapCenterMarkerSize; }
            set
            {
                if (_mapCenterMarkerSize == value) return;
                _mapCenterMarkerSize = value;
                OnPropertyChanged();
            }
        }

        private Color _mapCenterMarkerColor = Colors.Red;
        public Color MapCenterMarkerColor
        {
            get { return _mapCenterMarkerColor; }
            set
            {
                if (Color.Equals(_mapCenterMarkerColor, value)) return;
                _mapCenterMarkerColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only the number is stored. This default is 2, the GPS and tree markers default to 0, and
        /// the work tags default to 3.
        /// </summary>
        private int _mapCenterMarkerIconIndex = 2;
        public int MapCenterMarkerIconIndex
        {
            get { return _mapCenterMarkerIconIndex; }
            set
            {
                if (_mapCenterMarkerIconIndex == value) return;
                _mapCenterMarkerIconIndex = value;
                OnPropertyChanged();
            }
        }

        private int _mapCenterMarkerOpacity = 50;
        public int MapCenterMarkerOpacity
        {
            get { return _mapCenterMarkerOpacity; }
            set
            {
                if (_mapCenterMarkerOpacity == value) return;
                _mapCenterMarkerOpacity = value;
                OnPropertyChanged();
            }
        }

        private bool _mapZoomWidgetVisible = true;
        public bool MapZoomWidgetVisible
        {
            get { return _mapZoomWidgetVisible; }
            set
            {
                if (_mapZoomWidgetVisible == value) return;
                _mapZoomWidgetVisible = value;
                OnPropertyChanged();
            }
        }


        private bool _mapScaleBarWidgetVisible = true;
        public bool MapScaleBarWidgetVisible
        {
            get { return _mapScaleBarWidgetVisible; }
            set
            {
                if (_mapScaleBarWidgetVisible == value) return;
                _mapScaleBarWidgetVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _mapScaleWidgetVisible = true;
        public bool MapScaleWidgetVisible
        {
            get { return _mapScaleWidgetVisible; }
            set
            {
                if (_mapScaleWidgetVisible == value) return;
                _mapScaleWidgetVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _mapGpsEnabled = false;
        public bool MapGpsEnabled
        {
            get { return _mapGpsEnabled; }
            set
            {
                if (_mapGpsEnabled == value) return;
                _mapGpsEnabled = value;
                OnPropertyChanged();
            }
        }

        private int _mapGpsMarkerSize = 30;
        public int MapGpsMarkerSize
        {
            get { return _mapGpsMarkerSize; }
            set
            {
                if (_mapGpsMarkerSize == value) return;
                _mapGpsMarkerSize = value;
                OnPropertyChanged();
            }
        }

        private Color _mapGpsMarkerColor = Colors.Blue;
        public Color MapGpsMarkerColor
        {
            get { return _mapGpsMarkerColor; }
            set
            {
                if (Color.Equals(_mapGpsMarkerColor, value)) return;
                _mapGpsMarkerColor = value;
                OnPropertyChanged();
            }
        }

        private int _mapGpsMarkerIconIndex = 0;
        public int MapGpsMarkerIconIndex
        {
            get { return _mapGpsMarkerIconIndex; }
            set
            {
                if (_mapGpsMarkerIconIndex == value) return;
                _mapGpsMarkerIconIndex = value;
                OnPropertyChanged();
            }
        }

        private int _mapGpsMarkerOpacity = 50;
        public int MapGpsMarkerOpacity
        {
            get { return _mapGpsMarkerOpacity; }
            set
            {
                if (_mapGpsMarkerOpacity == value) return;
                _mapGpsMarkerOpacity = value;
                OnPropertyChanged();
            }
        }

        private bool _mapGpsCenter = false;
        public bool MapGpsCenter
        {
            get { return _mapGpsCenter; }
            set
            {
                if (_mapGpsCenter == value) return;
                _mapGpsCenter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The external GPS flag, its port and its baud rate are saved independently. No setter
        /// here checks that a port is present when the flag is on, so any combination can be
        /// stored.
        /// </summary>
        private bool _mapGpsExternal = false;
        public bool MapGpsExternal
        {
            get { return _mapGpsExternal; }
            set
            {
                if (_mapGpsExternal == value) return;
                _mapGpsExternal = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Port name as plain text, null until chosen, compared ordinally like the other strings.
        /// </summary>
        private string _mapGpsExternalPort = null;
        public string MapGpsExternalPort
        {
            get { return _mapGpsExternalPort; }
            set
            {
                if (string.Equals(_mapGpsExternalPort, value, StringComparison.Ordinal)) return;
                _mapGpsExternalPort = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nullable baud rate defaulting to 9600. Setting it to null is stored and saved as a real
        /// change.
        /// </summary>
        private int? _mapGpsExternalBaudRate = 9600;
        public int? MapGpsExternalBaudRate
        {
            get { return _mapGpsExternalBaudRate; }
            set
            {
                if (Equals(MapGpsExternalBaudRate, value)) return;
                _mapGpsExternalBaudRate = value;
                OnPropertyChanged();
            }
        }

        private bool _mapTreeMarkersDiameterScale = false;
        public bool MapTreeMarkersDiameterScale
        {
            get { return _mapTreeMarkersDiameterScale; }
            set
            {
                if (_mapTreeMarkersDiameterScale == value) return;
                _mapTreeMarkersDiameterScale = value;
                OnPropertyChanged();
            }
        }

        private bool _mapTreeMarkersFilterShowAll = false;
        public bool MapTreeMarkersFilterShowAll
        {
            get { return _mapTreeMarkersFilterShowAll; }
            set
            {
                if (_mapTreeMarkersFilterShowAll == value) return;
                _mapTreeMarkersFilterShowAll = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeMarkersSize = 30;
        public int MapTreeMarkersSize
        {
            get { return _mapTreeMarkersSize; }
            set
            {
                if (_mapTreeMarkersSize == value) return;
                _mapTreeMarkersSize = value;
                OnPropertyChanged();
            }
        }

        private Color _mapTreeMarkersColor = Colors.Black;
        public Color MapTreeMarkersColor
        {
            get { return _mapTreeMarkersColor; }
            set
            {
                if (Color.Equals(_mapTreeMarkersColor, value)) return;
                _mapTreeMarkersColor = value;
                OnPropertyChanged();
            }
        }

        private Color _mapTreeMarkersGroupColor = Colors.Black;
        public Color MapTreeMarkersGroupColor
        {
            get { return _mapTreeMarkersGroupColor; }
            set
            {
                if (Color.Equals(_mapTreeMarkersGroupColor, value)) return;
                _mapTreeMarkersGroupColor = value;
                OnPropertyChanged();
            }
        }

        private Color _mapTreeMarkersSelectedColor = Colors.Red;
        public Color MapTreeMarkersSelectedColor
        {
            get { return _mapTreeMarkersSelectedColor; }
            set
            {
                if (Color.Equals(_mapTreeMarkersSelectedColor, value)) return;
                _mapTreeMarkersSelectedColor = value;
                OnPropertyChanged();
            }
        }

        private Color _mapTreeMarkersFilteredColor = Colors.Blue;
        public Color MapTreeMarkersFilteredColor
        {
            get { return _mapTreeMarkersFilteredColor; }
            set
            {
                if (Color.Equals(_mapTreeMarkersFilteredColor, value)) return;
                _mapTreeMarkersFilteredColor = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeMarkersIconIndex = 0;
        public int MapTreeMarkersIconIndex
        {
            get { return _mapTreeMarkersIconIndex; }
            set
            {
                if (_mapTreeMarkersIconIndex == value) return;
                _mapTreeMarkersIconIndex = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeMarkersOpacity = 60;
        public int MapTreeMarkersOpacity
        {
            get { return _mapTreeMarkersOpacity; }
            set
            {
                if (_mapTreeMarkersOpacity == value) return;
                _mapTreeMarkersOpacity = value;
                OnPropertyChanged();
            }
        }

        private int _mapGroupOpacity = 60;
        public int MapGroupOpacity
        {
            get { return _mapGroupOpacity; }
            set
            {
                if (_mapGroupOpacity == value) return;
                _mapGroupOpacity = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeMarkersCorners = 0;
        public int MapTreeMarkersCorners
        {
            get { return _mapTreeMarkersCorners; }
            set
            {
                if (_mapTreeMarkersCorners == value) return;
                _mapTreeMarkersCorners = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// An int-coded choice, default 2. The setter accepts any int and stores only the number.
        /// </summary>
        private int _mapTreeMarkersLabelVisibility = 2;
        public int MapTreeMarkersLabelVisibility
        {
            get { return _mapTreeMarkersLabelVisibility; }
            set
            {
                if (_mapTreeMarkersLabelVisibility == value) return;
                _mapTreeMarkersLabelVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default label content is one item whose Id joins a table enum member with a column name.
        /// Each new instance builds its own list, so defaults are never shared between Settings
        /// objects.
        /// </summary>
        private List<MarkerLabelItem> _mapTreeMarkersLabelItems = new List<MarkerLabelItem>()
        { new MarkerLabelItem() {
            // Interpolating an enum uses its member name, so this Id becomes
            // "InventoryItem_Number".
            Id = $"{TableColumn.Tables.InventoryItem}_Number"
        }};
        public List<MarkerLabelItem> MapTreeMarkersLabelItems
        {
            get { return _mapTreeMarkersLabelItems; }
            set
            {
                if (Equals(_mapTreeMarkersLabelItems, value)) return;
                _mapTreeMarkersLabelItems = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeMarkersLabelPosition = 3;
        public int MapTreeMarkersLabelPosition
        {
            get { return _mapTreeMarkersLabelPosition; }
            set
            {
                if (_mapTreeMarkersLabelPosition == value) return;
                _mapTreeMarkersLabelPosition = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeMarkersLabelFontSize = 14;
        public int MapTreeMarkersLabelFontSize
        {
            get { return _mapTreeMarkersLabelFontSize; }
            set
            {
                if (_mapTreeMarkersLabelFontSize == value) return;
                _mapTreeMarkersLabelFontSize = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeMarkersLabelOpacity = 80;
        public int MapTreeMarkersLabelOpacity
        {
            get { return _mapTreeMarkersLabelOpacity; }
            set
            {
                if (_mapTreeMarkersLabelOpacity == value) return;
                _mapTreeMarkersLabelOpacity = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeMarkersLabelRotation = 0;
        public int MapTreeMarkersLabelRotation
        {
            get { return _mapTreeMarkersLabelRotation; }
            set
            {
                if (_mapTreeMarkersLabelRotation == value) return;
                _mapTreeMarkersLabelRotation = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeMarkersLabelDistance = 0;
        public int MapTreeMarkersLabelDistance
        {
            get { return _mapTreeMarkersLabelDistance; }
            set
            {
                if (_mapTreeMarkersLabelDistance == value) return;
                _mapTreeMarkersLabelDistance = value;
                OnPropertyChanged();
            }
        }

        private bool _mapTreeMarkersLabelDistanceEdge = false;
        public bool MapTreeMarkersLabelDistanceEdge
        {
            get { return _mapTreeMarkersLabelDistanceEdge; }
            set
            {
                if (_mapTreeMarkersLabelDistanceEdge == value) return;
                _mapTreeMarkersLabelDistanceEdge = value;
                OnPropertyChanged();
            }
        }

        private bool _mapTreeMarkersLabelGroupArea = false;
        public bool MapTreeMarkersLabelGroupArea
        {
            get { return _mapTreeMarkersLabelGroupArea; }
            set
            {
                if (_mapTreeMarkersLabelGroupArea == value) return;
                _mapTreeMarkersLabelGroupArea = value;
                OnPropertyChanged();
            }
        }

        private Color _mapTreeMarkersLabelColor = Colors.Black;
        public Color MapTreeMarkersLabelColor
        {
            get { return _mapTreeMarkersLabelColor; }
            set
            {
                if (Color.Equals(_mapTreeMarkersLabelColor, value)) return;
                _mapTreeMarkersLabelColor = value;
                OnPropertyChanged();
            }
        }

        private Color _mapTreeMarkersLabelBorderColor = Colors.White;
        public Color MapTreeMarkersLabelBorderColor
        {
            get { return _mapTreeMarkersLabelBorderColor; }
            set
            {
                if (Color.Equals(_mapTreeMarkersLabelBorderColor, value)) return;
                _mapTreeMarkersLabelBorderColor = value;
                OnPropertyChanged();
            }
        }

        private string _mapTreeMarkersLegendItem = null;
        public string MapTreeMarkersLegendItem
        {
            get { return _mapTreeMarkersLegendItem; }
            set
            {
                if (string.Equals(_mapTreeMarkersLegendItem, value, StringComparison.Ordinal)) return;
                _mapTreeMarkersLegendItem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Maps a legend key to its colour and starts null. Dictionary has no value equality
        /// either, so changing or adding an entry in place is not saved; a new dictionary must be
        /// assigned.
        /// </summary>
        private Dictionary<string, Color> _mapTreeMarkersLegendColors = null;
        public Dictionary<string, Color> MapTreeMarkersLegendColors
        {
            get { return _mapTreeMarkersLegendColors; }
            set
            {
                if (Equals(_mapTreeMarkersLegendColors, value)) return;
                _mapTreeMarkersLegendColors = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The work-tag settings from here on mirror the tree-marker ones (visibility, icon, size,
        /// opacity, colours, label and legend), but with their own defaults, and each is saved
        /// separately.
        /// </summary>
        private int _mapTreeWorkTagVisibility = 0;
        public int MapTreeWorkTagVisibility
        {
            get { return _mapTreeWorkTagVisibility; }
            set
            {
                if (_mapTreeWorkTagVisibility == value) return;
                _mapTreeWorkTagVisibility = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeWorkTagWorkState = 1;
        public int MapTreeWorkTagWorkState
        {
            get { return _mapTreeWorkTagWorkState; }
            set
            {
                if (_mapTreeWorkTagWorkState == value) return;
                _mapTreeWorkTagWorkState = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeWorkTagIconIndex = 3;
        public int MapTreeWorkTagIconIndex
        {
            get { return _mapTreeWorkTagIconIndex; }
            set
            {
                if (_mapTreeWorkTagIconIndex == value) return;
                _mapTreeWorkTagIconIndex = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeWorkTagSize = 10;
        public int MapTreeWorkTagSize
        {
            get { return _mapTreeWorkTagSize; }
            set
            {
                if (_mapTreeWorkTagSize == value) return;
                _mapTreeWorkTagSize = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeWorkTagOpacity = 60;
        public int MapTreeWorkTagOpacity
        {
            get { return _mapTreeWorkTagOpacity; }
            set
            {
                if (_mapTreeWorkTagOpacity == value) return;
                _mapTreeWorkTagOpacity = value;
                OnPropertyChanged();
            }
        }

        private Color _mapTreeWorkTagColor = Colors.Yellow;
        public Color MapTreeWorkTagColor
        {
            get { return _mapTreeWorkTagColor; }
            set
            {
                if (Color.Equals(_mapTreeWorkTagColor, value)) return;
                _mapTreeWorkTagColor = value;
                OnPropertyChanged();
            }
        }

        private Color _mapTreeWorkTagSelectedColor = Colors.Orange;
        public Color MapTreeWorkTagSelectedColor
        {
            get { return _mapTreeWorkTagSelectedColor; }
            set
            {
                if (Color.Equals(_mapTreeWorkTagSelectedColor, value)) return;
                _mapTreeWorkTagSelectedColor = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeWorkTagLabelVisibility = 2;
        public int MapTreeWorkTagLabelVisibility
        {
            get { return _mapTreeWorkTagLabelVisibility; }
            set
            {
                if (_mapTreeWorkTagLabelVisibility == value) return;
                _mapTreeWorkTagLabelVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Work-tag labels default to a single item for the TechnologyGuid column of the TreeWork
        /// table, with its LookuptableFormat set to Code.
        /// </summary>
        private List<MarkerLabelItem> _mapTreeWorkTagLabelItems = new List<MarkerLabelItem>()
        { new MarkerLabelItem() {
            // Through enum-name interpolation this becomes "TreeWork_TechnologyGuid".
            Id = $"{TableColumn.Tables.TreeWork}_TechnologyGuid",
            LookuptableFormat = LookuptableFormat.Code
        }};
        public List<MarkerLabelItem> MapTreeWorkTagLabelItems
        {
            get { return _mapTreeWorkTagLabelItems; }
            set
            {
                if (Equals(_mapTreeWorkTagLabelItems, value)) return;
                _mapTreeWorkTagLabelItems = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeWorkTagLabelPosition = 3;
        public int MapTreeWorkTagLabelPosition
        {
            get { return _mapTreeWorkTagLabelPosition; }
            set
            {
                if (_mapTreeWorkTagLabelPosition == value) return;
                _mapTreeWorkTagLabelPosition = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeWorkTagLabelFontSize = 14;
        public int MapTreeWorkTagLabelFontSize
        {
            get { return _mapTreeWorkTagLabelFontSize; }
            set
            {
                if (_mapTreeWorkTagLabelFontSize == value) return;
                _mapTreeWorkTagLabelFontSize = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeWorkTagLabelOpacity = 80;
        public int MapTreeWorkTagLabelOpacity
        {
            get { return _mapTreeWorkTagLabelOpacity; }
            set
            {
                if (_mapTreeWorkTagLabelOpacity == value) return;
                _mapTreeWorkTagLabelOpacity = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeWorkTagLabelRotation = 0;
        public int MapTreeWorkTagLabelRotation
        {
            get { return _mapTreeWorkTagLabelRotation; }
            set
            {
                if (_mapTreeWorkTagLabelRotation == value) return;
                _mapTreeWorkTagLabelRotation = value;
                OnPropertyChanged();
            }
        }

        private int _mapTreeWorkTagLabelDistance = 0;
        public int MapTreeWorkTagLabelDistance
        {
            get { return _mapTreeWorkTagLabelDistance; }
            set
            {
                if (_mapTreeWorkTagLabelDistance == value) return;
                _mapTreeWorkTagLabelDistance = value;
                OnPropertyChanged();
            }
        }

        private bool _mapTreeWorkTagLabelDistanceEdge = false;
        public bool MapTreeWorkTagLabelDistanceEdge
        {
            get { return _mapTreeWorkTagLabelDistanceEdge; }
            set
            {
                if (_mapTreeWorkTagLabelDistanceEdge == value) return;
                _mapTreeWorkTagLabelDistanceEdge = value;
                OnPropertyChanged();
            }
        }

        private Color _mapTreeWorkTagLabelColor = Colors.Black;
        public Color MapTreeWorkTagLabelColor
        {
            get { return _mapTreeWorkTagLabelColor; }
            set
            {
                if (Color.Equals(_mapTreeWorkTagLabelColor, value)) return;
                _mapTreeWorkTagLabelColor = value;
                OnPropertyChanged();
            }
        }

        private Color _mapTreeWorkTagLabelBorderColor = Colors.White;
        public Color MapTreeWorkTagLabelBorderColor
        {
            get { return _mapTreeWorkTagLabelBorderColor; }
            set
            {
                if (Color.Equals(_mapTreeWorkTagLabelBorderColor, value)) return;
                _mapTreeWorkTagLabelBorderColor = value;
                OnPropertyChanged();
            }
        }

        private string _mapTreeWorkTagLegendItem = null;
        public string MapTreeWorkTagLegendItem
        {
            get { return _mapTreeWorkTagLegendItem; }
            set
            {
                if (string.Equals(_mapTreeWorkTagLegendItem, value, StringComparison.Ordinal)) return;
                _mapTreeWorkTagLegendItem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same dictionary rule as the tree-marker legend colours: only a newly assigned dictionary
        /// is saved.
        /// </summary>
        private Dictionary<string, Color> _mapTreeWorkTagLegendColors = null;
        public Dictionary<string, Color> MapTreeWorkTagLegendColors
        {
            get { return _mapTreeWorkTagLegendColors; }
            set
            {
                if (Equals(_mapTreeWorkTagLegendColors, value)) return;
                _mapTreeWorkTagLegendColors = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Colours for map drawings: stroke and fill, their selected variants, and a
        /// highlighted-segment colour. Each setter saves only when its own colour changes.
        /// </summary>
        private Color _mapDrawingStrokeColor = Colors.Gray;
        public Color MapDrawingStrokeColor
        {
            get { return _mapDrawingStrokeColor; }
            set
            {
                if (Color.Equals(_mapDrawingStrokeColor, value)) return;
                _mapDrawingStrokeColor = value;
                OnPropertyChanged();
            }
        }

        private Color _mapDrawingFillColor = Colors.White;
        public Color MapDrawingFillColor
        {
            get { return _mapDrawingFillColor; }
            set
            {
                if (Color.Equals(_mapDrawingFillColor, value)) return;
                _mapDrawingFillColor = value;
                OnPropertyChanged();
            }
        }

        private Color _mapDrawingStrokeSelectedColor = Colors.Red;
        public Color MapDrawingStrokeSelectedColor
        {
            get { return _mapDrawingStrokeSelectedColor; }
            set
            {
                if (Color.Equals(_mapDrawingStrokeSelectedColor, value)) return;
                _mapDrawingStrokeSelectedColor = value;
                OnPropertyChanged();
            }
        }

        private Color _mapDrawingHighlightedSegmentColor = Colors.Blue;
        public Color MapDrawingHighlightedSegmentColor
        {
            get { return _mapDrawingHighlightedSegmentColor; }
            set
            {
                if (Color.Equals(_mapDrawingHighlightedSegmentColor, value)) return;
                _mapDrawingHighlightedSegmentColor = value;
                OnPropertyChanged();
            }
        }

        private Color _mapDrawingFillSelectedColor = Colors.Red;
        public Color MapDrawingFillSelectedColor
        {
            get { return _mapDrawingFillSelectedColor; }
            set
            {
                if (Color.Equals(_mapDrawingFillSelectedColor, value)) return;
                _mapDrawingFillSelectedColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Drawing stroke opacity, stroke width, fill opacity and symbol size are unchecked ints
        /// like the marker values above.
        /// </summary>
        private int _mapDrawingStrokeOpacity = 100;
        public int MapDrawingStrokeOpacity
        {
            get { return _mapDrawingStrokeOpacity; }
            set
            {
                if (_mapDrawingStrokeOpacity == value) return;
                _mapDrawingStrokeOpacity = value;
                OnPropertyChanged();
            }
        }

        private int _mapDrawingStrokeWidth = 3;
        public int MapDrawingStrokeWidth
        {
            get { return _mapDrawingStrokeWidth; }
            set
            {
                if (_mapDrawingStrokeWidth == value) return;
                _mapDrawingStrokeWidth = value;
                OnPropertyChanged();
            }
        }

        private int _mapDrawingFillOpacity = 50;
        public int MapDrawingFillOpacity
        {
            get { return _mapDrawingFillOpacity; }
            set
            {
                if (_mapDrawingFillOpacity == value) return;
                _mapDrawingFillOpacity = value;
                OnPropertyChanged();
            }
        }

        private int _mapDrawingSymbolSize = 10;
        public int MapDrawingSymbolSize
        {
            get { return _mapDrawingSymbolSize; }
            set
            {
                if (_mapDrawingSymbolSize == value) return;
                _mapDrawingSymbolSize = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// PenStyle and FillStyle are Mapsui style enums, both Solid by default, and they are
        /// compared with == like the other enums.
        /// </summary>
        private PenStyle _mapDrawingPenStyle = PenStyle.Solid;
        public PenStyle MapDrawingPenStyle
        {
            get { return _mapDrawingPenStyle; }
            set
            {
                if (_mapDrawingPenStyle == value) return;
                _mapDrawingPenStyle = value;
                OnPropertyChanged();
            }
        }

        private FillStyle _mapDrawingFillStyle = FillStyle.Solid;
        public FillStyle MapDrawingFillStyle
        {
            get { return _mapDrawingFillStyle; }
            set
            {
                if (_mapDrawingFillStyle == value) return;
                _mapDrawingFillStyle = value;
                OnPropertyChanged();
            }
        }

        private bool _mapDrawingLabelEnabled = false;
        public bool MapDrawingLabelEnabled
        {
            get { return _mapDrawingLabelEnabled; }
            set
            {
                if (_mapDrawingLabelEnabled == value) return;
                _mapDrawingLabelEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Int-coded choice of label field, 0 by default. The setter accepts any int.
        /// </summary>
        private int _mapDrawingLabelField = 0;
        public int MapDrawingLabelField
        {
            get { return _mapDrawingLabelField; }
            set
            {
                if (_mapDrawingLabelField == value) return;
                _mapDrawingLabelField = value;
                OnPropertyChanged();
            }
        }

        private Color _mapDrawingLabelColor = Colors.Black;
        public Color MapDrawingLabelColor
        {
            get { return _mapDrawingLabelColor; }
            set
            {
                if (Color.Equals(_mapDrawingLabelColor, value)) return;
                _mapDrawingLabelColor = value;
                OnPropertyChanged();
            }
        }

        private Color _mapDrawingLabelBorderColor = Colors.White;
        public Color MapDrawingLabelBorderColor
        {
            get { return _mapDrawingLabelBorderColor; }
            set
            {
                if (Color.Equals(_mapDrawingLabelBorderColor, value)) return;
                _mapDrawingLabelBorderColor = value;
                OnPropertyChanged();
            }
        }

        private int _mapDrawingLabelFontSize = 14;
        public int MapDrawingLabelFontSize
        {
            get { return _mapDrawingLabelFontSize; }
            set
            {
                if (_mapDrawingLabelFontSize == value) return;
                _mapDrawingLabelFontSize = value;
                OnPropertyChanged();
            }
        }

        private int _mapDrawingLabelOpacity = 80;
        public int MapDrawingLabelOpacity
        {
            get { return _mapDrawingLabelOpacity; }
            set
            {
                if (_mapDrawingLabelOpacity == value) return;
                _mapDrawingLabelOpacity = value;
                OnPropertyChanged();
            }
        }

        private VerticalAlignment _mapDrawingLabelVerticalAlignment = VerticalAlignment.Bottom;
        public VerticalAlignment MapDrawingLabelVerticalAlignment
        {
            get { return _mapDrawingLabelVerticalAlignment; }
            set
            {
                if (_mapDrawingLabelVerticalAlignment == value) return;
                _mapDrawingLabelVerticalAlignment = value;
                OnPropertyChanged();
            }
        }

        private HorizontalAlignment _mapDrawingLabelHorizontalAlignment = HorizontalAlignment.Center;
        public HorizontalAlignment MapDrawingLabelHorizontalAlignment
        {
            get { return _mapDrawingLabelHorizontalAlignment; }
            set
            {
                if (_mapDrawingLabelHorizontalAlignment == value) return;
                _mapDrawingLabelHorizontalAlignment = value;
                OnPropertyChanged();
            }
        }

        private int _mapDrawingLabelDistance = 0;
        public int MapDrawingLabelDistance
        {
            get { return _mapDrawingLabelDistance; }
            set
            {
                if (_mapDrawingLabelDistance == value) return;
                _mapDrawingLabelDistance = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the key in the form produced by DataProtection.Protect, and that protected text is
        /// what goes into the settings file. Code that needs the usable key reads GMApiKeyOpen
        /// instead.
        /// </summary>
        private string _GMApiKey = null;
        public string GMApiKey
        {
            get { return _GMApiKey; }
            set
            {
                if (string.Equals(_GMApiKey, value, StringComparison.Ordinal)) return;
                _GMApiKey = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Converts between the plain key used by code and the protected text stored in GMApiKey.
        /// It is internal and marked XmlIgnore, so only GMApiKey is persisted. Setting it goes
        /// through GMApiKey's setter, which raises that property's notification and saves.
        /// </summary>
        [XmlIgnore]
        internal string GMApiKeyOpen
        {
            get
            {
                // Blank, whitespace-only or missing stored text means no key, and Unprotect is not
                // called at all.
                if (string.IsNullOrWhiteSpace(GMApiKey))
                    return null;

                // Any exception from Unprotect is swallowed and reported as null. Callers
                // therefore get the same null when nothing is stored and when the stored text
                // cannot be turned back.
                try
                {
                    return DataProtection.Unprotect(GMApiKey);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            set
            {
                // Blank or whitespace input clears the stored key to null instead of protecting an
                // empty string.
                if (string.IsNullOrWhiteSpace(value))
                {
                    GMApiKey = null;
                    return;
                }

                // Assigning through GMApiKey reuses its ordinal check. If Protect returned
                // identical text for the same key twice, the second assignment would save nothing;
                // otherwise each assignment notifies and saves.
                GMApiKey = DataProtection.Protect(value);
            }
        }

        private int _GMMapType = 0;
        public int GMMapType
        {
            get { return _GMMapType; }
            set
            {
                if (_GMMapType == value) return;
                _GMMapType = value;
                OnPropertyChanged();
            }
        }

        private bool _GMTreeMarkersFilterShowAll = false;
        public bool GMTreeMarkersFilterShowAll
        {
            get { return _GMTreeMarkersFilterShowAll; }
            set
            {
                if (_GMTreeMarkersFilterShowAll == value) return;
                _GMTreeMarkersFilterShowAll = value;
                OnPropertyChanged();
            }
        }

        private Color _GMTreeMarkersColor = Colors.Green;
        public Color GMTreeMarkersColor
        {
            get { return _GMTreeMarkersColor; }
            set
            {
                if (Color.Equals(_GMTreeMarkersColor, value)) return;
                _GMTreeMarkersColor = value;
                OnPropertyChanged();
            }
        }

        private Color _GMTreeMarkersGroupColor = Colors.Black;
        public Color GMTreeMarkersGroupColor
        {
            get { return _GMTreeMarkersGroupColor; }
            set
            {
                if (Color.Equals(_GMTreeMarkersGroupColor, value)) return;
                _GMTreeMarkersGroupColor = value;
                OnPropertyChanged();
            }
        }

        private Color _GMTreeMarkersSelectedColor = Colors.Red;
        public Color GMTreeMarkersSelectedColor
        {
            get { return _GMTreeMarkersSelectedColor; }
            set
            {
                if (Color.Equals(_GMTreeMarkersSelectedColor, value)) return;
                _GMTreeMarkersSelectedColor = value;
                OnPropertyChanged();
            }
        }

        private Color _GMTreeMarkersFilteredColor = Colors.Blue;
        public Color GMTreeMarkersFilteredColor
        {
            get { return _GMTreeMarkersFilteredColor; }
            set
            {
                if (Color.Equals(_GMTreeMarkersFilteredColor, value)) return;
                _GMTreeMarkersFilteredColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The defaults differ from the corresponding map-marker settings: size 0 here against 30
        /// there, and green against black for the normal marker colour.
        /// </summary>
        private int _GMTreeMarkersSize = 0;
        public int GMTreeMarkersSize
        {
            get { return _GMTreeMarkersSize; }
            set
            {
                if (_GMTreeMarkersSize == value) return;
                _GMTreeMarkersSize = value;
                OnPropertyChanged();
            }
        }

        private int _GMGroupOpacity = 60;
        public int GMGroupOpacity
        {
            get { return _GMGroupOpacity; }
            set
            {
                if (_GMGroupOpacity == value) return;
                _GMGroupOpacity = value;
                OnPropertyChanged();
            }
        }

        private bool _GMTreeMarkersLabelVisible = false;
        public bool GMTreeMarkersLabelVisible
        {
            get { return _GMTreeMarkersLabelVisible; }
            set
            {
                if (_GMTreeMarkersLabelVisible == value) return;
                _GMTreeMarkersLabelVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A separate list instance from MapTreeMarkersLabelItems, holding the same default item,
        /// so editing one list never alters the other.
        /// </summary>
        private List<MarkerLabelItem> _GMTreeMarkersLabelItems = new List<MarkerLabelItem>()
        { new MarkerLabelItem() {
            Id = $"{TableColumn.Tables.InventoryItem}_Number"
        }};
        public List<MarkerLabelItem> GMTreeMarkersLabelItems
        {
            get { return _GMTreeMarkersLabelItems; }
            set
            {
                if (Equals(_GMTreeMarkersLabelItems, value)) return;
                _GMTreeMarkersLabelItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Label position defaults to 1 here, against 3 for the map tree markers.
        /// </summary>
        private int _GMTreeMarkersLabelPosition = 1;
        public int GMTreeMarkersLabelPosition
        {
            get { return _GMTreeMarkersLabelPosition; }
            set
            {
                if (_GMTreeMarkersLabelPosition == value) return;
                _GMTreeMarkersLabelPosition = value;
                OnPropertyChanged();
            }
        }

        private Color _GMTreeMarkersLabelColor = Colors.Black;
        public Color GMTreeMarkersLabelColor
        {
            get { return _GMTreeMarkersLabelColor; }
            set
            {
                if (Color.Equals(_GMTreeMarkersLabelColor, value)) return;
                _GMTreeMarkersLabelColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same boxed-double comparison as the panel widths, with 250 as the default.
        /// </summary>
        private double? _chartOptionsWidth = 250;
        public double? ChartOptionsWidth
        {
            get { return _chartOptionsWidth; }
            set
            {
                if (Equals(ChartOptionsWidth, value)) return;
                _chartOptionsWidth = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Query model settings, null until assigned, and saved only when a new list is assigned.
        /// </summary>
        private List<ModelSettingsItem> _queryModelSettings = null;
        public List<ModelSettingsItem> QueryModelSettings
        {
            get { return _queryModelSettings; }
            set
            {
                if (Equals(_queryModelSettings, value)) return;
                _queryModelSettings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts null, unlike the widths above, which have numeric defaults.
        /// </summary>
        private double? _queriesColumnsHeight = null;
        public double? QueriesColumnsHeight
        {
            get { return _queriesColumnsHeight; }
            set
            {
                if (Equals(QueriesColumnsHeight, value)) return;
                _queriesColumnsHeight = value;
                OnPropertyChanged();
            }
        }

        private Dock _multimediaViewToolbarDock = Dock.Top;
        public Dock MultimediaViewToolbarDock
        {
            get { return _multimediaViewToolbarDock; }
            set
            {
                if (_multimediaViewToolbarDock == value) return;
                _multimediaViewToolbarDock = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The last chosen capture devices are kept as text and compared ordinally, so a device
        /// name that differs only in case counts as a new choice.
        /// </summary>
        private string _lastVideoDevice = null;
        public string LastVideoDevice
        {
            get { return _lastVideoDevice; }
            set
            {
                if (string.Equals(_lastVideoDevice, value, StringComparison.Ordinal)) return;
                _lastVideoDevice = value;
                OnPropertyChanged();
            }
        }

        private string _lastAudioDevice = null;
        public string LastAudioDevice
        {
            get { return _lastAudioDevice; }
            set
            {
                if (string.Equals(_lastAudioDevice, value, StringComparison.Ordinal)) return;
                _lastAudioDevice = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored as given. The setter neither normalises nor limits the value, so 0 and 360 are
        /// different settings and each saves.
        /// </summary>
        private int _cameraPhotoRotation = 0;
        public int CameraPhotoRotation
        {
            get { return _cameraPhotoRotation; }
            set
            {
                if (_cameraPhotoRotation == value) return;
                _cameraPhotoRotation = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region LOADING

        /// <summary>
        /// The parameterless constructor leaves _filePath unset and attaches no handlers. An object
        /// made only this way never saves until Init runs on it, as Load does after deserializing.
        /// </summary>
        public Settings()
        {
            // Sets TouchScreen from the WPF tablet device list: true when any device reports
            // Touch. This runs before any handler exists, so it does not save, and any later
            // assignment replaces it.
            TouchScreen = Tablet.TabletDevices.OfType<TabletDevice>().Any(x => x.Type == AccessTabletDeviceType.Touch);
        }

        /// <summary>
        /// Builds a default instance bound to a file. It chains to the parameterless constructor,
        /// so the tablet probe sets TouchScreen before autosave is attached.
        /// </summary>
        public Settings(string fileName, string path) : this()
        {
            // Init attaches the autosave handlers, so every later change writes this instance to
            // that path and replaces whatever the file held before.
            Init(Path.Combine(path, fileName));
        }

        /// <summary>
        /// Entry point for creating settings. It returns the loaded instance when the file exists
        /// and parses; in every other case it returns a default instance bound to the same path,
        /// and that instance overwrites the file on its first change.
        /// </summary>
        public static Settings Load(string fileName, string path)
        {
            var filePath = Path.Combine(path, fileName);

            // A missing file is not treated as an error. It leads straight to defaults, and
            // nothing is logged.
            if (File.Exists(filePath))
            {
                Settings settings;

                try
                {
                    // The whole file is read into a string and the reader is disposed before Init
                    // runs. The file is therefore closed before any save can open it for writing.
                    using (var stream = new StreamReader(filePath))
                    {
                        // Load and Save each build a container with EnableReferences. The two
                        // configurations have to stay identical, or XML written by Save may no
                        // longer read back here.
                        var container = new ConfigurationContainer()
                            .EnableReferences();
                        // No autosave handler is attached while this runs, so any notifications
                        // raised during deserialization write nothing.
                        settings = stream.ReadToEnd().ExtendedXMLDeserialize<Settings>(container);
                    }

                    // Init runs only after a successful read, so the path and autosave are bound
                    // to a fully populated object.
                    settings.Init(filePath);

                    return settings;
                }
                catch (Exception e)
                {
                    // Any exception from reading or parsing, including a malformed file, is logged
                    // and answered with defaults, so a damaged file never stops start-up.
                    _log.Error("Could not load settings", e);
                    return new Settings(fileName, path);
                }
            }
            else
                return new Settings(fileName, path);
        }

        /// <summary>
        /// Writes the whole object to _filePath. Only the handlers from Init call it, once for each
        /// property notification or collection change, so a burst of changes asks for many saves,
        /// and each request goes through the aggregator.
        /// </summary>
        private async Task Save()
        {
            // Run receives a delegate rather than a task that is already running, so the
            // background write starts only when Run invokes it.
            await _saveAggregator.Run(() => Task.Run(() =>
            {
                try
                {
                    // The lock covers both serializing and writing, so a second write waits and
                    // then writes a complete snapshot of its own.
                    lock(_saveLock)
                    {
                        // A StreamWriter opened on a path creates or truncates the file, so each
                        // save replaces the entire previous content.
                        using (var stream = new StreamWriter(_filePath))
                        {
                            var container = new ConfigurationContainer()
                                .EnableReferences();
                            // Serializes this same live instance, so the file gets the property
                            // values as they are when this line runs, which can include changes
                            // made after the save was requested.
                            stream.Write(this.ExtendedXMLSerialize(container));
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures are logged and swallowed inside the task, so a failed write neither
                    // throws back into the event handler nor stops later saves.
                    _log.Error("Could not save settings", e);
                }
            }));
        }

        /// <summary>
        /// Binds an instance to its file and turns on autosave. Each Load path calls it once per
        /// instance. A second call would attach a second pair of handlers, and every change would
        /// then request two saves.
        /// </summary>
        private void Init(string filePath)
        {
            _filePath = filePath;

            // Runs before the handlers are attached, so whatever it does to the history triggers
            // no save of its own.
            DatabaseHistory.Reverse();

            // autosave when some prop has changed
            PropertyChanged += async (sender, e) => await Save();
            // History edits are saved as well as property changes. The subscription is made on the
            // history object held at this moment.
            DatabaseHistory.CollectionChanged += async (sender, e) => await Save();
        }

        #endregion
    }
}
