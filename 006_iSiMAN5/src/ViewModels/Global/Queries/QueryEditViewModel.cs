/*
 * Edits a saved data query either in the EasyQuery visual designer (DbQuery) or as hand-written
 * SQL, then saves or runs it. Init must be called first: it loads or creates the DbQuery,
 * subscribes to its change events and attaches a PropertyChanged handler. That handler regenerates
 * SQL and refreshes the save flags when Distinct, EditSql or IsValid change. Every designer change
 * goes through GenerateSql, which sets GeneratedSql and IsGeneratedQueryValid, while EditSql
 * decides whether DisplaySql, validity and the Can* flags follow Sql or the generated text. Save
 * and Run both copy this view model onto a QueryDto and serialize DbQuery to JSON; Save writes it
 * through a repository, and Run hands a copy to QueryManagerService and shows the results.
 */
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Queries;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using Korzh.EasyQuery;
using Korzh.EasyQuery.Db;
using Korzh.EasyQuery.Wpf;
using log4net;
using CalroNia.Wpf.Extensions;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shapes;
using Path = System.IO.Path;
using Query = iSiMAN5.Data.Models.Query;

namespace iSiMAN5.ViewModels.Global.Queries
{
    public class QueryEditViewModel : WindowViewModelBase
    {
        /// <summary>
        /// New-query constructor: starts from an empty QueryDto with _new set, so Init builds a
        /// default DbQuery and the first save inserts a row.
        /// </summary>
        public QueryEditViewModel(IDatabase database, ProjectDto project, QueryManagerService queryManagerService)
        {
            Database = database;
            _new = true;
            _project = project;
            _queryManagerService = queryManagerService;
            QueryDto = new QueryDto(null);
        }

        /// <summary>
        /// Chains to the new-query constructor, so QueryDto is first set to an empty one and then
        /// replaced with the given query.
        /// </summary>
        public QueryEditViewModel(IDatabase database, ProjectDto project, QueryManagerService queryManagerService, QueryDto query, bool copy) : this(database, project, queryManagerService)
        {
            QueryDto = query;
            _new = false;
            _copy = copy;
        }

        /// <summary>
        /// Together with Saved, this decides insert or update in DoSave: only the first save of a
        /// new or copied query inserts, and every later save updates by Guid.
        /// </summary>
        private bool _new;

        /// <summary>
        /// When set, Init loads the stored query's content and then drops its name and QueryDto, so
        /// saving creates a separate row.
        /// </summary>
        private readonly bool _copy;

        private readonly ProjectDto _project;
        private QueryManagerService _queryManagerService;

        private QueryDto _queryDto;
        private DbQuery _dbQuery;
        private string _name;
        private string _category;
        private string _description;
        private string _generatedSql;
        private string _sql;
        private bool _isGeneratedQueryValid;
        private bool _distinct;
        private bool _editSql;
        private int _selectedTabIndex;
        private bool _saved;

        public QueryDto QueryDto
        {
            get => _queryDto;
            private set
            {
                if (Equals(_queryDto, value))
                    return;
                _queryDto = value;
                OnPropertyChanged();
            }
        }

        public DbQuery DbQuery
        {
            get => _dbQuery;
            set
            {
                if (Equals(_dbQuery, value))
                    return;
                _dbQuery = value;
                OnPropertyChanged();
            }
        }

