/*
 * Wraps one kind of project code list in a bindable table and builds the grid columns that edit
 * it. Create picks, by the DTO type's name, a source query over the project's model collections, a
 * match rule and a copy rule. Data lazily wraps each model entity in a DTO under a lock on the
 * project. Columns, SortComparers and SortColumn are built together by InitColumns on the UI
 * thread the first time any of them is read. ImportData and FindOrCreate use the match and copy
 * rules to merge entries from another table into this one, inserting new model objects through the
 * repository under this project's Guid.
 */
using MahApps.Metro.Controls;
using Caliburn.Micro;
using NaturalSort.Extension;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Lookuptables;
using static iSiMAN5.Data.Models.Lookuptables.PathogenLocation;
using iSiMAN5.Data.Repositories;

namespace iSiMAN5.App.Model
{
    /// <summary>
    /// Generic over the entry's DTO type. Every supported T needs a constructor that takes a single
    /// model object, because loading, GetData and GetNew all build rows with
    /// Activator.CreateInstance. Instances come from Create for the real project lists, or from the
    /// internal constructor for a fixed set of rows. That constructor sets no match or copy rule,
    /// so such a table ignores every import.
    /// </summary>
    public class Lookuptable<T> : NotifyPropertyChangedBase,
    ILookuptable
       where T : BaseModelDto
    {
        /// <summary>Inner get models function.</summary>
        private Func<IEnumerable> _getModels;

        /// <summary>
        /// Cached rows; null means they are not loaded yet. Data, Find and the import methods load
        /// it on first use. The Models setter clears it to force a rebuild from the newly assigned
        /// source.
        /// </summary>
        private ObservableCollection<T> _data = null;

        /// <summary>
        /// Built by InitColumns. It is rebuilt on every read of Columns while CacheColumns is
        /// false, which keeps the pathogen table's list of types current.
        /// </summary>
        private ObservableCollection<GridColumn> _columns;

        /// <summary>
        /// Custom sort rules for the grid, filled together with the columns. It stays empty for
        /// tables whose sort key needs no special comparer, such as numeric codes or descriptions.
        /// </summary>
        private List<SortComparer> _sortComparers;

        /// <summary>
        /// Property the grid sorts by first. Every case in InitColumns sets it, so it is only null
        /// before the columns have been built for the first time.
        /// </summary>
        private string _sortColumn;

        /// <summary>
        /// Owning project. Its model collections feed the rows, its Guid is stamped on inserted
        /// entries, and the object itself is the lock for loading. It is null only for the
        /// parameterless constructor's instance, which then locks on itself.
        /// </summary>
        private readonly ProjectDto _project;

        private string _id;

        private string _localizationKey;

        private bool _enableMultiline;

        /// <summary>
        /// Optional row filter, applied only by the Models getter. Data itself is not filtered by
        /// it, so the grid still shows every row.
        /// </summary>
        private Func<T, bool> _modelsFilter;

        /// <summary>
        /// Match rule: true when a source row and a target row stand for the same entry, for
        /// example equal Code values. Only Create sets it.
        /// </summary>
        private Func<T, T, bool> _importComparer;

        /// <summary>
        /// Copy rule: writes a source row's values onto a target row. This rule and the match rule
        /// must both be set, or ImportData and FindOrCreate do nothing.
        /// </summary>
        private Action<T, T> _importAction;

        /// <summary>
        /// True by default, so the columns are built once and then reused. InitColumns turns it off
        /// for the pathogen table.
        /// </summary>
        private bool _cacheColumns = true;

        /// <summary>
        /// Used by Create. Rows are not loaded here but pulled from the delegate when Data is first
        /// read, so the query sees the project's state at that moment rather than at construction.
        /// </summary>
        private Lookuptable(ProjectDto project, Func<IEnumerable> getModels)
        {
            // Both keys come from the type name with "Dto" removed; for example, AbioticDamageDto
            // gives "AbioticDamage". Create may then override LocalizationKey for a longer title,
            // while Id keeps the short form.
            Id = LocalizationKey = typeof(T).Name.Replace("Dto", "");
            _getModels = getModels;
            _project = project;
        }

        /// <summary>
        /// Builds a table over rows already in hand, which are put into a new observable collection
        /// at once. There is no source delegate, so assigning Models is the only way to reload it.
        /// With no match or copy rule, the table takes no part in imports.
        /// </summary>
        internal Lookuptable(ProjectDto project, IEnumerable<T> data)
        {
            Id = LocalizationKey = typeof(T).Name.Replace("Dto", "");
            _project = project;
            _data = data.ToObservableCollection();

        }


        /// <summary>Initializes a new instance of the <see cref="Lookuptable{T}" /> class.</summary>
        private Lookuptable() : this(null, (Func<IEnumerable>)null)
        {
        }

        /// <summary>
        /// Identifier of the table, set only at construction. The setter skips the change
        /// notification when the new value is equal under ordinal comparison.
        /// </summary>
        [XmlIgnore]
        public string Id
        {
            get => _id;
            private set
            {
                if (string.Equals(_id, value, StringComparison.Ordinal)) { return; }
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Key passed to the localization lookup for the title. The setter is private, so only the
        /// constructors and the object initializers in Create change it.
        /// </summary>
        [XmlIgnore]
        public string LocalizationKey
        {
            get => _localizationKey;
            private set
            {
                if (string.Equals(_localizationKey, value, StringComparison.Ordinal)) { return; }
                _localizationKey = value;
                // Title is derived from this key and has no setter of its own, so its change
                // notification is raised here as well, before the key's own.
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(LocalizationKey));
            }
        }

        /// <summary>
        /// Computed on every read rather than stored, so it reflects the localization in effect at
        /// the time of the read.
        /// </summary>
        [XmlIgnore]
        public string Title => LocalizationHelper.GetLocalized(LocalizationKey);

        /// <summary>
        /// Lazily loaded rows that the grid binds to. Adding to or removing from this collection is
        /// what the grid shows, and the import methods append new entries here.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<T> Data
        {
            get
            {
                // The first read triggers loading. LoadDataCache checks again under its lock, so
                // concurrent first reads build the collection only once.
                if (_data == null) { LoadDataCache(); }
                return _data;
            }
        }

        /// <summary>
        /// Gives ILookuptable callers the same collection object as an untyped IList. Items added
        /// through it must be of type T, or the collection throws.
        /// </summary>
        [XmlIgnore]
        IList ILookuptable.Data => Data;

        /// <summary>
        /// When false, every read of Columns builds a fresh set of columns. Changing the value
        /// raises Columns, so bound grids fetch the columns again.
        /// </summary>
        [XmlIgnore]
        public bool CacheColumns
        {
            get => _cacheColumns;
            set
            {
                if (_cacheColumns == value) { return; }
                _cacheColumns = value;
                OnPropertyChanged(nameof(Columns));
                OnPropertyChanged(nameof(CacheColumns));
            }
        }

        /// <summary>
        /// Decides text wrapping only when a text column is created. It must therefore be set
        /// before GetTextColumn runs; later changes do not touch columns that already exist.
        /// </summary>
        [XmlIgnore]
        public bool EnableMultiline
        {
            get => _enableMultiline;
            set
            {
                if (_enableMultiline == value) { return; }
                _enableMultiline = value;
                OnPropertyChanged(nameof(EnableMultiline));
            }
        }

        /// <summary>
        /// Building runs through Caliburn.Micro's Execute.OnUIThread, which runs the action on the
        /// UI thread and waits for it. Grid columns are WPF objects that belong to that thread, and
        /// waiting means the field is already set when it is returned below.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<GridColumn> Columns
        {
            get
            {
                // A cached set is reused unless CacheColumns is false. For the pathogen table,
                // each read replaces the whole set, so bound grids get new column objects every
                // time.
                if (_columns == null || !CacheColumns)
                {
                    Execute.OnUIThread(
                        () =>
                        {
                            InitColumns();
                        });
                }
                return _columns;
            }
        }

        /// <summary>
        /// Shares InitColumns with Columns, so reading either one first fills both. A later rebuild
        /// through Columns replaces this list too.
        /// </summary>
        [XmlIgnore]
        public List<SortComparer> SortComparers
        {
            get
            {
                if (_sortComparers == null)
                {
                    Execute.OnUIThread(
                        () =>
                        {
                            InitColumns();
                        });
                }
                return _sortComparers;
            }
        }

        /// <summary>
        /// Same lazy pattern as the columns. After the first build it holds the default sort
        /// property: "Code" for most code lists, "Name" for contractors, owners and workers, and
        /// "Description" for description-only lists.
        /// </summary>
        [XmlIgnore]
        public string SortColumn
        {
            get
            {
                if (_sortColumn == null)
                {
                    Execute.OnUIThread(
                        () =>
                        {
                            InitColumns();
                        });
                }
                return _sortColumn;
            }
        }

        /// <summary>
        /// Raw model entities of the rows, passed through ModelsFilter when one is set. It is the
        /// only public property here without XmlIgnore, so it is the one an XmlSerializer would
        /// include for this table.
        /// </summary>
        public List<BaseEntity> Models
        {
            // Builds a new list on every read. For example, with a filter that keeps two of five
            // rows it returns two entities, and Data still holds all five.
            get { return Data?.Where(x => ModelsFilter == null || ModelsFilter(x)).Select(x => x.GetModelObject()).ToList(); }
            set
            {
                if (Equals(value, Models)) { return; }
                // The assigned list becomes the source for all later loads, replacing the project
                // query. The cached rows are dropped and rebuilt at once by wrapping each entity
                // in a new DTO.
                _getModels = () => value;
                _data = null;
                LoadDataCache();
                OnPropertyChanged(nameof(Models));
            }
        }

        /// <summary>
        /// Change notification is skipped only when the same delegate is assigned again.
        /// </summary>
        [XmlIgnore]
        public Func<T, bool> ModelsFilter
        {
            get => _modelsFilter;
            set
            {
                if (Equals(ModelsFilter, value)) { return; }
                _modelsFilter = value;
                OnPropertyChanged(nameof(ModelsFilter));
            }
        }

        /// <summary>
        /// Private, so only Create's object initializers set the match rule.
        /// </summary>
        private Func<T, T, bool> ImportComparer
        {
            get => _importComparer;
            set
            {
                if (Equals(ImportComparer, value)) { return; }
                _importComparer = value;
                OnPropertyChanged(nameof(ImportComparer));
            }
        }

        /// <summary>
        /// Private like the match rule. Create sets both together for every supported type, so a
        /// table from Create always has both.
        /// </summary>
        private Action<T, T> ImportAction
        {
            get => _importAction;
            set
            {
                if (Equals(ImportAction, value)) { return; }
                _importAction = value;
                OnPropertyChanged(nameof(ImportAction));
            }
        }

        /// <summary>
        /// Fills the row cache once. The source delegate is enumerated and each entity is wrapped
        /// through T's one-argument constructor. With no delegate the cache becomes an empty
        /// collection, so Data is not null after this call.
        /// </summary>
        public void LoadDataCache()
        {
            // All tables of one project share the project as their lock, so only one of them loads
            // at a time. A table without a project locks on itself.
            var syncRoot = _project ?? ((object)this);
            lock (syncRoot)
            {
                // Second check inside the lock: a thread that waited while another one loaded
                // returns without loading again.
                if (_data != null) { return; }
                var collection = new ObservableCollection<T>();
                if (_getModels != null)
                {
                    foreach (var model in _getModels())
                    {
                        // Each call of the delegate runs the query afresh, for example the ordered
                        // query from Create, so rows appear in the order that query yields.
                        collection.Add((T)Activator.CreateInstance(typeof(T), model));
                    }
                }
                // Assigned only after every row has been added, rather than filling the field's
                // collection in place.
                _data = collection;
            }
        }

        /// <summary>
        /// Returns new DTO instances, not the cached ones. It reads the cached rows' model objects
        /// when the cache is loaded, and otherwise reads straight from the source without filling
        /// the cache. The list is detached, so adding to or removing from it does not change Data.
        /// </summary>
        public IList<T> GetData()
        {
            var result = new List<T>();
            IEnumerable models = null;
            // Loaded rows take priority: rows added to Data since loading are included, and the
            // source query is not run.
            if (_data != null)
            {
                models = _data.Select(x => x.GetModelObject());
            }
            else if (_getModels != null)
            {
                models = _getModels();
            }
            // With neither a cache nor a source, the result is an empty list rather than null.
            if (models != null)
            {
                foreach (var model in models)
                {
                    result.Add((T)Activator.CreateInstance(typeof(T), model));
                }
            }

            return result;
        }

        /// <summary>
        /// Creates an empty entry of type T, as ImportData and FindOrCreate do before they create
        /// its model object.
        /// </summary>
        public object GetNew()
        {
            // The explicit one-element array passes a single null argument, which selects T's
            // one-parameter constructor. Passing null alone would count as no arguments and select
            // a parameterless constructor.
            return Activator.CreateInstance(typeof(T), new object[] { null });
        }

        /// <summary>
        /// Merges another table of the same type into this one as an upsert in which the source
        /// wins. Each source row is matched by the match rule; a missing one gets a new entry
        /// inserted through repo under this project's Guid; in both cases the copy rule overwrites
        /// the target. Example: a target with A1 "old" and a source with A1 "new" and B2 ends with
        /// A1 "new" plus a new B2.
        /// </summary>
        public void ImportData(ILookuptable source, IRepository repo)
        {
            // Tables built by the internal constructor have no rules, so for them the whole call
            // does nothing.
            if (ImportComparer != null && ImportAction != null)
            {
                // A source table of any other row type is ignored without error, since its rows
                // cannot be passed to this table's rules.
                if (source is Lookuptable<T> lt)
                {
                    var news = new List<T>();
                    foreach (var i in lt.Data)
                    {
                        // Matches only against rows that existed before this call, because new
                        // entries are collected and added after the loop. Two source rows with the
                        // same key therefore each create their own new entry.
                        var item = Data.Count > 0 ? Data.FirstOrDefault(x => ImportComparer(i, x)) : default;
                        if (item == null)
                        {
                            // A new entry starts empty. Its model object is created now so it can
                            // be inserted before the copy rule fills it.
                            item = (T)GetNew();
                            var modelObject = item.CreateModelObject();
                            news.Add(item);
                            if (modelObject is LookuptableBase lub)
                            {
                                // Stamps the new model object with this project before inserting
                                // it, so it belongs to the target project and not the source one.
                                lub.ProjectGuid = _project.Guid;
                                repo.Insert((object)lub);
                            }
                        }
                        // Runs for new and matched entries alike, so a matched entry's values are
                        // replaced by the source's values.
                        ImportAction(i, item);

                        // The pathogen copy rule may create a new pathogen type whose model object
                        // has no project yet. Such a type is stamped and inserted here, so the
                        // imported pathogen does not refer to a type that was never inserted.
                        // Types that already belong to a project are skipped.
                        if (item is PathogenDto ptd && ptd.PathogenTypeDto != null && ptd.PathogenTypeDto.ModelObject.Project == null)
                        {
                            ptd.PathogenTypeDto.ModelObject.ProjectGuid = _project.Guid;
                            repo.Insert(ptd.PathogenTypeDto.ModelObject);
                        }

                        // Comes after the copy rule and the pathogen type step, so it works on the
                        // entry's final values.
                        item.MapToModelObject();

                    }
                    // New entries join Data only now, after every source row has been handled.
                    foreach (var item in news)
                    {
                        Data.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Guid of this table's entry that matches sourceValue, creating and inserting
        /// one when none exists. It returns null when the table has no rules. Unlike ImportData, a
        /// matched entry is not overwritten by the copy rule.
        /// </summary>
        public Guid? FindOrCreate(T sourceValue, IRepository repo)
        {
            if (ImportComparer != null && ImportAction != null)
            {
                // An empty table has no match, so the first call on it always creates an entry.
                var item = Data.Count > 0 ? Data.FirstOrDefault(x => ImportComparer(sourceValue, x)) : default;
                if (item == null)
                {
                    item = (T)GetNew();
                    var modelObject = item.CreateModelObject();
                    if (modelObject is LookuptableBase lub)
                    {
                        lub.ProjectGuid = _project.Guid;
                        repo.Insert((object)lub);
                    }
                    // For a new entry, the copy rule fills every field from the source; a matched
                    // entry keeps its own values.
                    ImportAction(sourceValue, item);

                    // Same pathogen type handling as in ImportData: a type created by the copy
                    // rule without a project is stamped with this project and inserted.
                    if (item is PathogenDto ptd && ptd.PathogenTypeDto != null && ptd.PathogenTypeDto.ModelObject.Project == null)
                    {
                        ptd.PathogenTypeDto.ModelObject.ProjectGuid = _project.Guid;
                        repo.Insert(ptd.PathogenTypeDto.ModelObject);
                    }

                    item.MapToModelObject();
                    // Added to Data at once, so a later call with the same key finds this entry
                    // instead of creating a second one.
                    Data.Add(item);
                }
                else
                {
                    // On a match, the usage flags of plant species are merged by OR directly on
                    // the model object. Example: existing ForTree false and ForShrub true, with
                    // source ForTree true and ForShrub false, leaves both true. A flag is never
                    // cleared this way.
                    if (item is PlantSpeciesDto psd && sourceValue is PlantSpeciesDto psds)
                    {
                        psd.ModelObject.ForTree = psds.ForTree || psd.ModelObject.ForTree;
                        psd.ModelObject.ForTreeGroup = psds.ForTreeGroup || psd.ModelObject.ForTreeGroup;
                        psd.ModelObject.ForShrub = psds.ForShrub || psd.ModelObject.ForShrub;
                        psd.ModelObject.ForShrubGroup = psds.ForShrubGroup || psd.ModelObject.ForShrubGroup;
                    }
                    // Technology entries merge the same four flags in the same way. All other
                    // fields of a matched entry stay as they were.
                    if (item is TechnologyDto td && sourceValue is TechnologyDto tds)
                    {
                        td.ModelObject.ForTree = tds.ForTree || td.ModelObject.ForTree;
                        td.ModelObject.ForTreeGroup = tds.ForTreeGroup || td.ModelObject.ForTreeGroup;
                        td.ModelObject.ForShrub = tds.ForShrub || td.ModelObject.ForShrub;
                        td.ModelObject.ForShrubGroup = tds.ForShrubGroup || td.ModelObject.ForShrubGroup;
                    }
                }
                // The Guid of this table's entry, new or matched, not sourceValue's own Guid.
                return item.Guid;
            }
            // Reached only by tables without match and copy rules.
            return null;
        }

        /// <summary>
        /// Linear search over the loaded rows by Guid. It loads Data if needed and returns null
        /// when no row has that Guid.
        /// </summary>
        public object Find(Guid guid)
        {
            return Data.FirstOrDefault(x => x.Guid == guid);
        }

        /// <summary>
        /// Fills the columns, the sort rules and the default sort property together, chosen by the
        /// DTO type's name. It is called only through the UI thread from the three lazy getters.
        /// Every case sets the sort property, and tables with text codes also register a comparer
        /// for Code.
        /// </summary>
        private void InitColumns()
        {
            _columns = new ObservableCollection<GridColumn>();
            _sortComparers = new List<SortComparer>();
            // Switching on the simple type name means that any DTO type not listed here reaches
            // the default branch and throws.
            switch (typeof(T).Name)
            {
                case nameof(AbioticDamageDto):
                    // Code is a text column here, so the grid sorts it with the comparer
                    // registered below under the same property name. Numeric Code columns in other
                    // cases register none.
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    // PropertyName must equal the column's MappingName for the grid to use this
                    // comparer when sorting that column. The comparer is given each row's Code as
                    // its key.
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<AbioticDamageDto>(
                            x => x.Code
                        )
                    });
                    break;
                // Tables that hold only a description sort by it with the grid's default
                // comparison and register no comparer.
                case nameof(AccessDto):
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Description";
                    break;
                case nameof(AgeClassDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<AgeClassDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(AmenityValueDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<AmenityValueDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(BarkDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<BarkDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(BioticDamageDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<BioticDamageDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(BranchesDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<BranchesDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(BudQuantityDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<BudQuantityDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(CodominantsDto):
                    // Code is shown here through a numeric column with no decimals, and no
                    // comparer is registered for it.
                    _columns.Add(GetIntColumn("Code"));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    break;
                case nameof(CodominantsDescriptionDto):
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Description";
                    break;
                case nameof(CompactionDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<CompactionDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(ContractorDto):
                    // Set before the text columns are created, because each one reads it once to
                    // choose wrapping. The contractors' long fields then wrap instead of being
                    // clipped.
                    EnableMultiline = true;
                    _columns.Add(GetTextColumn("Name", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Street", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Town", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Zip", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("OwnerName", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("RepresentativeName", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("TelOffice", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("TelMobile", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("TelPrivate", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Fax", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Email1", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Email2", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Website", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Comments", HorizontalAlignment.Center));
                    _sortColumn = "Name";
                    break;
                case nameof(CrownLevelDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<CrownLevelDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(CrownSectorDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<CrownSectorDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(CrownShapeDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<CrownShapeDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(DamageDegreeDto):
                    _columns.Add(GetIntColumn("Code"));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    break;
                case nameof(DeadwoodDto):
                    _columns.Add(GetIntColumn("Code"));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    break;
                case nameof(DefoliationDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<DefoliationDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(EcoValueDto):
                    _columns.Add(GetIntColumn("Code"));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    break;
                case nameof(ExecutionDto):
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Description";
                    break;
                case nameof(GroupTypeDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<GroupTypeDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(HabitatDto):
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Description";
                    break;
                case nameof(HabitatValueDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<HabitatValueDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(HealthHazardDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<HealthHazardDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(HistoricalValueDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<HistoricalValueDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(InspectionCycleDto):
                    // Months is both the first column and the default sort, shown in a numeric
                    // column without decimals.
                    _columns.Add(GetIntColumn("Months"));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Months";
                    break;
                case nameof(LocationDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<LocationDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(LongevityDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<LongevityDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(NeighborhoodDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<NeighborhoodDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(OwnerDto):
                    // Same wrapping setup as contractors. Owners have two phone columns and a
                    // single email column.
                    EnableMultiline = true;
                    _columns.Add(GetTextColumn("Name", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Street", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Town", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Zip", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Tel1", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Tel2", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Email", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Comments", HorizontalAlignment.Center));
                    _sortColumn = "Name";
                    break;
                case nameof(PathogenDto):
                    // Turned off because the type list below is read from the project when the
                    // columns are built. Rebuilding on each read of Columns lets added or removed
                    // pathogen types show up in the combo box.
                    CacheColumns = false;
                    _columns.Add(GetTextColumn("ScientificName", HorizontalAlignment.Center));

                    // Binds LocalizedName but takes its header from the "PathogenName" key.
                    _columns.Add(GetTextColumn("LocalizedName", HorizontalAlignment.Center, "PathogenName"));

                    // One item per pathogen type, showing its display text and storing its Guid.
                    // It is null when there is no project or no type data, and the combo box then
                    // has no items.
                    var pathogenTypes = _project?.GetLookuptableData<PathogenTypeDto>()?.Select(x => new ListBoxTextItem<Guid?> { Text = x.DisplayText, Value = x.Guid }).ToList();
                    // A blank first item with a null Value gives the combo box a choice that maps
                    // back to a null PathogenTypeGuid.
                    pathogenTypes?.Insert(0, new ListBoxTextItem<Guid?>()); //da bude moguć unset
                    // The header key drops "Guid", so it becomes "PathogenType". Selecting an item
                    // writes its Value into PathogenTypeGuid.
                    _columns.Add(GetComboBoxColumn("PathogenTypeGuid", pathogenTypes, "Text", "Value"));
                    _sortColumn = "ScientificName";
                    break;
                case nameof(PathogenDirectionDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<PathogenDirectionDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(PathogenImpactDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<PathogenImpactDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(PathogenLocationDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    // Choices for ImportLocation, each one shown with the localized name of its
                    // enum member.
                    var importLocation = new List<ListBoxTextItem<ImportLocations?>>
                    {
                        new()
                        {
                            // Blank choice with a null Value, so a location can be left without an
                            // import location.
                            Text = "",
                            Value = null
                        },
                        new()
                        {
                            Text = LocalizationHelper.GetLocalized(nameof(ImportLocations.Crown)),
                            Value = ImportLocations.Crown
                        },
                        new()
                        {
						    Text = LocalizationHelper.GetLocalized(nameof(ImportLocations.CrownBase)),
                            Value = ImportLocations.CrownBase
                        },
                        new()
                        {
						    Text = LocalizationHelper.GetLocalized(nameof(ImportLocations.Stem)),
                            Value = ImportLocations.Stem
                        },
                        new()
                        {
						    Text = LocalizationHelper.GetLocalized(nameof(ImportLocations.Roots)),
                            Value = ImportLocations.Roots
                        },
                    };
                    // The selected Value, an ImportLocations member or null, is written to the
                    // row's ImportLocation.
                    _columns.Add(GetComboBoxColumn("ImportLocation", importLocation, "Text", "Value"));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<PathogenLocationDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(PathogenTypeDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<PathogenTypeDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(PlantSpeciesDto):
                    _columns.Add(GetTextColumn("BotanicalName", HorizontalAlignment.Center));

                    // Header comes from "PlantSpeciesName". No comparer is registered, so
                    // BotanicalName sorts with the grid's default comparison.
                    _columns.Add(GetTextColumn("LocalizedName", HorizontalAlignment.Center, "PlantSpeciesName"));

                    // Six check box columns with equality filters. The last four are the usage
                    // flags that FindOrCreate merges by OR.
                    _columns.Add(GetBoolColumn("IsConifer"));
                    _columns.Add(GetBoolColumn("IsFavorite"));
                    _columns.Add(GetBoolColumn("ForTree"));
                    _columns.Add(GetBoolColumn("ForTreeGroup"));
                    _columns.Add(GetBoolColumn("ForShrub"));
                    _columns.Add(GetBoolColumn("ForShrubGroup"));
                    _sortColumn = "BotanicalName";
                    break;
                case nameof(PriorityDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    // Months for priorities may have fractions and is shown with two decimals,
                    // unlike the whole months of inspection cycles.
                    _columns.Add(GetDecimalColumn("Months"));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<PriorityDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(ProtectionStatusDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<ProtectionStatusDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(ReducedStabilityDto):
                    _columns.Add(GetIntColumn("Code"));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    break;
                case nameof(RootSystemDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<RootSystemDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(SafetyExpectationDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<SafetyExpectationDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(ShootGrowthDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<ShootGrowthDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(ShootLengthDto):
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Description";
                    break;
                case nameof(ShootPatternDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<ShootPatternDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(ShrubDamageDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<ShrubDamageDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(ShrubHeightClassDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<ShrubHeightClassDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(ShrubTypeDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<ShrubTypeDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(StemFluxDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<StemFluxDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(StemGrowthDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<StemGrowthDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(StemSpreclesDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<StemSpreclesDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(SurfaceSealingDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<SurfaceSealingDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(TechnologyDto):
                    // Wrapping is turned on before any text column is built, so Code,
                    // ShortDescription and LongDescription all wrap.
                    EnableMultiline = true;
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("ShortDescription", HorizontalAlignment.Center));
                    _columns.Add(GetBoolColumn("IsFavorite"));
                    _columns.Add(GetBoolColumn("AutoArchive"));
                    _columns.Add(GetDecimalColumn("Cost"));
                    _columns.Add(GetBoolColumn("ForTree"));
                    _columns.Add(GetBoolColumn("ForTreeGroup"));
                    _columns.Add(GetBoolColumn("ForShrub"));
                    _columns.Add(GetBoolColumn("ForShrubGroup"));
                    // The long text gets a left-aligned header and a fixed width of 600, set
                    // through GridColumnBase, and it is added as the last column.
                    var description = GetTextColumn("LongDescription", HorizontalAlignment.Left);
                    ((GridColumnBase)description).Width = 600;
                    _columns.Add(description);
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<TechnologyDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(ToolAdviceDto):
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Description";
                    break;
                case nameof(TotalResultDto):
                    _columns.Add(GetIntColumn("Code"));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    break;
                case nameof(TrafficFrequencyDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<TrafficFrequencyDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(TreeAssociateDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<TreeAssociateDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(TreeSiteDto):
                    _columns.Add(GetTextColumn("Code", HorizontalAlignment.Center));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    _sortComparers.Add(new SortComparer
                    {
                        PropertyName = "Code",
                        Comparer = new NaturalComparer<TreeSiteDto>(
                            x => x.Code
                        )
                    });
                    break;
                case nameof(VigorDto):
                    _columns.Add(GetIntColumn("Code"));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    break;
                case nameof(VitalityDto):
                    _columns.Add(GetIntColumn("Code"));
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Code";
                    break;
                case nameof(WorkLimitationsDto):
                    _columns.Add(GetTextColumn("Description", HorizontalAlignment.Center));
                    _sortColumn = "Description";
                    break;
                case nameof(WorkerDto):
                    // Workers have a single Name column, which is also their sort key and their
                    // match key in Create.
                    _columns.Add(GetTextColumn("Name", HorizontalAlignment.Center));
                    _sortColumn = "Name";
                    break;
                default:
                    // Reached for any T outside this list. Since the lazy getters call this
                    // method, reading Columns on such a table throws.
                    throw new ArgumentException("Lookuptable for this type is not available");
            }
        }

        /// <summary>
        /// Text column bound through MappingName to propertyName. The header is the localization of
        /// localizationKey when one is given, otherwise of propertyName. The filter row matches
        /// substrings and applies while the user types.
        /// </summary>
        private GridColumn GetTextColumn(string propertyName, HorizontalAlignment horizontalHeaderAlignment = HorizontalAlignment.Center, string localizationKey = null)
        {
            GridTextColumn column = new GridTextColumn();
            column.HeaderText = LocalizationHelper.GetLocalized(localizationKey == null ? propertyName : localizationKey);
            column.MappingName = propertyName;
            column.FilterRowCondition = FilterRowCondition.Contains;
            column.ImmediateUpdateColumnFilter = true;
            column.HorizontalHeaderContentAlignment = horizontalHeaderAlignment;
            // Read only at creation time, which is why InitColumns sets EnableMultiline before
            // adding text columns.
            column.TextWrapping = EnableMultiline ? TextWrapping.Wrap : TextWrapping.NoWrap;
            return column;
        }

        /// <summary>
        /// Numeric column for whole values, with an equality filter and zero decimal digits, so 12
        /// is shown as 12.
        /// </summary>
        private GridColumn GetIntColumn(string propertyName)
        {
            var column = new GridNumericColumn();
            column.HeaderText = LocalizationHelper.GetLocalized(propertyName);
            column.MappingName = propertyName;
            column.FilterRowCondition = FilterRowCondition.Equals;
            column.ImmediateUpdateColumnFilter = true;
            column.NumberDecimalDigits = 0;
            return column;
        }

        /// <summary>
        /// Same as the whole-number column except for two decimal digits, so 12.5 is shown as
        /// 12.50, with the culture's decimal separator.
        /// </summary>
        private GridColumn GetDecimalColumn(string propertyName)
        {
            var column = new GridNumericColumn();
            column.HeaderText = LocalizationHelper.GetLocalized(propertyName);
            column.MappingName = propertyName;
            column.FilterRowCondition = FilterRowCondition.Equals;
            column.ImmediateUpdateColumnFilter = true;
            column.NumberDecimalDigits = 2;
            return column;
        }

        /// <summary>
        /// Check box column whose filter row compares for equality with true or false.
        /// </summary>
        private GridColumn GetBoolColumn(string propertyName)
        {
            var column = new GridCheckBoxColumn();
            column.HeaderText = LocalizationHelper.GetLocalized(propertyName);
            column.MappingName = propertyName;
            column.FilterRowCondition = FilterRowCondition.Equals;
            column.ImmediateUpdateColumnFilter = true;
            return column;
        }

        /// <summary>
        /// Combo box column that shows displayMember of each item and writes its valueMember into
        /// propertyName. The filter row matches substrings.
        /// </summary>
        private GridColumn GetComboBoxColumn(string propertyName, IEnumerable items, string displayMember, string valueMember)
        {
            var column = new GridComboBoxColumn();
            // Removes every "Guid" from the name to form the header key; for example,
            // PathogenTypeGuid gives PathogenType. MappingName keeps the full name.
            column.HeaderText = LocalizationHelper.GetLocalized(propertyName.Replace("Guid", ""));
            column.MappingName = propertyName;
            column.FilterRowCondition = FilterRowCondition.Contains;
            column.ImmediateUpdateColumnFilter = true;
            column.ItemsSource = items;
            column.DisplayMemberPath = displayMember;
            column.SelectedValuePath = valueMember;
            return column;
        }

        /// <summary>
        /// Factory for project tables. For each supported DTO type it sets a source query over the
        /// project's model collection, a match rule and a copy rule, and it throws for any other
        /// type. The typed instance is cast to Lookuptable&lt;T&gt;, which yields the instance when
        /// T is the type named by the case.
        /// </summary>
        public static Lookuptable<T> Create(ProjectDto project)
        {
            // Current-culture comparison with NaturalSort.Extension's natural ordering, in which
            // digit runs compare as numbers. Codes therefore order "2", "10", "A2", "A10" instead
            // of "10", "2", "A10", "A2". It is used only for text Code keys.
            NaturalSortComparer comparer = StringComparer.CurrentCulture.WithNaturalSort();
            // Same name switch as InitColumns. Each case here needs a matching case there, or
            // reading Columns throws for a table that Create can make.
            switch (typeof(T).Name)
            {
                case nameof(AbioticDamageDto):
                    // A delegate, not a list: the query runs when Data first loads, and again in
                    // GetData when nothing is cached, so it reflects the collection at that time.
                    return new Lookuptable<AbioticDamageDto>(project, () => project.ModelObject.AbioticDamage.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            // String == is ordinal and case-sensitive, so a source code "a1" does
                            // not match "A1" and becomes a new entry.
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            // Copies every editable field, including the key, so a matched entry
                            // ends up with exactly the source's values.
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(AccessDto):
                    // Description is both the order key and the match key. Ordering uses the
                    // default string comparison, not the natural one.
                    return new Lookuptable<AccessDto>(project, () => project.ModelObject.Access.OrderBy(x => x.Description))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Description == target.Description;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(AgeClassDto):
                    return new Lookuptable<AgeClassDto>(project, () => project.ModelObject.AgeClass.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(AmenityValueDto):
                    return new Lookuptable<AmenityValueDto>(project, () => project.ModelObject.AmenityValue.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(BarkDto):
                    return new Lookuptable<BarkDto>(project, () => project.ModelObject.Bark.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(BioticDamageDto):
                    return new Lookuptable<BioticDamageDto>(project, () => project.ModelObject.BioticDamage.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(BranchesDto):
                    return new Lookuptable<BranchesDto>(project, () => project.ModelObject.Branches.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(BudQuantityDto):
                    return new Lookuptable<BudQuantityDto>(project, () => project.ModelObject.BudQuantity.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(CodominantsDto):
                    // Ordered by Code's own default comparison, without the natural string
                    // comparer used for text codes.
                    return new Lookuptable<CodominantsDto>(project, () => project.ModelObject.Codominants.OrderBy(x => x.Code))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(CodominantsDescriptionDto):
                    return new Lookuptable<CodominantsDescriptionDto>(project, () => project.ModelObject.CodominantsDescription.OrderBy(x => x.Description))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Description == target.Description;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(CompactionDto):
                    return new Lookuptable<CompactionDto>(project, () => project.ModelObject.Compaction.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(ContractorDto):
                    // Contractors match on Name alone. A matched contractor's address, phone
                    // numbers and all other fields are replaced by the source's.
                    return new Lookuptable<ContractorDto>(project, () => project.ModelObject.Contractor.OrderBy(x => x.Name))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Name == target.Name;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Name = source.Name;
                            target.Street = source.Street;
                            target.Town = source.Town;
                            target.Zip = source.Zip;
                            target.OwnerName = source.OwnerName;
                            target.RepresentativeName = source.RepresentativeName;
                            target.TelOffice = source.TelOffice;
                            target.TelMobile = source.TelMobile;
                            target.TelPrivate = source.TelPrivate;
                            target.Fax = source.Fax;
                            target.Email1 = source.Email1;
                            target.Email2 = source.Email2;
                            target.Website = source.Website;
                            target.Comments = source.Comments;
                        }
                    } as Lookuptable<T>;
                case nameof(CrownLevelDto):
                    return new Lookuptable<CrownLevelDto>(project, () => project.ModelObject.CrownLevel.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(CrownSectorDto):
                    return new Lookuptable<CrownSectorDto>(project, () => project.ModelObject.CrownSector.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(CrownShapeDto):
                    return new Lookuptable<CrownShapeDto>(project, () => project.ModelObject.CrownShape.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(DamageDegreeDto):
                    return new Lookuptable<DamageDegreeDto>(project, () => project.ModelObject.DamageDegree.OrderBy(x => x.Code))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(DeadwoodDto):
                    return new Lookuptable<DeadwoodDto>(project, () => project.ModelObject.Deadwood.OrderBy(x => x.Code))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(DefoliationDto):
                    return new Lookuptable<DefoliationDto>(project, () => project.ModelObject.Defoliation.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(EcoValueDto):
                    return new Lookuptable<EcoValueDto>(project, () => project.ModelObject.EcoValue.OrderBy(x => x.Code))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(ExecutionDto):
                    return new Lookuptable<ExecutionDto>(project, () => project.ModelObject.Execution.OrderBy(x => x.Description))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Description == target.Description;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(GroupTypeDto):
                    return new Lookuptable<GroupTypeDto>(project, () => project.ModelObject.GroupType.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(HabitatDto):
                    return new Lookuptable<HabitatDto>(project, () => project.ModelObject.Habitat.OrderBy(x => x.Description))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Description == target.Description;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(HabitatValueDto):
                    return new Lookuptable<HabitatValueDto>(project, () => project.ModelObject.HabitatValue.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(HealthHazardDto):
                    return new Lookuptable<HealthHazardDto>(project, () => project.ModelObject.HealthHazard.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(HistoricalValueDto):
                    return new Lookuptable<HistoricalValueDto>(project, () => project.ModelObject.HistoricalValue.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(InspectionCycleDto):
                    // Ordered by Description but matched on Months. A source cycle of 12 months
                    // updates the existing 12-month cycle and its description, whatever their
                    // texts are.
                    return new Lookuptable<InspectionCycleDto>(project, () => project.ModelObject.InspectionCycle.OrderBy(x => x.Description))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Months == target.Months;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Months = source.Months;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(LocationDto):
                    return new Lookuptable<LocationDto>(project, () => project.ModelObject.Location.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(LongevityDto):
                    return new Lookuptable<LongevityDto>(project, () => project.ModelObject.Longevity.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(NeighborhoodDto):
                    return new Lookuptable<NeighborhoodDto>(project, () => project.ModelObject.Neighborhood.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(OwnerDto):
                    // Owners match on Name, and the copy rule replaces all eight fields.
                    return new Lookuptable<OwnerDto>(project, () => project.ModelObject.Owner.OrderBy(x => x.Name))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Name == target.Name;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Name = source.Name;
                            target.Street = source.Street;
                            target.Town = source.Town;
                            target.Zip = source.Zip;
                            target.Tel1 = source.Tel1;
                            target.Tel2 = source.Tel2;
                            target.Email = source.Email;
                            target.Comments = source.Comments;
                        }
                    } as Lookuptable<T>;
                case nameof(PathogenDto):
                    // Not ordered, so rows keep the collection's own order.
                    return new Lookuptable<PathogenDto>(project, () => project.ModelObject.Pathogen)
                    {
                        ImportComparer = (source, target) =>
                        {
                            // Pathogens match on ScientificName, and the localized name is
                            // overwritten from the source.
                            return source.ScientificName == target.ScientificName;
                        },
                        ImportAction = (source, target) =>
                        {
                            // Stays null when the source pathogen has no type, which clears the
                            // target's type link below.
                            PathogenTypeDto pt = null;
                            if (source.PathogenTypeDto != null)
                            {
                                // Looks up the type in this project, through the captured project,
                                // by Code rather than by Guid.
                                var d = project.GetLookuptableData<PathogenTypeDto>();
                                pt = d.FirstOrDefault(x => x.Code == source.PathogenTypeDto.Code);
                                if (pt == null)
                                {
                                    // A missing type is created as an empty DTO with its own model
                                    // object and added to this project's type data. It is not
                                    // inserted here, which is why ImportData and FindOrCreate
                                    // insert types whose model object has no project.
                                    pt = new PathogenTypeDto(null)
                                    {
                                        Code = source.PathogenTypeDto.Code,
                                        Description = source.PathogenTypeDto.Description
                                    };
                                    pt.CreateModelObject();
                                    d.Add(pt);
                                }
                                else
                                {
                                    // An existing type keeps its Code and Guid but takes the
                                    // source's description.
                                    pt.Description = source.PathogenTypeDto.Description;
                                }
                            }
                            target.ScientificName = source.ScientificName;
                            target.LocalizedName = source.LocalizedName;
                            // The Guid and the DTO link are set together so they agree; with no
                            // type, both become null.
                            target.PathogenTypeGuid = pt?.Guid;
                            target.PathogenTypeDto = pt;
                        }
                    } as Lookuptable<T>;
                case nameof(PathogenDirectionDto):
                    // The three pathogen detail tables use "...Full" localization keys for their
                    // titles. Title looks up "PathogenDirectionFull" while Id stays
                    // "PathogenDirection".
                    return new Lookuptable<PathogenDirectionDto>(project, () => project.ModelObject.PathogenDirection.OrderBy(x => x.Code, comparer))
                    {
                        LocalizationKey = "PathogenDirectionFull",
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(PathogenImpactDto):
                    return new Lookuptable<PathogenImpactDto>(project, () => project.ModelObject.PathogenImpact.OrderBy(x => x.Code, comparer))
                    {
                        LocalizationKey = "PathogenImpactFull",
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(PathogenLocationDto):
                    return new Lookuptable<PathogenLocationDto>(project, () => project.ModelObject.PathogenLocation.OrderBy(x => x.Code, comparer))
                    {
                        LocalizationKey = "PathogenLocationFull",
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                            // ImportLocation is copied too, so a matched location takes the
                            // source's setting, including no location at all.
                            target.ImportLocation = source.ImportLocation;
                        }
                    } as Lookuptable<T>;
                case nameof(PathogenTypeDto):
                    // Types match on Code, the same key the pathogen copy rule uses to find them.
                    return new Lookuptable<PathogenTypeDto>(project, () => project.ModelObject.PathogenType.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(PlantSpeciesDto):
                    // Not ordered, like pathogens. Species match on BotanicalName.
                    return new Lookuptable<PlantSpeciesDto>(project, () => project.ModelObject.PlantSpecies)
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.BotanicalName == target.BotanicalName;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.BotanicalName = source.BotanicalName;
                            target.LocalizedName = source.LocalizedName;
                            // Flags are copied as they are, so ImportData can clear a flag on a
                            // matched species, while FindOrCreate only ever sets flags on a match.
                            target.ForTree = source.ForTree;
                            target.ForTreeGroup = source.ForTreeGroup;
                            target.ForShrub = source.ForShrub;
                            target.ForShrubGroup = source.ForShrubGroup;
                            target.IsConifer = source.IsConifer;
                            target.IsFavorite = source.IsFavorite;
                        }
                    } as Lookuptable<T>;
                case nameof(PriorityDto):
                    return new Lookuptable<PriorityDto>(project, () => project.ModelObject.Priority.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                            // Priorities also carry Months, so a matched priority takes the
                            // source's months.
                            target.Months = source.Months;
                        }
                    } as Lookuptable<T>;
                case nameof(ProtectionStatusDto):
                    return new Lookuptable<ProtectionStatusDto>(project, () => project.ModelObject.ProtectionStatus.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(ReducedStabilityDto):
                    return new Lookuptable<ReducedStabilityDto>(project, () => project.ModelObject.ReducedStability.OrderBy(x => x.Code))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(RootSystemDto):
                    return new Lookuptable<RootSystemDto>(project, () => project.ModelObject.RootSystem.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(SafetyExpectationDto):
                    return new Lookuptable<SafetyExpectationDto>(project, () => project.ModelObject.SafetyExpectation.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(ShootGrowthDto):
                    return new Lookuptable<ShootGrowthDto>(project, () => project.ModelObject.ShootGrowth.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(ShootLengthDto):
                    return new Lookuptable<ShootLengthDto>(project, () => project.ModelObject.ShootLength.OrderBy(x => x.Description))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Description == target.Description;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(ShootPatternDto):
                    return new Lookuptable<ShootPatternDto>(project, () => project.ModelObject.ShootPattern.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(ShrubDamageDto):
                    return new Lookuptable<ShrubDamageDto>(project, () => project.ModelObject.ShrubDamage.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(ShrubHeightClassDto):
                    return new Lookuptable<ShrubHeightClassDto>(project, () => project.ModelObject.ShrubHeightClass.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(ShrubTypeDto):
                    return new Lookuptable<ShrubTypeDto>(project, () => project.ModelObject.ShrubType.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(StemFluxDto):
                    return new Lookuptable<StemFluxDto>(project, () => project.ModelObject.StemFlux.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(StemGrowthDto):
                    return new Lookuptable<StemGrowthDto>(project, () => project.ModelObject.StemGrowth.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(StemSpreclesDto):
                    return new Lookuptable<StemSpreclesDto>(project, () => project.ModelObject.StemSprecles.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(SurfaceSealingDto):
                    return new Lookuptable<SurfaceSealingDto>(project, () => project.ModelObject.SurfaceSealing.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(TechnologyDto):
                    // Technology codes are ordered naturally, and the grid's Code column also
                    // registers a comparer for them.
                    return new Lookuptable<TechnologyDto>(project, () => project.ModelObject.Technology.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            // Copies all ten fields, cost and usage flags included. FindOrCreate
                            // does not run this on a match; it only merges the four For flags.
                            target.Code = source.Code;
                            target.ShortDescription = source.ShortDescription;
                            target.LongDescription = source.LongDescription;
                            target.Cost = source.Cost;
                            target.ForTree = source.ForTree;
                            target.ForTreeGroup = source.ForTreeGroup;
                            target.ForShrub = source.ForShrub;
                            target.ForShrubGroup = source.ForShrubGroup;
                            target.IsFavorite = source.IsFavorite;
                            target.AutoArchive = source.AutoArchive;
                        }
                    } as Lookuptable<T>;
                case nameof(ToolAdviceDto):
                    return new Lookuptable<ToolAdviceDto>(project, () => project.ModelObject.ToolAdvice.OrderBy(x => x.Description))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Description == target.Description;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(TotalResultDto):
                    return new Lookuptable<TotalResultDto>(project, () => project.ModelObject.TotalResult.OrderBy(x => x.Code))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(TrafficFrequencyDto):
                    return new Lookuptable<TrafficFrequencyDto>(project, () => project.ModelObject.TrafficFrequency.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(TreeAssociateDto):
                    return new Lookuptable<TreeAssociateDto>(project, () => project.ModelObject.TreeAssociate.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(TreeSiteDto):
                    return new Lookuptable<TreeSiteDto>(project, () => project.ModelObject.TreeSite.OrderBy(x => x.Code, comparer))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(VigorDto):
                    return new Lookuptable<VigorDto>(project, () => project.ModelObject.Vigor.OrderBy(x => x.Code))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(VitalityDto):
                    return new Lookuptable<VitalityDto>(project, () => project.ModelObject.Vitality.OrderBy(x => x.Code))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Code == target.Code;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Code = source.Code;
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(WorkLimitationsDto):
                    return new Lookuptable<WorkLimitationsDto>(project, () => project.ModelObject.WorkLimitations.OrderBy(x => x.Description))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Description == target.Description;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Description = source.Description;
                        }
                    } as Lookuptable<T>;
                case nameof(WorkerDto):
                    // Workers match on Name and copy only the name.
                    return new Lookuptable<WorkerDto>(project, () => project.ModelObject.Worker.OrderBy(x => x.Name))
                    {
                        ImportComparer = (source, target) =>
                        {
                            return source.Name == target.Name;
                        },
                        ImportAction = (source, target) =>
                        {
                            target.Name = source.Name;
                        }
                    } as Lookuptable<T>;
                default:
                    // Any DTO type not listed above has no table here, and the exception message
                    // does not name the type.
                    throw new ArgumentException("Lookuptable for this type is not available");
            }
        }
    }
}
