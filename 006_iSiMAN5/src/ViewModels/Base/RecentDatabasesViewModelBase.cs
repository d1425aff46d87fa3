/*
 * Keeps the list of recently opened databases for a start screen and turns a click on one entry
 * into opening it or, with Ctrl held, forgetting it. Subclasses fill RecentDatabases. Opening goes
 * through the action given to the first constructor, while removal edits both the shown collection
 * and the saved history in Program.Settings.
 */
using iSiMAN5.App;
using iSiMAN5.Data.Databases;
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace iSiMAN5.ViewModels.Base
{
    /// <summary>
    /// Třída reprezentující seznam s posledními databázemi.
    /// </summary>
    public class RecentDatabasesViewModelBase : ViewModelBase
    {
        #region Properties 
        private ObservableCollection<IDatabase> _recentDatabases;
        /// <summary>
        /// Kolekce posledních databází.
        /// </summary>
        public ObservableCollection<IDatabase> RecentDatabases
        {
            get { return _recentDatabases; }
            protected set
            {
                if (Equals(RecentDatabases, value))
                {
                    return;
                }
                _recentDatabases = value;
                OnPropertyChanged();
            }
        }
        private IDatabase _recentDatabase;
        /// <summary>
        /// Vybraná databáze z posledních.
        /// </summary>
        public IDatabase RecentDatabase
        {
            get { return _recentDatabase; }
            set
            {
                if (Equals(_recentDatabase, value))
                {
                    return;
                }
                _recentDatabase = value;
                OnPropertyChanged();
            }
        }
        private Action<IDatabase> _openAction;
        protected Action<IDatabase> OpenAction
        {
            get { return _openAction; }
            set
            {
                if (Equals(OpenAction, value))
                {
                    return;
                }
                _openAction = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Constructors
        public RecentDatabasesViewModelBase(Action<IDatabase> openAction)
        {
            OpenAction = openAction;
        }

        /// <summary>
        /// Leaves OpenAction null, so a plain selection opens nothing unless a subclass assigns an
        /// action.
        /// </summary>
        public RecentDatabasesViewModelBase(IDatabase database) : base(database)
        {
        }
        #endregion
        #region Methods
        public virtual void RecentSelected(SelectionChangedEventArgs args)
        {
            // Acts only when exactly one entry was newly selected; deselections and multi-item
            // changes are ignored. Modifiers must equal Control exactly, so Ctrl+Shift opens the
            // entry instead of removing it. The cast yields null for an entry that is not an
            // IDatabase.
            if (args.AddedItems.Count == 1)
            {
                IDatabase database = args.AddedItems[0] as IDatabase;
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    RemoveFromList(database);
                }
                else
                {
                    OpenAction?.Invoke(database);
                }
                // Clearing the selected item lets the same entry raise a fresh selection change on
                // the next click, provided the list's selection is bound to this property.
                RecentDatabase = null;
            }
        }

        /// <summary>
        /// RecentDatabases must already be set when this runs. Each removal checks Contains first,
        /// so an entry missing from either list is skipped without error.
        /// </summary>
        public void RemoveFromList(IDatabase database)
        {
            //Odebrat z aktualizace posledních databází
            if (RecentDatabases.Contains(database))
            {
                RecentDatabases.Remove(database);
            }
            //Odebrat z nastavení
            if (Program.Settings.DatabaseHistory.Contains(database))
            {
                Program.Settings.DatabaseHistory.Remove(database);
            }
        }
        #endregion
    }
}