        [RequiredLocalized]
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value))
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        [RequiredLocalized]
        [CustomValidation(typeof(QueryEditViewModel), "ValidateCategory")]
        public string Category
        {
            get => _category;
            set
            {
                if (string.Equals(_category, value))
                    return;
                _category = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value))
                    return;
                _description = value;
                OnPropertyChanged();
            }
        }

        public string GeneratedSql
        {
            get => _generatedSql;
            set
            {
                if (string.Equals(_generatedSql, value))
                    return;
                _generatedSql = value;
                // DisplaySql reads GeneratedSql in designer mode, so the bound editor has to be
                // told it changed too.
                OnPropertyChanged(nameof(DisplaySql));
                OnPropertyChanged();
            }
        }

        public string Sql
        {
            get => _sql;
            set
            {
                if (string.Equals(_sql, value))
                    return;
                _sql = value;
                // While EditSql is true, Sql drives validity, saving and running, so every
                // dependent flag is re-raised.
                OnPropertyChanged(nameof(DisplaySql));
                OnPropertyChanged(nameof(IsSqlValid));
                OnPropertyChanged(nameof(IsQueryValid));
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(CanSaveClose));
                OnPropertyChanged(nameof(CanRun));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Text bound to the SQL editor. In designer mode, writes are dropped and only the change
        /// notification is raised, which keeps the generated SQL read-only.
        /// </summary>
        public string DisplaySql
        {
            get => EditSql ? Sql : GeneratedSql;
            set
            {
                if (string.Equals(DisplaySql, value))
                    return;
                if (EditSql)
                    Sql = value;
                OnPropertyChanged();
            }
        }

        public bool IsGeneratedQueryValid
        {
            get => _isGeneratedQueryValid;
            private set
            {
                if (_isGeneratedQueryValid == value)
                    return;
                _isGeneratedQueryValid = value;
                OnPropertyChanged(nameof(IsQueryValid));
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(CanSaveClose));
                OnPropertyChanged(nameof(CanRun));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed on each read from the current Sql text; see SqlValid.
        /// </summary>
        public bool IsSqlValid => SqlValid(Sql);

        public bool IsQueryValid => EditSql ? IsSqlValid : IsGeneratedQueryValid;

        public bool Distinct
        {
            get => _distinct;
            set
            {
                if (_distinct == value)
                    return;
                _distinct = value;
                OnPropertyChanged();
            }
        }

        public bool EditSql
        {
            get => _editSql;
            set
            {
                if (_editSql == value)
                    return;
                _editSql = value;
                OnPropertyChanged(nameof(DisplaySql));
                OnPropertyChanged(nameof(IsQueryValid));
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(CanSaveClose));
                OnPropertyChanged(nameof(CanRun));
                OnPropertyChanged();
            }
        }

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value)
                    return;
                _selectedTabIndex = value;
                OnPropertyChanged();
            }
        }

        public bool Saved
        {
            get => _saved;
            private set
            {
                if (_saved == value)
                    return;
                _saved = value;
                OnPropertyChanged();
            }
        }

        public async void Save()
        {
            await DoSave();
        }

        /// <summary>
        /// The PropertyChanged handler attached in Init re-raises this flag whenever IsValid
        /// changes, because IsValid has no setter here.
        /// </summary>
        public bool CanSave => IsValid && IsQueryValid;

        public async void SaveClose()
        {
            await DoSave(true);
        }

        public bool CanSaveClose => CanSave;

        public void CloseDialog()
        {
            Close();
        }

        /// <summary>
        /// Runs a throwaway copy of the edited query, so unsaved edits can be tried without
        /// touching QueryDto. Only Report and Chart, which the result dialog may change, are copied
        /// back.
        /// </summary>
        public async void Run()
        {
            try
            {
                if (CanRun)
                {
                    // Built from the stored model object, so it keeps that object's identity while
                    // taking the edited values from this view model.
                    QueryDto query = new QueryDto(QueryDto.ModelObject);
                    this.MapTo(query);
                    query.ProjectGuid = _project?.Guid;
                    // Trim('/') strips leading and trailing slashes: "/Reports/Monthly/" becomes
                    // "Reports/Monthly".
                    query.Category = query.Category?.Trim('/');
                    query.QueryData = await DbQuery.SaveToJsonStringAsync();
                    query.Report = QueryDto.Report;
                    query.Chart = QueryDto.Chart;

                    var result = await _queryManagerService.RunQuery(query, this, false);

                    if (result.Success)
                    {
                        using (var queryResultViewModel = new QueryResultViewModel(Database, query, _queryManagerService))
                        {
                            queryResultViewModel.SetResults(result);
                            await queryResultViewModel.ShowDialogWindow();
                            QueryDto.Report = query.Report;
                            QueryDto.Chart = query.Chart;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                await ShowErrorDialog(exception.Message);
            }
        }


        public bool CanRun => IsQueryValid;

        /// <summary>
        /// Order matters here. DbQuery must exist before its events are subscribed and GenerateSql
        /// runs. The PropertyChanged handler is attached only after loading, so setting EditSql
        /// from a stored query does not overwrite or clear its Sql.
        /// </summary>
        public async void Init()
        {
            try
            {
                if (_new)
                {
                    Title = LocalizationHelper.GetLocalized("NewQueryTitle");
                    //create default query
                    DbQuery = await _queryManagerService.CreateDbQuery(QueryDto);
                }
                else
                {
                    //get db object again to be sure
                    using (var repo = Database.GetRepository())
                    {
                        // Reloads the row by Guid so the form shows the database values rather
                        // than whatever the passed DTO held.
                        var dbObj = await repo.GetAsync<Query>(QueryDto.Guid);
                        QueryDto.UpdateModel(dbObj);
                    }
                    QueryDto.MapTo(this);
                    // A stored non-empty Sql marks a hand-written query, so the editor opens in
                    // SQL mode on the second tab (index 1).
                    if (!string.IsNullOrEmpty(Sql))
                    {
                        EditSql = true;
                        SelectedTabIndex = 1;
                    }
                    DbQuery = await _queryManagerService.CreateDbQuery(QueryDto);

                    // The DbQuery was already built from the original QueryDto before it is
                    // replaced, so the copy keeps the designer content. Name is cleared so the
                    // user must enter a new one.
                    if (_copy)
                    {
                        Title = LocalizationHelper.GetLocalized("NewQueryTitle");
                        Name = null;
                        QueryDto = new QueryDto(null);
                        _new = true;
                    }
                    else
                    {
                        Title = LocalizationHelper.GetLocalized("EditQueryTitle", QueryDto.Name);
                    }
                }

                DbQuery.ColumnsChanged += Query_ColumnsChanged;
                DbQuery.ConditionsChanged += Query_ConditionsChanged;
                DbQuery.SortOrderChanged += Query_SortOrderChanged;

                PropertyChanged += (o, args) =>
                {
                    if (args.PropertyName == nameof(IsValid))
                    {
                        OnPropertyChanged(nameof(CanSave));
                        OnPropertyChanged(nameof(CanSaveClose));
                    }

                    if (args.PropertyName == nameof(Distinct))
                    {
                        GenerateSql();
                    }

                    // Entering SQL mode seeds the editor with the generated SQL, but only when it
                    // is valid. Leaving SQL mode discards the hand-written SQL and rebuilds it
                    // from the designer.
                    if (args.PropertyName == nameof(EditSql))
                    {
                        if (EditSql)
                        {
                            if (IsGeneratedQueryValid)
                                Sql = GeneratedSql;
                        }
                        else
                        {
                            Sql = null;
                            GenerateSql();
                        }
                    }
                };

                GenerateSql();

                // Validates once after loading so that IsValid and the save flags reflect the
                // loaded values immediately.
                Validate();
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                await ShowErrorDialog(exception.Message);
            }
        }

        public async void ChooseCategory()
        {
            try
            {
                CategoryChooserViewModel vm = new CategoryChooserViewModel(Database, _project);
                var result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    Category = vm.SelectedCategory.ToString();
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                await ShowErrorDialog(exception.Message);
            }
        }

        public void CopySql()
        {
            // Copies the same text that DisplaySql shows.
            Clipboard.SetText(EditSql ? Sql : GeneratedSql);
        }
        
        /// <summary>
        /// Fills editor pick-lists, but answers only the list named "SQL"; other requests stay
        /// unhandled. Errors here are logged without showing a dialog.
        /// </summary>
        public async Task ListRequest(ListRequestEventArgs e)
        {
            try
            {
                if (e.ListName == "SQL")
                {
                    foreach (var listBoxTextItem in await _queryManagerService.GetEditorListData(e.Data))
                    {
                        e.ListItems.Add(listBoxTextItem.Text, listBoxTextItem.Value);
                    }

                    e.Handled = true;
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        /// Via the handler attached in Init, this clears Sql and regenerates the SQL from the
        /// designer.
        /// </summary>
        public void EnableDesigner()
        {
            EditSql = false;
        }

        /// <summary>
        /// Validity is reset first, so every path other than a non-empty Item1 from BuildSql leaves
        /// it false. A null result shows a localized "not valid" text in place of SQL, and an
        /// exception shows the localized error with all inner messages.
        /// </summary>
        private void GenerateSql()
        {
            IsGeneratedQueryValid = false;

            if (DbQuery != null)
            {
                try
                {
                    var sql = _queryManagerService.BuildSql(DbQuery, Distinct);
                    IsGeneratedQueryValid = !string.IsNullOrEmpty(sql.Item1);
                    GeneratedSql = sql.Item1 ?? LocalizationHelper.GetLocalized("Messages.QueryNotValid");

                }
                catch (Exception exception)
                {
                    Log.Warn(exception);
                    GeneratedSql = LocalizationHelper.GetLocalized("Messages.QueryGeneratingError", exception.GetAllMessages());
                }
            }
            else
            {
                // No designer query yet, so there is nothing to show.
                GeneratedSql = null;
            }
        }

        private void Query_SortOrderChanged(object sender, SortOrderChangedEventArgs e)
        {
            GenerateSql();
        }

        private void Query_ConditionsChanged(object sender, ConditionsChangeEventArgs e)
        {
            GenerateSql();
        }

        private void Query_ColumnsChanged(object sender, QueryColumnsChangeEventArgs e)
        {
            GenerateSql();
        }

        /// <summary>
        /// The first save of a new or copied query inserts an empty Query with the configured
        /// inspector as author. Every later save, and every save of an existing query, reloads the
        /// row by QueryDto.Guid. In both cases the DTO is mapped onto the entity inside the same
        /// repository scope before SaveAsync commits it.
        /// </summary>
        private async Task DoSave(bool close = false)
        {
            try
            {
                if (CanSave)
                {
                    //get db object again to be sure
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.SavingData"));
                    Query dbObj;
                    try
                    {
                    using (var repo = Database.GetRepository())
                    {
                        this.MapTo(QueryDto);
                        QueryDto.ProjectGuid = _project?.Guid;
                        // Trimmed the same way as in Run so that the saved category has no outer
                        // slashes.
                        QueryDto.Category = QueryDto.Category.Trim('/');
                        QueryDto.QueryData = await DbQuery.SaveToJsonStringAsync();
                        if (_new && !Saved)
                        {
                            QueryDto.Author = Program.Settings.Inspector;
                            dbObj = new Query();
                            // Inserted empty and filled by MapToModelObject below, so the row and
                            // its values commit together in SaveAsync.
                            repo.Insert(dbObj);
                        }
                        else
                        {
                            dbObj = await repo.GetAsync<Query>(QueryDto.Guid);
                        }
                        QueryDto.MapToModelObject(dbObj);
                        await repo.SaveAsync();
                    }
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }
                    // Marks the query as stored, which turns later saves into updates.
                    Saved = true;
                    if (close)
                    {
                        Close();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                await ShowErrorDialog(exception.Message);
            }
        }

        /// <summary>
        /// Static because CustomValidation calls it by name and passes the instance in
        /// context.ObjectInstance. A category made only of slashes, such as "//", trims to "" and
        /// fails with the Required message keyed to Category.
        /// </summary>
        public static ValidationResult ValidateCategory(object a, ValidationContext context)
        {
            var qc = (QueryEditViewModel)context.ObjectInstance;
            var cat = qc.Category.Trim('/');
            if (string.IsNullOrEmpty(cat))
            {
                return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required"), new[] { "Category" });
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Only a prefix check: after leading whitespace, one run of opening parentheses and more
        /// whitespace are stripped, the upper-cased text must start with "SELECT ". So "( select a
        /// from b)" passes, while "WITH x AS ..." or "SELECT" followed by a line break fails.
        /// </summary>
        private bool SqlValid(string sql)
        {
            if (string.IsNullOrEmpty(Sql))
                return false;

            if (!sql.TrimStart().TrimStart('(').TrimStart().ToUpper().StartsWith("SELECT "))
                return false;
            
            return true;
        }

        /// <summary>
        /// The base class is disposed first. Then, only on explicit disposal, the designer events
        /// are detached so the DbQuery no longer calls back into this view model, and both
        /// references are dropped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposing)
                return;
            if (DbQuery == null)
                return;

            DbQuery.ColumnsChanged -= Query_ColumnsChanged;
            DbQuery.ConditionsChanged -= Query_ConditionsChanged;
            DbQuery.SortOrderChanged -= Query_SortOrderChanged;
            DbQuery = null;
            _queryManagerService = null;
        }
    }
}
