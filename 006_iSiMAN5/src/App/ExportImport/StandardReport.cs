/*
 * Describes one of three fixed printable reports for a project and builds what it needs lazily:
 * the column list, drawn from the project's full column catalogue; an optional fixed tree-work
 * filter; the label keys; and the FastReport template. The template comes from a per-type .frx
 * file in Program.DataDir when one exists, otherwise from the resource embedded in the
 * application. On load it receives the project logo and every localized label as report
 * parameters. Save, Import and RestoreDefault write, copy or delete that DataDir file and drop the
 * cached template, so the next Report read loads it again. Instances come only from
 * CreateStandardReport, and Dispose releases a loaded template.
 */
using FastReport;
using CalroNia.Wpf.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Model.Base;
using iSiMAN5.ViewModels.InventoryItem.Detail;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace iSiMAN5.App.ExportImport
{
    /// <summary>
    /// The constructor is private, so every instance goes through CreateStandardReport, which also
    /// sets the localized display name.
    /// </summary>
    class StandardReport : NotifyPropertyChangedBase, IDisposable
    {
        #region Members
        /// <summary>
        /// Source of the column catalogue and of the report logo; it is fixed for the lifetime of
        /// the instance.
        /// </summary>
        private readonly ProjectDto _project;

        private string _name;
        private Types _type;
        /// <summary>
        /// Cache for Columns; null means not built yet, and it is filled on first read from the
        /// current Type.
        /// </summary>
        private List<TableColumn> _columns;
        /// <summary>
        /// Cache for FixedFilter; it stays null for Types.Trees because GetFixedFilter returns null
        /// for that type, so the getter rebuilds it on every read.
        /// </summary>
        private Filter _fixedFilter;
        /// <summary>
        /// Loaded FastReport template, owned by this instance and released in Dispose; setting it
        /// to null forces a reload from disk or from the resource on the next Report read.
        /// </summary>
        private Report _report;
        private List<string> _localizationKeys;
        /// <summary>
        /// Flattened copy of every column the project offers; AddColumn, AddLevelNameColumns and
        /// AddUdfColumns pick from it, so the column objects in Columns are these same instances.
        /// </summary>
        private List<TableColumn> _allColumns;

        /// <summary>
        /// Set once Dispose has run, so a second Dispose call does nothing.
        /// </summary>
        private bool _disposedValue;
        #endregion

        #region Properties

        public string Name
        {
            get { return _name; }
            private set
            {
                // Ordinal comparison means any change in case or character raises PropertyChanged,
                // while an identical name raises nothing.
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public Types Type
        {
            get { return _type; }
            // The setter only raises notifications for the dependent properties and does not clear
            // the caches, so the cached values belong to whatever type was current when they were
            // first read; the only caller is the constructor, before anything is cached.
            private set
            {
                if (_type == value) return;
                _type = value;
                OnPropertyChanged("Columns");
                OnPropertyChanged("FixedFilter");
                OnPropertyChanged("Report");
                OnPropertyChanged("IsCustomized");
                OnPropertyChanged("LocalizationKeys");
                OnPropertyChanged(nameof(Type));
            }
        }

        public List<TableColumn> Columns
        {
            get
            {
                // Built once per instance; later reads return the same list object.
                if (_columns == null) _columns = GetColumns();
                return _columns;
            }
        }

        public Filter FixedFilter
        {
            get { if (_fixedFilter == null) _fixedFilter = GetFixedFilter(); return _fixedFilter; }
        }

        public Report Report
        {
            get { if (_report == null) _report = GetReport(); return _report; }
        }

        /// <summary>
        /// Not cached: every read checks the disk again, so the value reflects files that Save,
        /// Import or RestoreDefault have just written or deleted.
        /// </summary>
        public bool IsCustomized
        {
            get
            {
                var reportFileName = GetReportFileName();
                // The path depends only on Type; for example, a tender report is customized
                // exactly when DataDir holds "tender.frx".
                if (File.Exists(Path.Combine(Program.DataDir, reportFileName))) return true;
                return false;
            }
        }

        public List<string> LocalizationKeys
        {
            get { if (_localizationKeys == null) _localizationKeys = GetLocalizationKeys(); return _localizationKeys; }
        }


        private List<TableColumn> AllColumns
        {
            get
            {
                if (_allColumns == null)
                {
                    // The second argument passed to GetColumnGroups is null; the groups are
                    // flattened into one list, so group membership is lost and only each column's
                    // own properties (Id, DatabaseTable, DisplayName, LevelSettings) are used for
                    // selection.
                    _allColumns = TableViewModel.GetColumnGroups(_project, null).SelectMany(x => x.Items).ToList();
                    // Every catalogue column is reset to enabled and not always-in-result; because
                    // AddColumn hands out these same objects, Columns carries these flags.
                    _allColumns.ForEach(x =>
                    {
                        x.IsAlwaysInResult = false;
                        x.IsEnabled = true;
                    });
                }

                return _allColumns;
            }
        }
        #endregion

        #region Initialization
        private StandardReport(ProjectDto project, Types type)
        {
            _project = project;
            // Assigned through the property rather than the field, so the type change raises its
            // notifications; Name is set afterwards by the factory.
            Type = type;
        }

        public static StandardReport CreateStandardReport(ProjectDto project, Types type)
        {
            var report = new StandardReport(project, type);

            // An enum value outside the three cases leaves Name null.
            switch (type)
            {
                case Types.Trees:
                    // The second argument to GetLocalized is true for every lookup in this class.
                    report.Name = LocalizationHelper.GetLocalized("TreesReport", true);
                    break;
                case Types.Tender:
                    report.Name = LocalizationHelper.GetLocalized("Tender", true);
                    break;
                case Types.WorkOrder:
                    report.Name = LocalizationHelper.GetLocalized("WorkOrder", true);
                    break;
                default:
                    break;
            }

            return report;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing, and raises no notifications, when no customized file exists.
        /// </summary>
        public void RestoreDefault()
        {
            var reportFileName = GetReportFileName();
            var fileName = Path.Combine(Program.DataDir, reportFileName);
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
                // The cached template is released rather than reloaded here; the next Report read
                // falls back to the embedded resource because the DataDir file is gone.
                _report?.Dispose();
                _report = null;
                OnPropertyChanged("IsCustomized");
                OnPropertyChanged("Report");
            }
        }

        /// <summary>
        /// Reading Report here builds the template first if needed, with logo and labels already
        /// set as parameters, and writes it to the DataDir file. After that, IsCustomized is true
        /// and GetReport loads this file.
        /// </summary>
        public void Save()
        {
            var reportFileName = GetReportFileName();
            var fileName = Path.Combine(Program.DataDir, reportFileName);
            Report.Save(fileName);
            OnPropertyChanged("IsCustomized");
        }

        /// <summary>
        /// Writes the current template to any path; unlike Save it touches nothing in DataDir, so
        /// IsCustomized is unchanged and no notification is raised.
        /// </summary>
        public void Export(string path)
        {
            Report.Save(path);
        }

        /// <summary>
        /// An existing customized file is overwritten; a source path that does not exist is ignored
        /// with no error and no notification.
        /// </summary>
        public void Import(string path)
        {
            var reportFileName = GetReportFileName();
            var fileName = Path.Combine(Program.DataDir, reportFileName);
            if (File.Exists(path))
            {
                File.Copy(path, fileName, true);
                // Clearing the cache makes the next Report read load the copied file and apply the
                // logo and label parameters to it again.
                _report?.Dispose();
                _report = null;
                OnPropertyChanged("IsCustomized");
                OnPropertyChanged("Report");
            }
        }

        /// <summary>
        /// The lower-cased enum name plus ".frx", for example Types.WorkOrder becomes
        /// "workorder.frx". The same name is used for the DataDir file and for the embedded
        /// resource path, so both must follow it. ToLower uses the current culture.
        /// </summary>
        public string GetReportFileName()
        {
            return Type.ToString().ToLower() + ".frx";
        }

        /// <summary>
        /// The order of the AddColumn calls is the order of the resulting list. Names not found in
        /// the catalogue are skipped silently, so a project lacking a column just yields a shorter
        /// list. User-defined field columns are added only for the tree report.
        /// </summary>
        private List<TableColumn> GetColumns()
        {
            var columns = new List<TableColumn>();
            switch (Type)
            {
                case Types.Trees:
                    // Project name comes first, then one name column per level returned by
                    // AddLevelNameColumns, then item, tree-work and, for trees, pathogen columns.
                    AddColumn(columns, TableColumn.Tables.Project, "Name");
                    AddLevelNameColumns(columns);
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Guid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "LevelGuid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Type");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Number");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Tag");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "InspectionDate");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Inspector");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "PlantSpeciesGuid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Height");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemDiam1");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemDiam2");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemDiam3");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemCirc1");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemCirc2");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemCirc3");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "CrownDiam");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "CrownBase");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "TreeSiteGuid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "SurfaceSealingGuid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "CompactionGuid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "AgeClassGuid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Cabling");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "DamageFoliage");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "DamageTwigs");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "DamageBranches");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "DamageScaffolds");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Deadwood");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Vitality");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "CrownWounds");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "CrownBarkDamage");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "CrownDecay");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "CrownCracks");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "CrownGrowthDeficits");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "CrownbaseWounds");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "CrownbaseBarkDamage");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "CrownbaseDecay");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "CrownbaseCracks");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "CrownbaseGrowthDeficits");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemWounds");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemBarkDamage");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemDecay");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemCracks");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemGrowthDeficits");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "RootWounds");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "RootBarkDamage");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "RootDecay");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "RootCracks");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "RootGrowthDeficits");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "DamageDegree");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "ReducedStability");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Codominants");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "TotalResult");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "LongevityGuid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Comments");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "Guid");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "InventoryItemGuid");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "TechnologyCode");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "TechnologyShortDescription");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "TechnologyLongDescription");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "PriorityGuid");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "Comments");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "Quantity");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "CreatedDate");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "DoneDate");
                    AddColumn(columns, TableColumn.Tables.Pathogen, "Guid");
                    AddColumn(columns, TableColumn.Tables.Pathogen, "InventoryItemGuid");
                    AddColumn(columns, TableColumn.Tables.Pathogen, "PathogenGuid");
                    AddColumn(columns, TableColumn.Tables.Pathogen, "PathogenLocationGuid");
                    AddColumn(columns, TableColumn.Tables.Pathogen, "Quantity");
                    AddUdfColumns(columns);
                    break;
                case Types.Tender:
                    AddColumn(columns, TableColumn.Tables.Project, "Name");
                    AddLevelNameColumns(columns);
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Guid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "LevelGuid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Type");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Number");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Tag");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "PlantSpeciesGuid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Height");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemDiam1");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemCirc1");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "Guid");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "InventoryItemGuid");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "TechnologyCode");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "TechnologyShortDescription");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "TechnologyLongDescription");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "Comments");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "Quantity");
                    break;
                case Types.WorkOrder:
                    AddColumn(columns, TableColumn.Tables.Project, "Name");
                    AddLevelNameColumns(columns);
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Guid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "LevelGuid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Type");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Number");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Tag");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "PlantSpeciesGuid");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "Height");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemDiam1");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemDiam2");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemCirc1");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "StemCirc2");
                    AddColumn(columns, TableColumn.Tables.InventoryItem, "InspectionDate");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "Guid");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "InventoryItemGuid");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "TechnologyCode");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "TechnologyShortDescription");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "TechnologyLongDescription");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "PriorityGuid");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "Comments");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "Quantity");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "CreatedDate");
                    AddColumn(columns, TableColumn.Tables.TreeWork, "DoneDate");
                    break;
                default:
                    break;
            }
            return columns;
        }

        private Filter GetFixedFilter()
        {
            // Types.Trees, and any unknown type, gets no fixed filter, so FixedFilter returns null
            // for them.
            Filter filter = null;
            switch (Type)
            {
                case Types.Tender:
                    // Tender is limited to tree works in the Due state, while the work order
                    // accepts any state.
                    filter = new Filter { TreeWorkFilterState = Filter.TreeWorkStates.Due };
                    // Update is called explicitly after the object initializer has set the state.
                    filter.Update();
                    break;
                case Types.WorkOrder:
                    filter = new Filter { TreeWorkFilterState = Filter.TreeWorkStates.Any };
                    filter.Update();
                    break;
                default:
                    break;
            }
            return filter;
        }

        /// <summary>
        /// Each key is used twice in GetReport, as the report parameter name and as the
        /// localization lookup key, so a key removed here no longer receives a value in the
        /// template.
        /// </summary>
        private List<string> GetLocalizationKeys()
        {
            var keys = new List<string>();

            switch (Type)
            {
                case Types.Trees:
                    keys.Add("PrintDate");
                    keys.Add("Project");
                    keys.Add("InspectionDate");
                    keys.Add("Inspector");
                    keys.Add("Nr");
                    keys.Add("Tag");
                    keys.Add("Species");
                    keys.Add("Diameter");
                    keys.Add("Circumference");
                    keys.Add("Height");
                    keys.Add("CrownDiameter");
                    keys.Add("CrownBase");
                    keys.Add("TreeSite");
                    keys.Add("SiteCondition");
                    keys.Add("SurfaceSealing");
                    keys.Add("Compaction");
                    keys.Add("AgeClass");
                    keys.Add("Cabling");
                    keys.Add("EvaluationParameter");
                    keys.Add("BiologicalDeficitsVitality");
                    keys.Add("DamageFoliage");
                    keys.Add("DamageTwigs");
                    keys.Add("DamageBranches");
                    keys.Add("DamageScaffolds");
                    keys.Add("Deadwood");
                    keys.Add("Vitality");
                    keys.Add("StructuralDeficits");
                    keys.Add("Crown");
                    // CrownBase was already added above, so its parameter is simply set twice to
                    // the same localized text.
                    keys.Add("CrownBase");
                    keys.Add("Stem");
                    keys.Add("Root");
                    keys.Add("Wounds");
                    keys.Add("BarkDamage");
                    keys.Add("OpenDecay");
                    keys.Add("CracksNotches");
                    keys.Add("GrowthDeficits");
                    keys.Add("DamageDegree");
                    keys.Add("ReducedStability");
                    keys.Add("Codominants");
                    keys.Add("Results");
                    keys.Add("TotalResult");
                    keys.Add("Longevity");
                    keys.Add("Comments");
                    keys.Add("UserDefinedFields");
                    keys.Add("Pathogens");
                    keys.Add("TreeWork");
                    keys.Add("Technology");
                    keys.Add("Quantity");
                    keys.Add("Priority");
                    keys.Add("OrderedDate");
                    keys.Add("DoneDate");
                    keys.Add("Pathogen");
                    keys.Add("PathogenLocation");
                    keys.Add("Specimens");
                    keys.Add("ReportImages");
                    break;
                case Types.Tender:
                    keys.Add("Tender");
                    keys.Add("TreeWork");
                    keys.Add("On");
                    keys.Add("Pos");
                    keys.Add("Quantity");
                    keys.Add("UnitPrice");
                    keys.Add("TotalPrice");
                    keys.Add("Nr");
                    keys.Add("Tag");
                    keys.Add("Species");
                    keys.Add("Height");
                    keys.Add("Diameter");
                    keys.Add("Circumference");
                    break;
                case Types.WorkOrder:
                    keys.Add("WorkOrderTreeWorks");
                    keys.Add("PrintDate");
                    keys.Add("Project");
                    keys.Add("Nr");
                    keys.Add("Tag");
                    keys.Add("Species");
                    keys.Add("Quantity");
                    keys.Add("Priority");
                    keys.Add("Height");
                    keys.Add("Diameter");
                    keys.Add("Circumference");
                    keys.Add("InspectionDate");
                    keys.Add("OrderedDate");
                    keys.Add("DoneDate");
                    break;
                default:
                    break;
            }

            return keys;
        }

        /// <summary>
        /// Looks the column up by the Id form "Table_Column". For example, Tables.InventoryItem
        /// with "Height" matches Id "InventoryItem_Height". The first match is added; with no match
        /// nothing is added and no error is raised.
        /// </summary>
        private void AddColumn(List<TableColumn> list, TableColumn.Tables table, string columnName)
        {
            var column = AllColumns.Where(x => x.Id == (table.ToString() + "_" + columnName)).FirstOrDefault();
            if (column != null)
            {
                list.Add(column);
            }
        }

        private void AddLevelNameColumns(List<TableColumn> list)
        {
            // Picks every level-table column whose DisplayName ends in ".Name", in catalogue
            // order, giving one column per level of the project's hierarchy.
            var levelNameColumns = AllColumns.Where(x => x.DatabaseTable == TableColumn.Tables.Level && x.DisplayName.EndsWith(".Name")).ToList();
            foreach (var column in levelNameColumns)
            {
                // Rewrites the Id on the shared catalogue object, so the change persists for this
                // instance. For example, a level at depth 2 gets "LevelName_2", giving the
                // template a stable name independent of the level's own label. LevelSettings must
                // be non-null for these columns.
                column.Id = "LevelName_" + column.LevelSettings.Depth;
                list.Add(column);
            }
        }

        private void AddUdfColumns(List<TableColumn> list)
        {
            // Takes all user-defined field columns in catalogue order; with none defined, nothing
            // is added.
            var udfColumns = AllColumns.Where(x => x.DatabaseTable == TableColumn.Tables.Udf).ToList();
            list.AddRange(udfColumns);
        }

        private Report GetReport()
        {
            var report = new Report();
            var reportFileName = GetReportFileName();
            var fileName = Path.Combine(Program.DataDir, reportFileName);
            // WPF pack URI to the default template compiled into the application assembly under
            // Resources/Reports, named the same way as the DataDir file.
            var packUri = @"pack://application:,,,/iSiMAN5;component/Resources/Reports/" + reportFileName;

            // A customized file in DataDir takes precedence; the embedded default is used only
            // when it is absent.
            if (File.Exists(fileName))
            {
                report.Load(fileName);
            }
            else
            {
                using (var stream = Application.GetResourceStream(new Uri(packUri)).Stream)
                {
                    report.Load(stream);
                }
            }

            // When the project has no report logo, the null-conditional call passes null as the
            // CompanyLogo parameter instead of failing.
            report.SetParameterValue("CompanyLogo", _project.ModelObject.ProjectSettings.ReportLogo?.ToImage());
            // Reading LocalizationKeys builds the key list for the current Type on first use.
            // Every key is set as a parameter whose value is its localized text in the current UI
            // language at load time.
            foreach (var item in LocalizationKeys)
            {
                report.SetParameterValue(item, LocalizationHelper.GetLocalized(item, true));
            }

            return report;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Only the managed path does work: the template is released and the field cleared so a
        /// later read cannot use a disposed report. The flag makes repeated calls no-ops.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (_report != null)
                    {
                        _report.Dispose();
                        _report = null;
                    }
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Public entry point; always passes true, so the loaded template is released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// The member names also form the template file names through GetReportFileName, so
        /// renaming a member changes which .frx file and resource are looked for.
        /// </summary>
        public enum Types
        {
            Trees,
            Tender,
            WorkOrder
        }

    }
}
