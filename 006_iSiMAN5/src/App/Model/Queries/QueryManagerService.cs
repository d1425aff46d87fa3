/*
 * Builds an EasyQuery model of the inventory database from the Entity Framework context and a
 * fixed tree of entity setups, then uses that model to turn saved queries into SQL and run them.
 * The model is built lazily on first access to DbModel: tables without a setup entry are dropped,
 * every kept table gets a record-state and project filter, links are pruned, retyped or added,
 * per-depth level tables are attached, and the entity tree is rebuilt from the setup and then
 * reordered or disabled by the user's saved model settings. RunQuery loads a query from JSON and
 * builds SQL, adding a row Guid column when it can. It then asks for parameter values in a dialog
 * and executes on a background task behind a progress dialog that becomes cancellable after a
 * delay. Lookup lists for value editors are fetched once per editor id and cached, and ResetModel
 * makes the next model access rebuild from current settings.
 */
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Queries;
using iSiMAN5.Views.Global.Queries;
using Korzh.EasyQuery;
using Korzh.EasyQuery.Db;
using Korzh.EasyQuery.EntityFramework;
using log4net;
using MahApps.Metro.Controls;
using NaturalSort.Extension;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;

namespace iSiMAN5.App.Model.Queries
{
    /// <summary>
    /// One instance serves one project (or none, when Project is null); the model, the entity
    /// setup, the SQL formats and the lookup cache are all built on demand and kept for the
    /// lifetime of the instance, except the model, which ResetModel can discard.
    /// </summary>
    public class QueryManagerService
    {
        /// <summary>
        /// Culture-aware comparer with natural ordering of digit runs, so lookup values such as
        /// "Plot 2" and "Plot 10" sort as 2 before 10 instead of by character; used only when
        /// sorting lookup lists in GetEditorListData.
        /// </summary>
        private static readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();

        private readonly ILog _log;
        private readonly IDatabase _database;
        /// <summary>
        /// SQL CASE template holding a literal {expr} placeholder that CreateEntity replaces with a
        /// column's SQL expression, turning boolean values into the localized Yes/No text for
        /// display.
        /// </summary>
        private readonly string _boolCustomFunc;
        /// <summary>
        /// One shared constant-list editor with stored values "1" and "0"; it is handed to every
        /// boolean attribute, so changing its values changes them everywhere.
        /// </summary>
        private readonly EasyData.ConstListValueEditor _boolEditor;
        private readonly QueryManagerViewModel _queryManagerViewModel;
        /// <summary>
        /// CASE template mapping rating codes 0, 2, 3, 4 and 5 to the project's button labels; it
        /// is shared by every attribute built through GetRatingAttributeSetup.
        /// </summary>
        private readonly string _ratingCustomFunc;
        /// <summary>
        /// Option list for rating value editors, pairing each label text with its stored code as a
        /// string; the same object is referenced by every rating attribute setup.
        /// </summary>
        private readonly ListValueEditorOptions _ratingEditorOptions;

        /// <summary>
        /// Rows count as present only when their RecordState equals this value or is null; it is
        /// used in each table's extra condition and in the note and UDF subselects, so all of them
        /// must use the same constant.
        /// </summary>
        private const int RECORD_STATE = 0;
        /// <summary>
        /// Delay in milliseconds (Task.Delay) before the progress dialog offers a cancel button
        /// while a query runs, so the first four seconds of a run cannot be cancelled from the
        /// dialog.
        /// </summary>
        private const int QUERY_CANCEL_DELAY = 4000;

        /// <summary>
        /// Lazily built by EntitiesSetup and never reset, so the level and UDF attributes it
        /// contains reflect Project as it was on first access.
        /// </summary>
        private List<ModelEntity> _entitiesSetup;
        /// <summary>
        /// Lazily built by the DbModel property; ResetModel sets it back to null so the next access
        /// rebuilds it with the current user model settings.
        /// </summary>
        private DbModel _dbModel;
        /// <summary>
        /// Lazily built formatting settings shared by every SQL builder and by CreateEntity when it
        /// renders attribute expressions.
        /// </summary>
        private SqlFormats _queryFormats;

        /// <summary>
        /// Lookup values keyed by SQL list editor id; entries are added once and never removed, so
        /// changed database values show up only in a new service instance.
        /// </summary>
        private readonly Dictionary<string, List<ListBoxTextItem<string>>> _listDataCache = new();
        /// <summary>
        /// Column names hidden from every table in GetModel; any column whose name ends in "Guid"
        /// is hidden as well by a separate check there.
        /// </summary>
        private readonly HashSet<string> _excludedColumns = ["Guid", "RecordState", "LastChange", "BrinonorId", "ForTree", "ForTreeGroup", "ForShrub", "ForShrubGroup", "IsFavorite", "BrinonorWoId", "AutoArchive", "GroupGeometry", "GeoTags"];
        /// <summary>
        /// Columns that get a database lookup editor by default when an attribute has no override,
        /// in addition to string columns of "L_" tables.
        /// </summary>
        private readonly HashSet<string> _databaseLookupEditorColumns = ["Code", "Description", "Name", "Inspector"];
        /// <summary>
        /// Note property names that GetNoteAttributes skips, so no note attribute is offered for
        /// them.
        /// </summary>
        private readonly HashSet<string> _excludedNotes = ["InspectionDate", "Inspector", "FirstInspectionDate", "FirstInspector", "GpsLatitude", "GpsLongitude", "GpsHeight", "GroupGeometry"];
        /// <summary>
        /// Column alias of the extra row Guid column that BuildSql appends; it holds the
        /// D_InventoryItem or D_Work Guid of each result row.
        /// </summary>
        public static readonly string INVENTORY_ITEM_GUID_ALIAS = "$InventoryItemGuid$";

        /// <summary>
        /// Prepares the localized yes/no and rating helpers eagerly because GetEntitiesSetup reads
        /// _ratingEditorOptions and _ratingCustomFunc when the setup is first built; if Project is
        /// null, labels 2 to 5 fall back to the digits themselves.
        /// </summary>
        public QueryManagerService(IDatabase database, ProjectDto project, QueryManagerViewModel queryManagerViewModel)
        {
            _log = LogManager.GetLogger(GetType());
            _database = database;
            Project = project;
            _queryManagerViewModel = queryManagerViewModel;
            // The doubled braces survive interpolation as a literal {expr}; for a column
            // "D_X"."Flag" the replaced text reads (CASE "D_X"."Flag" WHEN TRUE THEN 'Yes' ELSE
            // 'No' END) with the localized words.
            _boolCustomFunc = $"(CASE {{expr}} WHEN TRUE THEN '{LocalizationHelper.GetLocalized("Yes")}' ELSE '{LocalizationHelper.GetLocalized("No")}' END)";
            // The editor id is a fresh random Guid string, so it cannot coincide with the
            // "Table.Column" ids used for the other editors.
            _boolEditor = new(Guid.NewGuid().ToString());
            // Values.Add takes the stored value first and the shown text second, so "1" is shown
            // as Yes and "0" as No.
            _boolEditor.Values.Add("1", LocalizationHelper.GetLocalized("Yes"));
            _boolEditor.Values.Add("0", LocalizationHelper.GetLocalized("No"));
            // Each tuple is (Text, Value); blank labels go through CleanRatingText so the list
            // never shows an empty entry, and there is deliberately no entry for code 1 because
            // the labels only cover 0, 2, 3, 4 and 5.
            _ratingEditorOptions = new()
            {
                Values =
                [
                    (CleanRatingText(Project?.ModelObject.ProjectSettings.EvaluateButton0Label ?? ""), 0.ToString()),
                    (CleanRatingText(Project?.ModelObject.ProjectSettings.EvaluateButton2Label ?? "2"), 2.ToString()),
                    (CleanRatingText(Project?.ModelObject.ProjectSettings.EvaluateButton3Label ?? "3"), 3.ToString()),
                    (CleanRatingText(Project?.ModelObject.ProjectSettings.EvaluateButton4Label ?? "4"), 4.ToString()),
                    (CleanRatingText(Project?.ModelObject.ProjectSettings.EvaluateButton5Label ?? "5"), 5.ToString())
                ]
            };
            // The {0} to {5} holes insert the plain numbers, producing WHEN 0 THEN 'label' and so
            // on; single quotes in labels are doubled so a label like it's stays a valid SQL
            // literal, and any other stored code falls through to CAST(expr AS TEXT), so a stored
            // 1 shows as "1".
            _ratingCustomFunc = $"(CASE {{expr}} WHEN {0} THEN '{Project?.ModelObject.ProjectSettings.EvaluateButton0Label?.Replace("'", "''")}' WHEN {2} THEN '{(Project?.ModelObject.ProjectSettings.EvaluateButton2Label ?? "2").Replace("'", "''")}' WHEN {3} THEN '{(Project?.ModelObject.ProjectSettings.EvaluateButton3Label ?? "3").Replace("'", "''")}' WHEN {4} THEN '{(Project?.ModelObject.ProjectSettings.EvaluateButton4Label ?? "4").Replace("'", "''")}' WHEN {5} THEN '{(Project?.ModelObject.ProjectSettings.EvaluateButton5Label ?? "5").Replace("'", "''")}' ELSE CAST({{expr}} AS TEXT) END)";
        }

        /// <summary>
        /// Builds the static entity setup tree on first read and returns the same list afterwards;
        /// GetModel reads it twice, once for the flattened table list and once for the entity tree.
        /// </summary>
        private List<ModelEntity> EntitiesSetup
        {
            get
            {
                if (_entitiesSetup == null)
                {
                    _entitiesSetup = GetEntitiesSetup();
                }

                return _entitiesSetup;
            }
        }

