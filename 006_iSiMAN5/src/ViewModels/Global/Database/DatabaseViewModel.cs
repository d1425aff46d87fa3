/*
 * Drives the database manager dialog as a list of category pages: Local and Remote always, and
 * Tools only when a database is already open. Local and Remote receive OpenDatabaseAsync as their
 * open callback, so whichever page builds a database hands it back here. After Init succeeds, the
 * dialog closes with an Ok result that carries that database. If Init fails, the error is shown
 * and the manager stays open.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.DataTemplates;
using CalroNia.Wpf.Extensions;
using System;
using System.Linq;
using System.Windows.Controls;

namespace iSiMAN5.ViewModels.Global.Database;

internal class DatabaseViewModel : DialogViewModelBase
{
    #region Private members

    private readonly IDatabase _currentDatabase;
    private CategoriesViewModel _categoriesVM;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseViewModel"/> class.
    /// </summary>
    /// <param name="currentDatabase">The current database.</param>
    public DatabaseViewModel(IDatabase currentDatabase = null)
    {
        this.Localize("DatabaseManager", "Title");

        _currentDatabase = currentDatabase;

        #region Categories

        CategoriesVM = new CategoriesViewModel();
            
        var local = new Category("Local")
            {
                DisplayValidationErrorMark = false,
                Content = new LocalViewModel(OpenDatabaseAsync)
            };
        CategoriesVM.Categories.Add(local);

        var remote = new Category("Remote")
            {
                DisplayValidationErrorMark = false,
                Content = new RemoteViewModel(OpenDatabaseAsync)
            };
        CategoriesVM.Categories.Add(remote);

        // Tools works on the database passed in, so it exists only when there is one.
        if (_currentDatabase != null)
        {
            var closing = new Category("Tools")
            {
                DisplayValidationErrorMark = false,
                Content = new ToolsViewModel(this, _currentDatabase)
            };
            CategoriesVM.Categories.Add(closing);
        }

        if (_currentDatabase != null)
        {
            // Preselects the page that matches the open database's type.
            SetActiveCategory(_currentDatabase.Type);
        }
        #endregion
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the categories view model.
    /// </summary>
    /// <value>The categories view model.</value>
    public CategoriesViewModel CategoriesVM
    {
        get => _categoriesVM;
        set
        {
            if (Equals(_categoriesVM, value))
                return;

            _categoriesVM = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sets the active category by the given <see cref="DatabaseType"/>.
    /// </summary>
    /// <param name="dbType">The database type.</param>
    private void SetActiveCategory(DatabaseType dbType)
    {
        Category category;
            
        // SQLite picks the Local page, and every other type picks the Remote page. Pages are
        // matched by the exact runtime type of their content.
        if (dbType == DatabaseType.SQLite)
        {
            category = CategoriesVM.Categories.Where(x => x.Content.GetType() == typeof(LocalViewModel)).FirstOrDefault();
        }
        else
        {
            category = CategoriesVM.Categories.Where(x => x.Content.GetType() == typeof(RemoteViewModel)).FirstOrDefault();
        }

        // When no page matches, the current selection is left as it is.
        if (category != null)
        {
            CategoriesVM.SelectedCategory = category;
        }
    }

    /// <summary>
    /// Opens the database.
    /// </summary>
    /// <param name="database">The database.</param>
    private async void OpenDatabaseAsync(IDatabase database)
    {
        var pd = await ShowProgressDialog(null, null);
        // Puts the reporter's message ({0}) on the first line of the progress text and the
        // database description on the second.
        pd.ReporterDescriptionStringFormat = "{0}" + Environment.NewLine + database.Description;
        pd.Width = 600;
            
        try
        {
            // Init reports its progress into the dialog. On an exception the method returns early,
            // so the manager is not closed and the user can try again.
            await database.Init(pd.ProgressReporter);
        }
        catch (Exception e)
        {
            Log.Error(e);
            pd.CloseDialog();
            await ShowErrorDialog(e.Message);
            return;
        }

        pd.CloseDialog();

        // The caller receives the initialized database through the result's Data.
        Controller.CloseDialog(new DialogResult
        {
            Type = DialogResultType.Ok,
            Data = database
        });
    }

    #endregion
}
