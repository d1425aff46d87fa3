/*
 * Serves as the shared base for the views shown inside an inventory item detail screen; each view
 * either sits within that parent or is moved into a separate window. The parent is fixed at
 * construction and decides which view is active. Detached and the subclass-supplied
 * _detachedViewModel decide, through ParentWindow, which window hosts the view's dialogs.
 * Subclasses implement LoadInventoryItem and ViewType and may override Refresh and FinalizeWork.
 * They must also assign _detachedViewModel, or SwitchDetachState does nothing.
 */
using iSiMAN5.App;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.InventoryItem;
using iSiMAN5.ViewModels.InventoryItem.Detail;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace iSiMAN5.ViewModels.Base
{
    public abstract class InventoryItemViewBase : ViewModelBase, IChild<InventoryItemDetailViewModel>
    {
        /// <summary>
        /// Window model used while detached. Subclasses create it, and while it stays null
        /// SwitchDetachState and BringDetachedToFront do nothing.
        /// </summary>
        protected DetachedViewModel _detachedViewModel;
        #region Properties 
        private object _title;
        public virtual object Title
        {
            get { return _title; }
            set
            {
                if (Equals(_title, value))
                {
                    return;
                }
                _title = value;
                OnPropertyChanged();
            }
        }
        private InventoryItemDetailViewModel _parent;
        public InventoryItemDetailViewModel Parent
        {
            get { return _parent; }
            private protected set
            {
                if (Equals(_parent, value))
                {
                    return;
                }
                _parent = value;
                // IsActive is computed from Parent, so its change is announced too. A change of
                // Parent.ActiveView on its own raises nothing from this class.
                OnPropertyChanged(nameof(IsActive));
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Stanoví, zda jde o aktuální pohled.
        /// </summary>
        public bool IsActive => Parent?.ActiveView == this;
        /// <summary>
        /// Stanoví, zda je tento pohled odkopával.
        /// </summary>
        private bool _detached;
        public bool Detached
        {
            get { return _detached; }
            protected set
            {
                if (_detached == value)
                {
                    return;
                }
                _detached = value;
                // ParentWindow depends on this flag, so its bindings are told to re-read it.
                OnPropertyChanged(nameof(ParentWindow));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Resolves to the detached window while Detached is true and to the main window otherwise.
        /// If Detached is true and _detachedViewModel is null, it yields null.
        /// </summary>
        public WindowViewModelBase ParentWindow => Detached ? _detachedViewModel : Program.MainWindowViewModel;
        #endregion
        #region Constructors
        public InventoryItemViewBase(IDatabase database, InventoryItemDetailViewModel parent) : base(database)
        {
            Parent = parent;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Aktualizuje všechny potřebné vlastnosti pohledu.
        /// </summary>
        public virtual void Refresh()
        {
        }
        /// <summary>
        /// Finalizuje práci s pohledem.
        /// </summary>
        public virtual Task FinalizeWork()
        {
            return Task.CompletedTask;
        }
        /// <summary>
        /// Načte položku soupisu prací.
        /// </summary>
        /// <param name="firstSelectedInventoryItem">Soupis prací.</param>
        /// <param name="allSelectedInventoryItems">Všechny vybrané položky soupisu prací.</param>
        /// <param name="index">Index aktuální položky.</param>
        /// <param name="count">Celkový počet všech položek.</param>
        /// <returns></returns>
        public abstract Task LoadInventoryItem(InventoryItemDto firstSelectedInventoryItem, List<InventoryItemDto> allSelectedInventoryItems, int index, int count);
        /// <summary>
        /// Odkopne okno s obsahem. 
        /// </summary>
        public virtual async Task SwitchDetachState()
        {
            try
            {
                if (_detachedViewModel != null)
                {
                    if (Detached)
                    {
                        // Reattach: the flag is cleared first so ParentWindow points back at the
                        // main window, then the separate window is closed and the view is handed
                        // back to Parent.
                        Detached = false;
                        _detachedViewModel.Close();
                        Parent.AddView(this);
                    }
                    else
                    {
                        // Detach: the flag is set before the view is removed and the window shown,
                        // so anything reading ParentWindow during those calls already gets the
                        // separate window.
                        Detached = true;
                        Parent.RemoveView(this);
                        await _detachedViewModel.ShowWindow();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and then reported in an error dialog. Detached may already
                // have changed before the call that failed.
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }
        public void BringDetachedToFront()
        {
            if (Detached && _detachedViewModel != null)
            {
                // Marshals the call to the UI thread, where WPF window activation has to run, so
                // this method can be called from any thread.
                Caliburn.Micro.Execute.OnUIThread(() =>
                {
                    _detachedViewModel.BringToForeground(2000);
                });
            }
        }
        #endregion
        public enum InventoryItemViewType
        {
            Standard,
            Table,
            Map,
            Fll,
            Expert,
            Multimedia
        }

        public abstract InventoryItemViewType ViewType { get; }
    }
}