        /// <summary>
        /// First read runs GetModel, which also reads EntitiesSetup and the user's model settings;
        /// CreateDbQuery and RunQuery trigger this, so the first query in a session pays for the
        /// model build.
        /// </summary>
        private DbModel DbModel
        {
            get
            {
                if (_dbModel == null)
                {
                    _dbModel = GetModel();
                }

                return _dbModel;
            }
        }

        /// <summary>
        /// Created once with standard formats, then adjusted; BuildSql copies these settings into
        /// each builder rather than handing this object to it.
        /// </summary>
        private SqlFormats QueryFormats
        {
            get
            {
                if (_queryFormats == null)
                {
                    _queryFormats = new();
                    _queryFormats.SetDefaultFormats(FormatType.Standard);
                    // These adjust the generated SQL text: quoted column aliases, no paging
                    // clause, string constants without a Unicode prefix, joins without surrounding
                    // brackets, an alias on every column, and the right-join form turned off.
                    _queryFormats.QuoteColumnAlias = true;
                    _queryFormats.SupportPaging = false;
                    _queryFormats.PrefixUnicodeConsts = false;
                    _queryFormats.BracketJoins = false;
                    _queryFormats.UseColumnAliases = ColumnAliasesUsage.Always;
                    _queryFormats.SupportRightJoin = false;

                    // SQLite output omits schema names, which also drops the schema set on the
                    // level tables in CreateLevelTables from their SQL.
                    if (_database.Type == DatabaseType.SQLite)
                    {
                        _queryFormats.UseSchema = false;
                    }
                }

                return _queryFormats;
            }
        }

        public ProjectDto Project { get; }

        /// <summary>
        /// Creates a query bound to DbModel (building the model if needed); an empty QueryData
        /// gives an empty query, and a JSON load failure is logged and the query is still returned
        /// instead of an exception reaching the caller.
        /// </summary>
        public async Task<DbQuery> CreateDbQuery(QueryDto queryDto)
        {
            DbQuery query = new(DbModel) { UseDefaultNumericValues = true };
            // Loading and FixConditionText are guarded together, so an exception from either one
            // is only logged.
            if (!string.IsNullOrEmpty(queryDto.QueryData))
            {
                try
                {
                    await query.LoadFromJsonStringAsync(queryDto.QueryData, CancellationToken.None);
                    query.FixConditionText();
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }

            return query;
        }

        /// <summary>
        /// Returns (null, null) when the builder cannot build or no enabled column exists; RunQuery
        /// treats a null SQL as an invalid query and shows the QueryNotValid message.
        /// </summary>
        public (string Sql, QueryParamList? Params) BuildSql(DbQuery dbQuery, bool distinct = false)
        {
            SqlQueryBuilder builder = new(dbQuery);
            // Each call gets its own builder whose formats are copied from the shared
            // QueryFormats, so the distinct flag and build results never leak between calls.
            builder.Formats.CopyFrom(QueryFormats);
            builder.Extras.SelectDistinct = distinct;
            // Example: a query whose only column was switched off has zero enabled columns and
            // returns (null, null) without attempting a build.
            if (!builder.CanBuild || dbQuery.Columns.Where(x => x.IsEnabled).Count() == 0)
            {
                return (null, null);
            }

            // The first build is needed to inspect the generated FROM clause; when an extra column
            // is added below, the SQL is built a second time with it.
            builder.BuildSQL();
            string? extraSelectClause = null;

            // The Guid column is only added for project queries without DISTINCT and without
            // aggregates, because an extra per-row Guid would make every row distinct and would
            // not fit a grouped result.
            if (Project != null && !distinct && !dbQuery.Columns.HasAggregate)
            {
                string fromClause = builder.Result.FromClause;
                // D_InventoryItem wins when both tables are joined; the D_Work check requires a
                // space on each side of the quoted name, so it only matches the name as a separate
                // token in the clause.
                if (fromClause.Contains("\"D_InventoryItem\""))
                {
                    extraSelectClause = $"\"D_InventoryItem\".\"Guid\" AS \"{INVENTORY_ITEM_GUID_ALIAS}\"";
                }
                else if (fromClause.Contains(" \"D_Work\" "))
                {
                    extraSelectClause = $"\"D_Work\".\"Guid\" AS \"{INVENTORY_ITEM_GUID_ALIAS}\"";
                }
            }

            if (extraSelectClause != null)
            {
                // Rebuilds the SQL with the Guid column appended under INVENTORY_ITEM_GUID_ALIAS;
                // when no matching table was found the result of the first build is returned
                // unchanged.
                builder.BuildSQLEx(extraSelectClause);
            }

            return (builder.Result.SQL, builder.Result.Params);
        }

        /// <summary>
        /// Never throws: every path ends in a QueryResult. Flow: progress dialog, build SQL and
        /// parameter options on a background task, optional parameter dialog, then execution unless
        /// dryRun; with dryRun the SQL and parameters are prepared, success is true and data stays
        /// null.
        /// </summary>
        public async Task<QueryResult> RunQuery(QueryDto queryDto, ViewModelBase parentViewModel, bool dryRun = false)
        {
            bool success = false;
            bool canceled = false;
            DataTable? data = null;
            DbQuery? dbQuery = null;
            string? sql = null;
            // Filled on the background task below and read afterwards on the calling context,
            // after that task has been awaited.
            List<QueryParameter> parameters = [];
            ProgressDialogController pd = null;
            // Name/value pairs passed to the database call; ProjectGuid is added whenever Project
            // is set so the @ProjectGuid placeholders in each table's extra condition always have
            // a value.
            List<(string ParamName, object paramValue)> parameterValues = [];

            try
            {
                // Shown before the background work, so the first lazy model build and any
                // lookup-list loading happen while the progress dialog is visible.
                pd = await parentViewModel.ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.RunningQuery"));

                await Task.Run(async () =>
                {
                    // Two sources: raw SQL stored on the query is used as is and never prompts for
                    // parameters, while a query without SQL is rebuilt from its JSON model.
                    if (string.IsNullOrEmpty(queryDto.Sql))
                    {
                        dbQuery = await CreateDbQuery(queryDto);

                        (string Sql, QueryParamList? Params) dbQuerySql = BuildSql(dbQuery, queryDto.Distinct);
                        sql = dbQuerySql.Sql;
                        QueryParamList? dbQueryParams = dbQuerySql.Params;

                        // A null parameter list yields no iterations, so queries without
                        // parameters skip the dialog below.
                        foreach (QueryParam param in dbQueryParams ?? Enumerable.Empty<QueryParam>())
                        {
                            QueryParameter qp = new(param);

                            // Only constant-list and SQL-list editors produce options; a parameter
                            // with any other editor type or no editor keeps Options unset and is
                            // entered freely.
                            if (!string.IsNullOrEmpty(param.EditorId))
                            {
                                EasyData.ValueEditor edit = DbModel.Editors.FindById(param.EditorId);

                                if (edit is EasyData.ConstListValueEditor)
                                {
                                    // Copies the constant list into options, using the editor's
                                    // text for display and its id as the value, e.g. the yes/no
                                    // editor gives ("Yes", "1") and ("No", "0").
                                    qp.Options = (edit as EasyData.ConstListValueEditor).Values.Select(x => new ListBoxTextItem<string>() { Text = x.Text, Value = x.Id }).ToObservableCollection();
                                }
                                else if (edit is Korzh.EasyQuery.SqlListValueEditor)
                                {
                                    // SQL-list editors are resolved through the cached lookup
                                    // loader, so repeated runs do not query the same list again.
                                    List<ListBoxTextItem<string>> options = await GetEditorListData((edit as Korzh.EasyQuery.SqlListValueEditor).SQL);

                                    qp.Options = options.ToObservableCollection();
                                }
                            }

                            parameters.Add(qp);
                        }
                    }
                    else
                    {
                        sql = queryDto.Sql;
                    }

                    if (Project != null)
                    {
                        // Added on both paths so raw SQL and built SQL receive the same
                        // ProjectGuid parameter.
                        parameterValues.Add(("ProjectGuid", Project.Guid));
                    }
                });

                // A null or empty SQL skips execution, leaves success false and leads to the
                // QueryNotValid message below.
                if (!string.IsNullOrEmpty(sql))
                {
                    // The progress dialog is closed while the user enters values and a new one is
                    // opened only after OK; choosing anything else marks the run as canceled so no
                    // error message appears.
                    if (parameters.Count > 0)
                    {
                        pd.CloseDialog();
                        QueryParametersViewModel vm = new(parameters);
                        DialogResult dlgResult = await parentViewModel.ShowDialog(vm);
                        if (dlgResult.Type == DialogResultType.Ok)
                        {
                            foreach (QueryParameter param in vm.Parameters)
                            {
                                // Values are keyed by the builder's parameter id, matching the
                                // placeholders the builder wrote into the SQL.
                                parameterValues.Add(new(param.QueryParam.Id, param.Value));
                            }

                            pd = await parentViewModel.ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.RunningQuery"));
                        }
                        else
                        {
                            canceled = true;
                        }
                    }

                    if (!canceled)
                    {
                        if (!dryRun)
                        {
                            // Shared handler for the dialog's cancel and the parent window
                            // closing: it sets canceled first, so if the cancelled database call
                            // ends in an exception the catch block sees the flag and skips the
                            // error message.
                            void OnCanceled(object o, EventArgs e)
                            {
                                canceled = true;
                                _database.Queries.CancelQuery();
                            }

                            pd.Canceled += OnCanceled;

                            MetroWindow? metroWindow = null;
                            // When the parent view is a MetroWindow, closing that window also
                            // cancels the running query; the handler is detached again after the
                            // query returns.
                            if (parentViewModel is global::Caliburn.Micro.IViewAware va)
                            {
                                if (va.GetView(null) is MetroWindow window)
                                {
                                    metroWindow = window;
                                    metroWindow.Closed += OnCanceled;
                                }
                            }

                            // Fire-and-forget task that enables the cancel button after
                            // QUERY_CANCEL_DELAY; it is not awaited and runs even if the query has
                            // already finished.
                            _ = Task.Run(async () =>
                            {
                                await Task.Delay(QUERY_CANCEL_DELAY);
                                pd.SupportsCancelation = true;
                            });

                            // Executes the query on a thread-pool task so the UI keeps responding
                            // and the progress dialog stays live while waiting.
                            try
                            {
                                await Task.Run(async () =>
                                {
                                    data = await _database.Queries.QueryDataAsync(sql, parameterValues);
                                });
                            }
                            finally
                            {
                                if (metroWindow != null)
                                {
                                    metroWindow.Closed -= OnCanceled;
                                }
                            }
                        }

                        // A query that was cancelled but still returned normally ends with success
                        // false and canceled true, so no error is shown and the caller sees a
                        // cancelled result.
                        if (!canceled)
                        {
                            success = true;
                        }
                    }
                }

                // Reached on every path without an exception, including when the parameter dialog
                // was dismissed.
                pd.CloseDialog();

                // Reached, for example, when BuildSql returned null because no column was enabled:
                // nothing ran, nothing was cancelled, so the user is told the query is not valid.
                if (!success && !canceled)
                {
                    await parentViewModel.ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.QueryNotValid"));
                }
            }
            catch (Exception ex)
            {
                // After a cancellation any resulting exception is swallowed silently; otherwise it
                // is logged and its message shown, and the method still returns a result with
                // success false.
                pd?.CloseDialog();

                if (!canceled)
                {
                    _log.Error(ex);
                    await parentViewModel.ShowErrorDialog(ex.Message);
                }
            }

            // The SQL, the built query and the collected parameter values are returned even on
            // failure or cancellation, so callers can inspect or reuse them.
            return new QueryResult(success, canceled, data, dbQuery, queryDto, sql, parameterValues);
        }

        /// <summary>
        /// The id is an editor id such as "Table.Column", a UDF id or "LevelN.Name", passed
        /// straight to the database lookup together with the project Guid; the list is sorted with
        /// the natural comparer, each entry uses the same string as text and value, and the result
        /// is cached by id.
        /// </summary>
        public async Task<List<ListBoxTextItem<string>>> GetEditorListData(string id)
        {
            // A cache hit returns the same list instance every time, so callers receive shared
            // lists.
            if (_listDataCache.ContainsKey(id))
            {
                return _listDataCache[id];
            }

            List<ListBoxTextItem<string>> ret = [];

            // The database call and the sort run on a thread-pool task; the cache is updated only
            // after that task has finished.
            await Task.Run(async () =>
            {
                List<string> list = await _database.Queries.GetDatabaseItemLookupData(id, Project?.Guid);
                list.Sort(_comparer);
                foreach (string item in list)
                {
                    ret.Add(new ListBoxTextItem<string>() { Text = item, Value = item });
                }
            });

            _listDataCache.Add(id, ret);

            return ret;
        }

        /// <summary>
        /// Snapshot of the current model's top-level entities as a settings tree for the user; it
        /// reflects the order and enabled flags after the saved settings have been applied in
        /// GetModel.
        /// </summary>
        public List<ModelSettingsItem> GetModelSettings()
        {
            List<ModelSettingsItem> ret = [];
            foreach (Entity item in DbModel.EntityRoot.SubEntities)
            {
                ret.Add(GetSettings(item));
            }

            return ret;
        }

        /// <summary>
        /// Only the model is discarded; the entity setup, SQL formats and lookup cache stay, so the
        /// next DbModel access rebuilds the model with the current
        /// Program.Settings.QueryModelSettings.
        /// </summary>
        public void ResetModel()
        {
            _dbModel = null;
        }

        /// <summary>
        /// Closes the query manager dialog through its controller, then every open result and edit
        /// window of the application.
        /// </summary>
        public void CloseAllWindows()
        {
            _queryManagerViewModel.Controller.CloseDialog();

            foreach (Window window in Application.Current.Windows)
            {
                if (window is QueryResultView)
                {
                    window.Close();
                }
                else if (window is QueryEditView)
                {
                    window.Close();
                }
            }
        }

        /// <summary>
        /// Order matters: tables and links are filtered against the setup before CreateLevelTables
        /// adds the level tables, attributes are collected before the entity tree is cleared, and
        /// user settings are applied last so their order overrides the setup's Index values.
        /// </summary>
        private DbModel GetModel()
        {
            DbModel model = new DbModel();
            DbContext dbContext = _database.GetContext() as DbContext;
            // Tables, attributes, links and default entities come from the Entity Framework
            // context; everything afterwards trims or rebuilds that result.
            model.LoadFromDbContext(dbContext);

            List<ModelSettingsItem> userModelSettings = Program.Settings.QueryModelSettings;

            // Only setup entries flagged IsTableEntity are matched against database tables;
            // nesting in the setup tree does not matter because the tree is flattened first.
            List<ModelEntity> setupTables = EntitiesSetup.FlattenPreOrder(x => x.SubEntities).Where(x => x.IsTableEntity).ToList();
            List<DbEntityAttr> allAttributes = [];

            // Iterates over a copy because tables are removed from model.Tables inside the loop.
            foreach (DbTable table in model.Tables.ToList())
            {
                // Tables are matched by table name to a setup Id; a table with no setup entry is
                // removed, and its links are never examined.
                ModelEntity entitySetup = setupTables.Where(x => x.Id == table.Name).FirstOrDefault();
                if (entitySetup == null)
                {
                    model.Tables.Remove(table);

                    continue;
                }

                table.Priority = entitySetup.Priority;
                table.IsQuoted = true;

                // Example for alias D_Work with a project: ("D_Work"."RecordState" = 0 OR
                // "D_Work"."RecordState" IS NULL) AND (<project condition> = @ProjectGuid OR
                // <project condition> IS NULL), where the project condition expression comes from
                // the database object.
                string condition = $"(\"{table.Alias}\".\"RecordState\" = {RECORD_STATE} OR \"{table.Alias}\".\"RecordState\" IS NULL)";
                if (Project != null)
                {
                    var projectCondition = _database.GetProjectCondition(table.Alias);
                    condition += $" AND ({projectCondition} = @ProjectGuid OR {projectCondition} IS NULL)";
                }

                table.ExtraCondition = condition;

                // The table's links are copied, cleared and re-added one by one, so the duplicate
                // check below compares against only the links already kept.
                List<TableLink> links = table.Links.ToList();
                table.Links.Clear();

                foreach (TableLink link in links)
                {
                    // A link is kept only if an equal one (by ToString) was not already kept and
                    // its target alias and first condition's Expr2 are not in RemoveLinks; e.g.
                    // the group-species setup removes its ("L_PlantSpecies", "Guid") link.
                    if (table.Links.Count(x => x.ToString() == link.ToString()) == 0 && !entitySetup.RemoveLinks.Contains((link.Table2.Alias, link.Conditions[0].Expr2)))
                    {
                        // Links from any "L_" table to the project table are dropped.
                        if (!link.Table1.Alias.StartsWith("L_") || link.Table2.Alias != EntityNames.ENTITY_D_PROJECT)
                        {
                            // Outgoing links not joined on ProjectGuid get their type set by
                            // target: lookup tables and the work-order table become Master,
                            // D_InventoryItem becomes One, and all other targets keep the type
                            // they were loaded with.
                            if (link.Table1 == table && link.Conditions[0].Expr1 != "ProjectGuid")
                            {
                                if (link.Table2.Alias.StartsWith("L_"))
                                {
                                    link.LinkType = TableLinkType.Master;
                                }
                                else if (link.Table2.Alias == EntityNames.ENTITY_D_INVENTORY_ITEM)
                                {
                                    link.LinkType = TableLinkType.One;
                                }
                                else if (link.Table2.Alias == EntityNames.ENTITY_D_WORK_ORDER)
                                {
                                    link.LinkType = TableLinkType.Master;
                                }
                            }

                            link.QuoteFields = true; 
                            table.Links.Add(link);

                            continue;
                        }
                    }

                    // Dropped links are also removed from the model's link list, not only from the
                    // table.
                    model.Links.Remove(link);
                }

                // Example: ("Vitality", "L_Vitality", "Code") adds a Master link from this table's
                // Vitality column to L_Vitality.Code; an entry whose target table was removed or
                // never existed is skipped silently.
                foreach ((string field1, string table, string field2) item in entitySetup.AddLinks)
                {
                    Table table2 = model.Tables.Where(x => x.Alias == item.table).FirstOrDefault();
                    if (table2 != null)
                    {
                        TableLink tableLink = new TableLink()
                        {
                            Table1 = table,
                            Table2 = table2,
                            LinkType = TableLinkType.Master,
                            QuoteFields = true
                        };
                        tableLink.AddCondition(LinkCondType.Simple, item.field1, item.field2, "=");
                        model.Links.Add(tableLink);
                    }
                }
            }

            // Level tables are added after the setup match, so they are not removed even though no
            // setup entry has the table name they use.
            CreateLevelTables(model);

            // Collects the loaded attributes of all default entities, minus Guid columns and
            // excluded names, because the entity tree is cleared below and CreateEntity
            // re-attaches these same attribute objects.
            foreach (Entity entity in model.EntityRoot.SubEntities)
            {
                foreach (DbEntityAttr attribute in entity.Attributes.AsEnumerable().ToList())
                {
                    if (!attribute.Expr.EndsWith("Guid") && !_excludedColumns.Contains(attribute.Expr))
                    {
                        allAttributes.Add(attribute);
                    }
                }
            }

            // Removes these operators from the model, and removes the SQL list editors loaded from
            // the context; GetEditor and CreateEntity create their own editors instead.
            model.Operators.RemoveByIDs(model, "InSubQuery,NotInSubQuery,TimeBeforePrecise,TimeAfterPrecise,TimePeriodPrecise,MaximumOfAttr");
            model.Editors.Remove(x => x is SqlListValueEditor);

            // The default entity tree is replaced by one entity per top-level setup entry, each
            // built recursively with its saved user settings.
            model.EntityRoot.SubEntities.Clear();

            foreach (ModelEntity entitySetup in EntitiesSetup)
            {
                Entity ent = CreateEntity(model, allAttributes, entitySetup, userModelSettings?.Where(x => x.Id == entitySetup.Id)?.FirstOrDefault());

                model.EntityRoot.SubEntities.Add(ent);
            }

            // Settings are walked in reverse and each match is moved to the front, so the final
            // order equals the saved order: saved [B, A] moves A first, then B, giving B, A,
            // followed by entities with no saved entry in setup order.
            if (userModelSettings != null)
            {
                foreach (ModelSettingsItem item in userModelSettings.AsEnumerable().Reverse().ToList())
                {
                    Entity entity = model.EntityRoot.SubEntities.Where(x => x.Id == item.Id).FirstOrDefault();
                    if (entity != null)
                    {
                        // Disabling hides the entity from conditions, result columns and sorting;
                        // it stays in the model so saved queries still resolve.
                        if (!item.IsEnabled)
                        {
                            entity.UseInConditions = false;
                            entity.UseInResult = false;
                            entity.UseInSorting = false;
                        }

                        model.EntityRoot.SubEntities.Remove(entity);
                        model.EntityRoot.SubEntities.Insert(0, entity);
                    }
                }
            }

            return model;
        }

        /// <summary>
        /// Recursive: builds one entity from its setup, with table attributes (only when
        /// IsTableEntity), extra attributes and sub-entities, then orders sub-entities and
        /// attributes by name, setup Index and finally the user's saved settings.
        /// </summary>
        private Entity CreateEntity(DbModel model, List<DbEntityAttr> allAttributes, ModelEntity entitySetup, ModelSettingsItem modelSettings)
        {
            Entity entity = model.CreateEntity();
            entity.Id = entitySetup.Id;
            entity.Name = entitySetup.Title;

            if (entitySetup.IsTableEntity)
            {
                // Picks attributes whose first table alias equals the setup Id and renames each to
                // "EntityId.Column", e.g. D_InventoryItem.Height.
                foreach (DbEntityAttr attribute in allAttributes.Where(x => x.Tables.First().Alias == entitySetup.Id))
                {
                    attribute.Id = $"{entitySetup.Id}.{attribute.Expr}";
                    ModelAttribute attributeSetup = entitySetup.AttributeOverrides.Where(x => x.Id == attribute.Expr).FirstOrDefault();

                    // Skips an attribute already added under the same id, so a column appears once
                    // per entity.
                    if (entity.FindAttributeById(attribute.Id) != null)
                    {
                        continue;
                    }

                    // Exclude in an override removes the column entirely, e.g. Code in the rating
                    // lookup tables.
                    if (attributeSetup?.Exclude == true)
                    {
                        continue;
                    }

                    if (attributeSetup == null)
                    {
                        attribute.Caption = LocalizationHelper.GetLocalized(attribute.Expr, true);
                    }
                    else
                    {
                        // An override without a Title falls back to the same localized column
                        // caption used when there is no override.
                        attribute.Caption = attributeSetup.Title ?? LocalizationHelper.GetLocalized(attribute.Expr, true);
                    }

                    // Every column accepts null checks and is treated as nullable and quoted,
                    // whatever the database reports.
                    attribute.Operations.AddByIDs(model, "IsNull,IsNotNull");
                    attribute.IsNullable = true;
                    attribute.IsQuoted = true;
                    attribute.DefaultEditor = GetEditor(attribute, attributeSetup);

                    // Boolean columns are shown through the yes/no CASE and typed as String, with
                    // operators limited to equality, lists and null checks; the CASE is later
                    // split into a virtual twin below.
                    if (attribute.DataType == EasyData.DataType.Bool)
                    {
                        attribute.CustomFunc = _boolCustomFunc;
                        attribute.DataType = EasyData.DataType.String;
                        attribute.Operations.Clear();
                        attribute.Operations.AddByIDs(model, "Equal,NotEqual,InList,NotInList,IsNull,IsNotNull");
                    }

                    // Override values are applied after the boolean handling, so an override's
                    // CustomFunc or DataType replaces the boolean defaults.
                    if (attributeSetup != null)
                    {
                        if (!string.IsNullOrEmpty(attributeSetup.ExcludedOperators))
                        {
                            attribute.Operations.RemoveByIDs(model, attributeSetup.ExcludedOperators);
                        }

                        if (!string.IsNullOrEmpty(attributeSetup.CustomFunc))
                        {
                            attribute.CustomFunc = attributeSetup.CustomFunc;
                        }

                        // A DataType override changes how EasyQuery treats the column, e.g. the
                        // numeric Type and rating columns are handled as String so their CASE
                        // output fits.
                        if (attributeSetup.DataType != null)
                        {
                            attribute.DataType = (EasyData.DataType)attributeSetup.DataType;
                        }
                    }

                    // A custom function splits the column in two: the raw attribute stays for
                    // conditions with its editor and real values, and an "_virtual" twin carrying
                    // the CASE expression is used for results and sorting; each points to the
                    // other through LookupAttr.
                    if (!string.IsNullOrEmpty(attribute.CustomFunc))
                    {
                        // Example: the Type template with {expr} replaced by the quoted
                        // D_InventoryItem.Type expression yields a CASE that prints the localized
                        // Tree, TreeGroup, Shrub or ShrubGroup text.
                        string exprRaw = attribute.CustomFunc.Replace("{expr}", attribute.GetSqlExprWithoutCustomFunc(QueryFormats));
                        DbEntityAttr exprAttribute = model.CreateEntityAttr(new DbEntityAttrDescriptor(entity, EasyData.EntityAttrKind.Virtual, exprRaw, tables: attribute.Tables.FirstOrDefault())
                        {
                            Caption = attribute.Caption,
                            DataType = attribute.DataType,
                            Tables = attribute.Tables.ToList()
                        });

                        exprAttribute.Id = $"{attribute.Id}_virtual";
                        exprAttribute.IsQuoted = attribute.IsQuoted;
                        exprAttribute.IsNullable = attribute.IsNullable;
                        exprAttribute.Operations.CopyFrom(attribute.Operations);
                        exprAttribute.DefaultEditor = attribute.DefaultEditor;
                        // The twin is never offered in conditions, so filters always compare the
                        // stored codes through the raw attribute's editor.
                        exprAttribute.UseInConditions = false;
                        exprAttribute.LookupAttr = attribute;

                        attribute.UseInResult = false;
                        attribute.UseInSorting = false;
                        // Clearing the function on the raw attribute makes its SQL the plain
                        // column again, so comparisons use stored values.
                        attribute.CustomFunc = null;
                        attribute.LookupAttr = exprAttribute;

                        entity.Attributes.Add(attribute);
                        entity.Attributes.Add(exprAttribute);
                    }
                    else
                    {
                        entity.Attributes.Add(attribute);
                    }
                }
            }

            // Extra attributes are created only when every listed table is in the model; e.g. a
            // level attribute needs both "LevelN" and D_InventoryItem, so it is skipped when that
            // level table was not created.
            foreach (ExtraAttribute extraAttribute in entitySetup.ExtraAttributes)
            {
                // Tables are kept in the order they are listed, so the first listed table becomes
                // the attribute's main table.
                List<Table> tables = model.Tables.Where(x => extraAttribute.Tables.Contains(x.Alias)).OrderBy(x => extraAttribute.Tables.IndexOf(x.Alias)).ToList();

                if (tables.Count == extraAttribute.Tables.Count)
                {
                    DbEntityAttr attribute = model.CreateEntityAttr(new DbEntityAttrDescriptor(entity, extraAttribute.IsVirtual ? EasyData.EntityAttrKind.Virtual : EasyData.EntityAttrKind.Data, extraAttribute.Expression, tables: tables.FirstOrDefault())
                    {
                        Caption = extraAttribute.Title,
                        DataType = extraAttribute.DataType.GetValueOrDefault(),
                        Tables = tables
                    });

                    attribute.Id = extraAttribute.Id;
                    attribute.IsQuoted = true;

                    if (!string.IsNullOrEmpty(extraAttribute.Operators))
                    {
                        attribute.Operations.AddByIDs(model, extraAttribute.Operators);
                    }

                    // The SqlListId becomes the editor id, which GetEditorListData later passes to
                    // the database lookup.
                    if (!string.IsNullOrEmpty(extraAttribute.SqlListId))
                    {
                        attribute.DefaultEditor = new SqlListValueEditor(extraAttribute.SqlListId, extraAttribute.SqlListId);
                    }

                    // Unlike table columns, boolean extra attributes get the CASE written straight
                    // into their expression, with no virtual twin, and use the shared yes/no
                    // editor with equality and list operators only.
                    if (attribute.DataType == EasyData.DataType.Bool)
                    {
                        attribute.Expr = _boolCustomFunc.Replace("{expr}", attribute.Expr);
                        attribute.DataType = EasyData.DataType.String;
                        attribute.DefaultEditor = _boolEditor;
                        attribute.Operations.Clear();
                        attribute.Operations.AddByIDs(model, "Equal,NotEqual,InList,NotInList");
                    }

                    entity.Attributes.Add(attribute);
                }
            }

            // Sub-entities are built in setup order; the notes entity sits after the lookup-tables
            // entity in the setup, so those lookup sub-entities already exist on this entity when
            // GetNoteAttributes scans them, and the result is stored on the setup object before
            // recursing.
            foreach (ModelEntity subEntity in entitySetup.SubEntities)
            {
                if (subEntity.Id == ExtraAttributeNames.Notes.ENTITY_NAME)
                {
                    subEntity.ExtraAttributes = GetNoteAttributes(entity);
                }

                Entity ent = CreateEntity(model, allAttributes, subEntity, modelSettings?.ChildItems?.Where(x => x.Id == subEntity.Id)?.FirstOrDefault());

                entity.SubEntities.Add(ent);
            }

            // Sub-entities are sorted by name first; entries with an Index are then moved to their
            // fixed positions.
            entity.SubEntities.SortByName();

            if (entitySetup.SortAttributesByCaption)
            {
                entity.Attributes.SortByCaption();
            }

            // Indexed entries are placed in ascending Index order so later inserts do not shift
            // earlier ones; e.g. Technology at 0 then Priority at 1 under the tree work entity.
            foreach (ModelEntity item in entitySetup.SubEntities.Where(x => x.Index != null).OrderBy(x => x.Index.Value))
            {
                Entity ent = entity.SubEntities.FirstOrDefault(x => x.Id == item.Id);
                if (ent != null)
                {
                    entity.SubEntities.Remove(ent);
                    entity.SubEntities.Insert(item.Index.Value, ent);
                }
            }

            // Attribute overrides and extra attributes with an Index are merged and placed by
            // ascending Index; ids match either as given or prefixed with the entity id, e.g.
            // Number at 0, Tag at 1, Height at 2, StemCirc1 at 6.
            foreach (AttributeBase item in entitySetup.AttributeOverrides.Where(x => x.Index != null).Cast<AttributeBase>().Union(entitySetup.ExtraAttributes.Where(x => x.Index != null)).OrderBy(x => x.Index.Value))
            {
                EntityAttr attribute = entity.Attributes.FirstOrDefault(x => x.Id == item.Id || x.Id == $"{entitySetup.Id}.{item.Id}");
                if (attribute != null)
                {
                    entity.Attributes.Remove(attribute);
                    entity.Attributes.Insert(item.Index.Value, attribute);
                }
            }

            // Child settings are applied like the top level in GetModel: reverse walk, move to
            // front, disable if switched off; a child id that matches no sub-entity is treated as
            // an attribute id.
            if (modelSettings != null)
            {
                foreach (ModelSettingsItem item in modelSettings.ChildItems.Reverse())
                {
                    Entity ent = entity.SubEntities.Where(x => x.Id == item.Id).FirstOrDefault();
                    if (ent != null)
                    {
                        if (!item.IsEnabled)
                        {
                            ent.UseInConditions = false;
                            ent.UseInResult = false;
                            ent.UseInSorting = false;
                        }

                        entity.SubEntities.Remove(ent);
                        entity.SubEntities.Insert(0, ent);
                    }
                    else
                    {
                        // The raw attribute and its "_virtual" twin are matched together, so
                        // disabling or moving the saved id affects both.
                        List<EntityAttr> atts = entity.Attributes.Where(x => x.Id == item.Id || x.Id == item.Id + "_virtual").ToList();

                        foreach (EntityAttr att in atts)
                        {
                            if (!item.IsEnabled)
                            {
                                att.UseInConditions = false;
                                att.UseInResult = false;
                                att.UseInSorting = false;
                            }

                            entity.Attributes.Remove(att);
                            entity.Attributes.Insert(0, att);
                        }
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Picks a value editor by the editor id "TableAlias.Column": an override with listed
        /// values gives a constant list, an override with DatabaseLookup gives a SQL list; without
        /// an override, string columns of "L_" tables and the named lookup columns get a SQL list
        /// and booleans the shared yes/no editor; anything else returns null.
        /// </summary>
        private EasyData.ValueEditor GetEditor(DbEntityAttr attribute, ModelAttribute attributeSetup)
        {
            string tableAlias = attribute.Tables.First().Alias;
            string attributeExpr = attribute.Expr;
            string editorId = $"{tableAlias}.{attributeExpr}";

            if (attributeSetup != null)
            {
                if (attributeSetup.ListValueEditorOptions != null)
                {
                    if (attributeSetup.ListValueEditorOptions.Values != null)
                    {
                        // The constant list uses the override options' Id as its editor id and
                        // stores each tuple's Value as the stored value and Text as its display.
                        EasyData.ConstListValueEditor listEditor = new EasyData.ConstListValueEditor(attributeSetup.ListValueEditorOptions.Id);

                        foreach ((string Text, string Value) value in attributeSetup.ListValueEditorOptions.Values)
                        {
                            listEditor.Values.Add(value.Value, value.Text);
                        }

                        return listEditor;
                    }
                    else if (attributeSetup.ListValueEditorOptions.DatabaseLookup)
                    {
                        return new SqlListValueEditor(editorId, editorId);
                    }
                }
            }
            else
            {
                if ((tableAlias.StartsWith("L_") && attribute.DataType == EasyData.DataType.String) || _databaseLookupEditorColumns.Contains(attributeExpr))
                {
                    return new SqlListValueEditor(editorId, editorId);
                }
                else if (attribute.DataType == EasyData.DataType.Bool)
                {
                    return _boolEditor;
                }
            }

            return null;
        }

        /// <summary>
        /// Static description of the entity tree: each entry's Id is a table name or a grouping
        /// name, Priority is copied onto the matching table, Index fixes the position among
        /// siblings, and overrides, extra attributes and link changes feed GetModel and
        /// CreateEntity; level and UDF attributes are computed from Project when this runs.
        /// </summary>
        private List<ModelEntity> GetEntitiesSetup()
        {
            List<ModelEntity> ret =
            [
                new ModelEntity(EntityNames.ENTITY_D_PROJECT, null)
                {
                    // Copied onto the matching DbTable's Priority in GetModel; only table entities
                    // use it.
                    Priority = 50,
                    Index = 0,
                    AttributeOverrides =
                    [
                        new ModelAttribute("TableComments", null, null)
                        {
                            Exclude = true
                        },
                        new ModelAttribute("LastOpenedDate", null, null)
                        {
                            Exclude = true
                        }
                    ]
                },
                new ModelEntity(EntityNames.ENTITY_LEVELS, null)
                {
                    Index = 1,
                    ExtraAttributes = GetLevelAttributes(),
                    SortAttributesByCaption = false
                },
                new ModelEntity(EntityNames.ENTITY_INVENTORY_ITEM, null)
                {
                    Index = 2,
                    SubEntities = [
                        new ModelEntity(EntityNames.ENTITY_D_INVENTORY_ITEM, "InventoryItemData")
                        {
                            // Highest priority in the setup, given to the main inventory item
                            // table.
                            Priority = 1000,
                            Index = 0,
                            AttributeOverrides =
                            [
                                new ModelAttribute("Number", null, null)
                                {
                                    // Index values fix attribute positions inside the entity;
                                    // attributes without an Index keep their sorted position among
                                    // the rest.
                                    Index = 0
                                },
                                new ModelAttribute("Tag", null, null)
                                {
                                    Index = 1
                                },
                                new ModelAttribute("Height", null, null)
                                {
                                    Index = 2
                                },
                                new ModelAttribute("CrownDiam", "CrownDiam", "")
                                {
                                    Index = 9
                                },
                                new ModelAttribute("CrownDiam1", "CrownDiam", "1"),
                                new ModelAttribute("CrownDiam2", "CrownDiam", "2"),
                                new ModelAttribute("CrownDiam3", "CrownDiam", "3"),
                                new ModelAttribute("CrownDiam4", "CrownDiam", "4"),
                                new ModelAttribute("StemDiam1", "StemDiam", "1")
                                {
                                    Index = 3
                                },
                                new ModelAttribute("StemDiam2", "StemDiam", "2")
                                {
                                    Index = 4
                                },
                                new ModelAttribute("StemDiam3", "StemDiam", "3")
                                {
                                    Index = 5
                                },
                                new ModelAttribute("Type", "InventoryItemType", null)
                                {
                                    ListValueEditorOptions = new()
                                    {
                                        Values =
                                        [
                                            (LocalizationHelper.GetLocalized("Tree"), ((int)iSiMAN5.Data.Models.InventoryItemTypes.Tree).ToString()),
                                            (LocalizationHelper.GetLocalized("TreeGroup"), ((int)iSiMAN5.Data.Models.InventoryItemTypes.TreeGroup).ToString()),
                                            (LocalizationHelper.GetLocalized("Shrub"), ((int)iSiMAN5.Data.Models.InventoryItemTypes.Shrub).ToString()),
                                            (LocalizationHelper.GetLocalized("ShrubGroup"), ((int)iSiMAN5.Data.Models.InventoryItemTypes.ShrubGroup).ToString())
                                        ]
                                    },
                                    ExcludedOperators = "Between,LessThan,LessOrEqual,GreaterThan,GreaterOrEqual,NotBetween,IsNull,IsNotNull",
                                    DataType = EasyData.DataType.String,
                                    CustomFunc = $"(CASE {{expr}} WHEN {(int)iSiMAN5.Data.Models.InventoryItemTypes.Tree} THEN '{LocalizationHelper.GetLocalized("Tree")}' WHEN {(int)iSiMAN5.Data.Models.InventoryItemTypes.TreeGroup} THEN '{LocalizationHelper.GetLocalized("TreeGroup")}' WHEN {(int)iSiMAN5.Data.Models.InventoryItemTypes.Shrub} THEN '{LocalizationHelper.GetLocalized("Shrub")}' WHEN {(int)iSiMAN5.Data.Models.InventoryItemTypes.ShrubGroup} THEN '{LocalizationHelper.GetLocalized("ShrubGroup")}' ELSE CAST({{expr}} AS TEXT) END)",
                                    Index = 14
                                },
                                new ModelAttribute("CrownBase", null, null)
                                {
                                    Index = 10
                                },
                                GetRatingAttributeSetup("Codominants"),
                                GetRatingAttributeSetup("DamageDegree", 12),
                                GetRatingAttributeSetup("Deadwood"),
                                GetRatingAttributeSetup("EcoValue"),
                                GetRatingAttributeSetup("ReducedStability"),
                                GetRatingAttributeSetup("TotalResult", 13),
                                GetRatingAttributeSetup("Vigor"),
                                GetRatingAttributeSetup("Vitality", 11),
                                GetRatingAttributeSetup("CrownBarkDamage"),
                                GetRatingAttributeSetup("CrownCracks"),
                                GetRatingAttributeSetup("CrownDecay"),
                                GetRatingAttributeSetup("CrownGrowthDeficits"),
                                GetRatingAttributeSetup("CrownWounds"),
                                GetRatingAttributeSetup("CrownbaseBarkDamage"),
                                GetRatingAttributeSetup("CrownbaseCracks"),
                                GetRatingAttributeSetup("CrownbaseDecay"),
                                GetRatingAttributeSetup("CrownbaseGrowthDeficits"),
                                GetRatingAttributeSetup("CrownbaseWounds"),
                                GetRatingAttributeSetup("StemBarkDamage"),
                                GetRatingAttributeSetup("StemCracks"),
                                GetRatingAttributeSetup("StemDecay"),
                                GetRatingAttributeSetup("StemGrowthDeficits"),
                                GetRatingAttributeSetup("StemWounds"),
                                GetRatingAttributeSetup("RootBarkDamage"),
                                GetRatingAttributeSetup("RootCracks"),
                                GetRatingAttributeSetup("RootDecay"),
                                GetRatingAttributeSetup("RootGrowthDeficits"),
                                GetRatingAttributeSetup("RootWounds")
                            ],
                            AddLinks =
                            [
                                ("Vitality", "L_Vitality", "Code"),
                                ("Deadwood", "L_Deadwood", "Code"),
                                ("Codominants", "L_Codominants", "Code"),
                                ("DamageDegree", "L_DamageDegree", "Code"),
                                ("TotalResult", "L_TotalResult", "Code"),
                                ("Vigor", "L_Vigor", "Code"),
                                ("EcoValue", "L_EcoValue", "Code"),
                                ("ReducedStability", "L_ReducedStability", "Code")
                            ],
                            ExtraAttributes =
                            [
                                new ExtraAttribute("D_InventoryItem.StemCirc1", "StemCircumference", "1")
                                {
                                    // Stem circumference is derived as round(diameter × π); a
                                    // StemDiam1 of 30 gives round(94.247…) = 94, typed as Currency
                                    // so numeric operators apply.
                                    DataType = EasyData.DataType.Currency,
                                    Tables = ["D_InventoryItem"],
                                    Operators = "Equal,Between,LessThan,LessOrEqual,GreaterThan,GreaterOrEqual,InList,NotEqual,NotBetween,NotInList,IsNull,IsNotNull",
                                    Expression = "(round(\"D_InventoryItem\".\"StemDiam1\" * PI()))",
                                    Index = 6
                                },
                                new ExtraAttribute("D_InventoryItem.StemCirc2", "StemCircumference", "2")
                                {
                                    DataType = EasyData.DataType.Currency,
                                    Tables = ["D_InventoryItem"],
                                    Operators = "Equal,Between,LessThan,LessOrEqual,GreaterThan,GreaterOrEqual,InList,NotEqual,NotBetween,NotInList,IsNull,IsNotNull",
                                    Expression = "(round(\"D_InventoryItem\".\"StemDiam2\" * PI()))",
                                    Index = 7
                                },
                                new ExtraAttribute("D_InventoryItem.StemCirc3", "StemCircumference", "3")
                                {
                                    DataType = EasyData.DataType.Currency,
                                    Tables = ["D_InventoryItem"],
                                    Operators = "Equal,Between,LessThan,LessOrEqual,GreaterThan,GreaterOrEqual,InList,NotEqual,NotBetween,NotInList,IsNull,IsNotNull",
                                    Expression = "(round(\"D_InventoryItem\".\"StemDiam3\" * PI()))",
                                    Index = 8
                                }
                            ]
                        },
                        new ModelEntity(EntityNames.ENTITY_INVENTORY_ITEM_LOOKUPTABLES, "Lookuptables")
                        {
                            Index = 1,
                            SubEntities = [
                                new ModelEntity("L_AbioticDamage", null),
                                new ModelEntity("L_AgeClass", null),
                                new ModelEntity("L_AmenityValue", null),
                                new ModelEntity("L_Bark", null),
                                new ModelEntity("L_BioticDamage", null),
                                new ModelEntity("L_Branches", null),
                                new ModelEntity("L_BudQuantity", null),
                                new ModelEntity("L_Codominants", null)
                                {
                                    AttributeOverrides =
                                    [
                                        new ModelAttribute("Code", null, null)
                                        {
                                            // Hides Code in this lookup table; the inventory
                                            // item's rating column joins to it through the Code
                                            // link added in AddLinks and already shows the label
                                            // through the rating CASE.
                                            Exclude = true
                                        }
                                    ]
                                },
                                new ModelEntity("L_CodominantsDescription", null),
                                new ModelEntity("L_Compaction", null),
                                new ModelEntity("L_CrownLevel", null),
                                new ModelEntity("L_CrownSector", null),
                                new ModelEntity("L_CrownShape", null),
                                new ModelEntity("L_DamageDegree", null)
                                {
                                    AttributeOverrides =
                                    [
                                        new ModelAttribute("Code", null, null)
                                        {
                                            Exclude = true
                                        }
                                    ]
                                },
                                new ModelEntity("L_Deadwood", null)
                                {
                                    AttributeOverrides =
                                    [
                                        new ModelAttribute("Code", null, null)
                                        {
                                            Exclude = true
                                        }
                                    ]
                                },
                                new ModelEntity("L_Defoliation", null),
                                new ModelEntity("L_EcoValue", null)
                                {
                                    AttributeOverrides =
                                    [
                                        new ModelAttribute("Code", null, null)
                                        {
                                            Exclude = true
                                        }
                                    ]
                                },
                                new ModelEntity("L_GroupType", null),
                                new ModelEntity("L_Habitat", null),
                                new ModelEntity("L_HabitatValue", null),
                                new ModelEntity("L_HealthHazard", null),
                                new ModelEntity("L_HistoricalValue", null),
                                new ModelEntity("L_InspectionCycle", null),
                                new ModelEntity("L_Location", null),
                                new ModelEntity("L_Longevity", null),
                                new ModelEntity("L_Neighborhood", null),
                                new ModelEntity("L_Owner", null),
                                new ModelEntity("L_PlantSpecies", null)
                                {
                                    AttributeOverrides =
                                    [
                                        new ModelAttribute("LocalizedName", "PlantSpeciesName", null)
                                    ],
                                    Index = 0
                                },
                                new ModelEntity("L_ProtectionStatus", null),
                                new ModelEntity("L_ReducedStability", null)
                                {
                                    AttributeOverrides =
                                    [
                                        new ModelAttribute("Code", null, null)
                                        {
                                            Exclude = true
                                        }
                                    ]
                                },
                                new ModelEntity("L_RootSystem", null),
                                new ModelEntity("L_SafetyExpectation", null),
                                new ModelEntity("L_ShootGrowth", null),
                                new ModelEntity("L_ShootLength", null),
                                new ModelEntity("L_ShootPattern", null),
                                new ModelEntity("L_ShrubDamage", null),
                                new ModelEntity("L_ShrubHeightClass", null),
                                new ModelEntity("L_ShrubType", null),
                                new ModelEntity("L_StemFlux", null),
                                new ModelEntity("L_StemGrowth", null),
                                new ModelEntity("L_StemSprecles", null),
                                new ModelEntity("L_SurfaceSealing", null),
                                new ModelEntity("L_TotalResult", null)
                                {
                                    AttributeOverrides =
                                    [
                                        new ModelAttribute("Code", null, null)
                                        {
                                            Exclude = true
                                        }
                                    ]
                                },
                                new ModelEntity("L_TrafficFrequency", null),
                                new ModelEntity("L_TreeAssociate", null),
                                new ModelEntity("L_TreeSite", null),
                                new ModelEntity("L_Vigor", null)
                                {
                                    AttributeOverrides =
                                    [
                                        new ModelAttribute("Code", null, null)
                                        {
                                            Exclude = true
                                        }
                                    ]
                                },
                                new ModelEntity("L_Vitality", null)
                                {
                                    AttributeOverrides =
                                    [
                                        new ModelAttribute("Code", null, null)
                                        {
                                            Exclude = true
                                        }
                                    ]
                                },
                                new ModelEntity(EntityNames.ENTITY_D_INVENTORY_ITEM_GROUP_SPECIES, null)
                                {
                                    Index = 1,
                                    RemoveLinks = [
                                        ("L_PlantSpecies", "Guid")
                                        ],
                                    ExtraAttributes = [
                                        new ExtraAttribute($"{EntityNames.ENTITY_D_INVENTORY_ITEM_GROUP_SPECIES}.BotanicalName", "BotanicalName", null)
                                        {
                                            // BotanicalName is read through a correlated subselect
                                            // on PlantSpeciesGuid because the direct link to
                                            // L_PlantSpecies on Guid is removed above.
                                            DataType = EasyData.DataType.String,
                                            Tables = [EntityNames.ENTITY_D_INVENTORY_ITEM_GROUP_SPECIES],
                                            Operators = "StartsWith,Contains,Equal,InList,NotStartsWith,NotContains,NotEqual,NotInList,IsNull,IsNotNull",
                                            Expression = "(SELECT \"BotanicalName\" FROM \"L_PlantSpecies\" WHERE \"D_InventoryItemGroupSpecies\".\"PlantSpeciesGuid\"=\"Guid\")",
                                            SqlListId = "L_PlantSpecies.BotanicalName"
                                        },
                                        new ExtraAttribute($"{EntityNames.ENTITY_D_INVENTORY_ITEM_GROUP_SPECIES}.LocalizedName", "PlantSpeciesName", null)
                                        {
                                            DataType = EasyData.DataType.String,
                                            Tables = [EntityNames.ENTITY_D_INVENTORY_ITEM_GROUP_SPECIES],
                                            Operators = "StartsWith,Contains,Equal,InList,NotStartsWith,NotContains,NotEqual,NotInList,IsNull,IsNotNull",
                                            Expression = "(SELECT \"LocalizedName\" FROM \"L_PlantSpecies\" WHERE \"D_InventoryItemGroupSpecies\".\"PlantSpeciesGuid\"=\"Guid\")",
                                            SqlListId = "L_PlantSpecies.LocalizedName"
                                        },
                                        new ExtraAttribute($"{EntityNames.ENTITY_D_INVENTORY_ITEM_GROUP_SPECIES}.IsConifer", "IsConifer", null)
                                        {
                                            DataType = EasyData.DataType.Bool,
                                            Tables = [EntityNames.ENTITY_D_INVENTORY_ITEM_GROUP_SPECIES],
                                            Expression = "(SELECT \"IsConifer\" FROM \"L_PlantSpecies\" WHERE \"D_InventoryItemGroupSpecies\".\"PlantSpeciesGuid\"=\"Guid\")"
                                        }
                                    ]
                                }
                            ]
                        },
                        new ModelEntity(EntityNames.ENTITY_D_TREE_PATHOGEN, null)
                        {
                            Priority = 200,
                            Index = 3,
                            SubEntities = [
                                new ModelEntity("L_Pathogen", null)
                                {
                                    // Pathogen types are nested under the pathogen lookup, with
                                    // their own table priority.
                                    SubEntities = [
                                            new ModelEntity("L_PathogenType", null)
                                            {
                                                // Priority used for the pathogen type table when
                                                // joins are chosen.
                                                Priority = 90
                                            }],
                                    AttributeOverrides =
                                    [
                                        new ModelAttribute("LocalizedName", "PathogenName", null)
                                    ]
                                },
                                new ModelEntity("L_PathogenDirection", null),
                                new ModelEntity("L_PathogenImpact", null),
                                new ModelEntity("L_PathogenLocation", null)
                                {
                                    AttributeOverrides =
                                    [
                                        new ModelAttribute("ImportLocation", null, null)
                                        {
                                            // ImportLocation is hidden from the pathogen location
                                            // lookup.
                                            Exclude = true
                                        }
                                    ]
                                }
                            ],
                            AttributeOverrides =
                            [
                                new ModelAttribute("Attachment", null, null)
                                {
                                    // Attachment data and the row index of pathogens are hidden
                                    // from queries.
                                    Exclude = true
                                },
                                new ModelAttribute("AttachmentName", null, null)
                                {
                                    Exclude = true
                                },
                                new ModelAttribute("Index", null, null)
                                {
                                    Exclude = true
                                }
                            ]
                        },
                        new ModelEntity(EntityNames.ENTITY_UDF, null)
                        {
                            Index = 4,
                            ExtraAttributes = GetUdfAttributes()
                        },
                        new ModelEntity(EntityNames.ENTITY_D_WORK, EntityNames.ENTITY_TREE_WORK)
                        {
                            Priority = 300,
                            Index = 2,
                            SubEntities = [
                                new ModelEntity("L_Access", null),
                                new ModelEntity("L_Execution", null),
                                new ModelEntity("L_Priority", null)
                                {
                                    Index = 1
                                },
                                new ModelEntity("L_Technology", null) {
                                    Index = 0
                                },
                                new ModelEntity("L_ToolAdvice", null),
                                new ModelEntity("L_WorkLimitations", null),
                            ],
                            AttributeOverrides =
                            [
                                new ModelAttribute("Quantity", null, null)
                                {
                                    // Quantity, ordered date and done date are placed first among
                                    // tree work attributes.
                                    Index = 0
                                },
                                new ModelAttribute("CreatedDate", "OrderedDate", null)
                                {
                                    Index = 1
                                },
                                new ModelAttribute("DoneDate", null, null)
                                {
                                    Index = 2
                                }
                            ],
                            AddLinks =
                            [
                                ("Worker", "L_Worker", "Name")
                            ]
                        },
                        new ModelEntity(ExtraAttributeNames.Notes.ENTITY_NAME, null)
                        {
                            Index = 5,
                        }
                    ]
                },
                new ModelEntity(EntityNames.ENTITY_D_WORK_ORDER, null)
                {
                    Priority = 200,
                    Index = 3,
                    SubEntities = [
                        new ModelEntity("L_Contractor", null)
                        {
                            // Contractors are reachable from work orders, with CnCode hidden.
                            AttributeOverrides =
                            [
                                new ModelAttribute("CnCode", null, null)
                                {
                                    // CnCode never appears as a contractor attribute.
                                    Exclude = true
                                }
                            ]
                        }
                    ],
                    AttributeOverrides =
                    [
                        new ModelAttribute("Locked", null, null)
                        {
                            // Locked is hidden; the cost and invoice columns below only get new
                            // captions.
                            Exclude = true
                        },
                        new ModelAttribute("CostBrutto", "InvoiceTotal", null),
                        new ModelAttribute("CostNetto", "Costs", null),
                        new ModelAttribute("CostVat", "VAT", null),
                        new ModelAttribute("InvoiceNumber", "InvoiceNr", null),
                        new ModelAttribute("Author", null, null)
                        {
                            ListValueEditorOptions = new()
                            {
                                DatabaseLookup = true
                            }
                        },
                        new ModelAttribute("Number", null, null)
                        {
                            ListValueEditorOptions = new()
                            {
                                DatabaseLookup = true
                            }
                        }
                    ],
                    RemoveLinks = [
                        ("D_Project", "Guid")
                        ]
                }
            ];

            // Returned list is cached by EntitiesSetup and mutated later when the notes entity
            // receives its attributes.
            return ret;
        }

        /// <summary>
        /// Every rating attribute shares the same options object and CASE template, is typed String
        /// so the label output fits, and may get a fixed Index such as 11 for Vitality.
        /// </summary>
        private ModelAttribute GetRatingAttributeSetup(string id, int? index = null)
        {
            return new ModelAttribute(id, null, null)
            {
                ListValueEditorOptions = _ratingEditorOptions,
                CustomFunc = _ratingCustomFunc,
                DataType = EasyData.DataType.String,
                Index = index
            };
        }

        /// <summary>
        /// Blank or whitespace labels become the localized "Empty" text, so a rating option always
        /// has visible text.
        /// </summary>
        private string CleanRatingText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return LocalizationHelper.GetLocalized("Empty");
            }

            return text;
        }

        /// <summary>
        /// Produces one string attribute per note property: captions come from the given entity's
        /// attributes plus three fixed entries and the lookup tables, excluded names are skipped,
        /// and each attribute reads the matching note through a subselect on InventoryItemGuid and
        /// PropertyName.
        /// </summary>
        private List<ExtraAttribute> GetNoteAttributes(Entity inventoryItemEntity)
        {
            List<ExtraAttribute> ret = [];
            // Lower-cased so titles read like "Height note", with the caption followed by the
            // localized word.
            string note = LocalizationHelper.GetLocalized("Note").ToLower();
            Dictionary<string, string> columns = new();

            foreach (EntityAttr column in inventoryItemEntity.Attributes)
            {
                columns.Add(column.Id.Tail("."), column.Caption);
            }

            // Fixed note properties for tree work, pathogens and group species are added alongside
            // the column-based ones.
            columns.Add(EntityNames.ENTITY_TREE_WORK, LocalizationHelper.GetLocalized("NoteTreeWork"));
            columns.Add("Pathogens", LocalizationHelper.GetLocalized("NotePathogens"));
            columns.Add("GroupPlantSpecies", LocalizationHelper.GetLocalized("NoteGroupSpecies"));

            foreach (Entity lookupTable in inventoryItemEntity.SubEntities.AsEnumerable().Where(x => x.Id == EntityNames.ENTITY_INVENTORY_ITEM_LOOKUPTABLES).SelectMany(x => x.SubEntities.AsEnumerable()))
            {
                // Only "L_" lookup entities contribute; the ContainsKey check leaves captions
                // already taken from attributes unchanged.
                if (lookupTable.Id.StartsWith("L_"))
                {
                    string lookuptable = lookupTable.Id.Tail("_");
                    if (!columns.ContainsKey(lookuptable))
                    {
                        columns.Add(lookuptable, lookupTable.Name);
                    }
                }
            }

            // Each remaining key yields an attribute with id "Notes.key" whose subselect compares
            // PropertyName with that same key.
            foreach (string column in columns.Keys)
            {
                if (!_excludedNotes.Contains(column))
                {
                    ret.Add(new ExtraAttribute($"Notes.{column}", null, null)
                    {
                        Title = $"{columns[column]} {note}",
                        DataType = EasyData.DataType.String,
                        Tables = [EntityNames.ENTITY_D_INVENTORY_ITEM],
                        Operators = "StartsWith,Contains,Equal,InList,NotStartsWith,NotContains,NotEqual,NotInList,IsNull,IsNotNull",
                        Expression = $"(SELECT \"D_InventoryItemNote\".\"Note\" FROM \"D_InventoryItemNote\" WHERE \"D_InventoryItemNote\".\"RecordState\"={RECORD_STATE} AND \"D_InventoryItemNote\".\"InventoryItemGuid\"=\"D_InventoryItem\".\"Guid\" AND \"D_InventoryItemNote\".\"PropertyName\"='{column}')"
                    });
                }
            }

            return ret;
        }

        /// <summary>
        /// One string attribute per UDF setting of the project, none without a project; each reads
        /// its value via a subselect on InventoryItemGuid and UdfSettingsGuid and uses its own id
        /// as SQL list id for lookup values.
        /// </summary>
        private List<ExtraAttribute> GetUdfAttributes()
        {
            List<ExtraAttribute> ret = [];

            if (Project != null)
            {
                foreach (ProjectUdfSettingsDto setting in Project.UdfSettings)
                {
                    ret.Add(new ExtraAttribute($"{ExtraAttributeNames.UDFS.ENTITY_NAME}.{setting.Guid}", null, null)
                    {
                        Title = setting.Name,
                        DataType = EasyData.DataType.String,
                        Tables = [EntityNames.ENTITY_D_INVENTORY_ITEM],
                        SqlListId = $"{ExtraAttributeNames.UDFS.ENTITY_NAME}.{setting.Guid}",
                        Operators = "StartsWith,Contains,Equal,InList,NotStartsWith,NotContains,NotEqual,NotInList,IsNull,IsNotNull",
                        Expression = $"(SELECT \"{EntityNames.ENTITY_D_UDF_DATA}\".\"Value\" FROM \"{EntityNames.ENTITY_D_UDF_DATA}\" WHERE \"{EntityNames.ENTITY_D_UDF_DATA}\".\"RecordState\"={RECORD_STATE} AND \"{EntityNames.ENTITY_D_UDF_DATA}\".\"InventoryItemGuid\"=\"{EntityNames.ENTITY_D_INVENTORY_ITEM}\".\"Guid\" AND \"{EntityNames.ENTITY_D_UDF_DATA}\".\"UdfSettingsGuid\"='{setting.Guid}')"
                    });
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds Name and Comments attributes per level: with a project, from its level settings
        /// and their depths, otherwise for fixed depths 1 to 6 with generic titles; only Name
        /// attributes get a lookup list.
        /// </summary>
        private List<ExtraAttribute> GetLevelAttributes()
        {
            List<ExtraAttribute> ret = [];

            List<(string Column, string Title, int Level)> items = [];

            if (Project != null)
            {
                string levelName = LocalizationHelper.GetLocalized("XLevelName");
                string levelComments = LocalizationHelper.GetLocalized("XLevelComments");

                foreach (LevelSettingsDto item in Project.LevelSettings)
                {
                    // Example: a level named District at depth 2 yields ids Level2.Name and
                    // Level2.Comments, with titles formatted from XLevelName and XLevelComments.
                    items.Add(("Name", string.Format(levelName, item.Name), item.Depth));
                    items.Add(("Comments", string.Format(levelComments, item.Name), item.Depth));
                }
            }
            else
            {
                string name = LocalizationHelper.GetLocalized("LevelDepthName");
                string comments = LocalizationHelper.GetLocalized("LevelDepthComments");

                for (int i = 1; i <= 6; i++)
                {
                    items.Add(("Name", string.Format(name, i), i));
                    items.Add(("Comments", string.Format(comments, i), i));
                }
            }

            // Expression is the bare column name and the first listed table is "LevelN", so the
            // value is read from that level table; D_InventoryItem is listed so the attribute is
            // created only when both tables exist.
            foreach ((string Column, string Title, int Level) item in items)
            {
                string id = $"Level{item.Level}.{item.Column}";
                ret.Add(new ExtraAttribute(id, null, null)
                {
                    Title = item.Title,
                    DataType = EasyData.DataType.String,
                    Tables = [$"Level{item.Level}", EntityNames.ENTITY_D_INVENTORY_ITEM],
                    SqlListId = item.Column == "Name" ? id : null,
                    Operators = "StartsWith,Contains,Equal,InList,NotStartsWith,NotContains,NotEqual,NotInList,IsNull,IsNotNull",
                    IsVirtual = false,
                    Expression = item.Column
                });
            }

            return ret;
        }

        /// <summary>
        /// Adds one aliased copy of V_LevelLeaf per depth, each joined to D_InventoryItem on
        /// LeafGuid and LevelGuid plus a constant Depth condition, so each level of an item appears
        /// as its own table; nothing is added when D_InventoryItem is not in the model.
        /// </summary>
        private void CreateLevelTables(DbModel model)
        {
            // Default of six depths without a project, matching the generic levels in
            // GetLevelAttributes.
            int nrOfLevels = 6;

            if (Project != null)
            {
                nrOfLevels = Project.GetMaxLevelDepth();
            }

            Table inventoryItem = model.Tables.Where(x => x.Alias == EntityNames.ENTITY_D_INVENTORY_ITEM).FirstOrDefault();
            if (inventoryItem != null)
            {
                for (int i = 1; i <= nrOfLevels; i++)
                {
                    DbTable table = new DbTable()
                    {
                        Name = "V_LevelLeaf",
                        Alias = $"Level{i}",
                        Priority = 30,
                        IsQuoted = true,
                        SchemaName = "isiman"
                    };
                    model.Tables.Add(table);

                    TableLink link = new TableLink()
                    {
                        Table1 = table,
                        Table2 = inventoryItem,
                        LinkType = TableLinkType.One,
                        QuoteFields = true
                    };
                    link.AddCondition(LinkCondType.Simple, "LeafGuid", "LevelGuid", "=");
                    // Constant condition pins the alias to one depth; for i = 3 the Level3 join
                    // only matches rows with Depth 3.
                    link.AddCondition(LinkCondType.Constant, "Depth", i.ToString(), "=");
                    model.Links.Add(link);
                }
            }
        }

        /// <summary>
        /// Builds the settings tree for one entity: enabled only when conditions, results and
        /// sorting are all on, with sub-entities first and then attributes; level attributes and
        /// "_virtual" twins are left out because their state follows the level entity or the raw
        /// attribute.
        /// </summary>
        private ModelSettingsItem GetSettings(Entity entity)
        {
            ModelSettingsItem modelSettings = new()
            {
                Id = entity.Id,
                Name = entity.Name,
                IsEnabled = entity.UseInConditions && entity.UseInResult && entity.UseInSorting
            };

            foreach (Entity entityItem in entity.SubEntities)
            {
                modelSettings.AddChild(GetSettings(entityItem));
            }

            if (entity.Id != EntityNames.ENTITY_LEVELS)
            {
                foreach (EntityAttr attribute in entity.Attributes)
                {
                    if (!attribute.Id.EndsWith("_virtual"))
                    {
                        modelSettings.AddChild(GetSettings(attribute));
                    }
                }
            }

            return modelSettings;
        }

        /// <summary>
        /// Raw attributes with a virtual twin have results and sorting turned off by CreateEntity,
        /// so a non-null LookupAttr keeps them reported as enabled instead of reading all three
        /// flags.
        /// </summary>
        private ModelSettingsItem GetSettings(EntityAttr attribute)
        {
            return new()
            {
                Id = attribute.Id,
                Name = attribute.Caption,
                IsEnabled = attribute.LookupAttr != null || (attribute.UseInConditions && attribute.UseInResult && attribute.UseInSorting),
                IsAttribute = true
            };
        }

        /// <summary>
        /// Copies the app's localized texts into EasyQuery's core and WPF text resources, stripping
        /// the prefix; e.g. a key "EasyQuery.Core.X" is stored as "X" with its localized value.
        /// </summary>
        public static void LoadEasyQueryLocalization()
        {
            string[] easyQueryResKeys = LocalizationHelper.Provider.GetKeys("EasyQuery.Core.").ToArray();
            foreach (string key in easyQueryResKeys)
            {
                TextResources.Put(key.Replace("EasyQuery.Core.", ""), LocalizationHelper.GetLocalized(key, true));
            }

            string[] easyQueryWpfResKeys = LocalizationHelper.Provider.GetKeys("EasyQuery.WPF.").ToArray();
            foreach (string key in easyQueryWpfResKeys)
            {
                Korzh.EasyQuery.Wpf.TextResources.Put(key.Replace("EasyQuery.WPF.", ""), LocalizationHelper.GetLocalized(key, true));
            }
        }
    }
}
