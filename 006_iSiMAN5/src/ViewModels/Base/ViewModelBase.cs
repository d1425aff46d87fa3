/*
 * Gives every screen model a per-type logger, a database with a lazily created repository, a
 * nesting-safe busy flag and a set of modal dialogs shown through MaterialDesign's DialogHost. All
 * dialog helpers end in GetDialogController, which resolves and binds a view with Caliburn.Micro,
 * shows it in this model's dialog host or the main window's, and returns once the dialog has
 * opened. ShowDialog and the message helpers then wait for the user's answer. Only one dialog per
 * model is tracked in _currentDialog, so opening a new one closes the previous one.
 * CheckMediaStorage combines a confirmation dialog with the media folder change of the active tab.
 */
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Global;
using iSiMAN5.ViewModels.Global.Dialogs;
using log4net;
using MaterialDesignThemes.Wpf;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace iSiMAN5.ViewModels.Base
{
    /// <summary>
    /// Základní třída pro všechna view modely.
    /// </summary>
    public class ViewModelBase : ValidationBase, IDisposable
    {
        #region Fields
        /// <summary>
        /// Counts nested StartLoading calls, so overlapping operations keep Loading true until the
        /// last one stops.
        /// </summary>
        private volatile int _loadingCount;
        #endregion

        #region Properties 

        internal ILog Log { get; }
        private IDatabase _database;
        internal IDatabase Database
        {
            get { return _database; }
            set
            {
                if (Equals(_database, value))
                {
                    return;
                }
                _database = value;
                // Repository is derived from Database, so its change is announced as well. The
                // cached instance itself is kept until ResetRepository clears it.
                OnPropertyChanged(nameof(Repository));
                OnPropertyChanged();
            }
        }
        private IRepository _repository;
        internal IRepository Repository
        {
            get
            {
                // Created on first read from the current Database and then cached. While Database
                // is null it stays null and is tried again on the next read.
                if (_repository == null)
                {
                    _repository = GetRepository();
                }
                return _repository;
            }
        }
        private bool _loading;
        /// <summary>
        /// Načítání dat?.
        /// </summary>
        public bool Loading
        {
            get { return _loading; }
            set
            {
                if (_loading == value)
                {
                    return;
                }
                _loading = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Constructors
        public ViewModelBase()
        {
            // GetType returns the runtime subclass, so log entries carry the concrete view model's
            // name.
            Log = LogManager.GetLogger(GetType());
        }

        public ViewModelBase(IDatabase database) : this()
        {
            Database = database;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Resetuje repozitář.
        /// </summary>
        internal void ResetRepository()
        {
            // Disposes the cached repository so the next read of Repository builds a fresh one
            // from Database.
            if (_repository != null)
            {
                _repository.Dispose();
                _repository = null;
            }
        }
        /// <summary>
        /// Získá novou instanci repozitáře.
        /// </summary>
        /// <returns>Repozitář.</returns>
        internal IRepository GetRepository()
        {
            return Database?.GetRepository();
        }
        /// <summary>
        /// Zahájí načítání.
        /// </summary>
        internal void StartLoading()
        {
            // Example: two StartLoading calls and one StopLoading leave the count at 1 and Loading
            // true. A second StopLoading brings the count to 0 and clears the flag.
            Loading = true;
            _loadingCount++;
        }
        /// <summary>
        /// Zastaví načítání.
        /// </summary>
        internal void StopLoading()
        {
            // Extra calls at zero never make the count negative; they only keep Loading false.
            if (_loadingCount > 0)
            {
                _loadingCount--;
            }
            if (_loadingCount == 0)
            {
                Loading = false;
            }
        }

        /// <summary>
        /// Zajistí, že je nastavená úložiště multimédií. V případě, že to tak není, zobrazí upozornění, a pokud se na to uživatel bude ptát, tak zobrazí nastavení úložiště.
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> CheckMediaStorage(ViewModelBase dialogParent = null)
        {
            // Returns true at once when the storage exists; only the missing case shows the
            // prompt.
            var exists = Database.Multimedia.Exists;
            //První pokus - zobrazit upozornění
            if (!exists)
            {
                // The confirmation goes to the dialog host of the given model when one is passed,
                // and to this model's host otherwise.
                if (dialogParent == null)
                    dialogParent = this;
                var dialog = await dialogParent.ShowConfirmDialog(LocalizationHelper.GetLocalized("Messages.Question", true), LocalizationHelper.GetLocalized("Messages.MultimediaStorageNotSet", true));
                if (dialog.Type == DialogResultType.Yes)
                {
                    // On Yes, the folder change runs on the active tab of the main window's tab
                    // screen, if there is one. Any other main content skips it.
                    var mainVm = Program.MainWindowViewModel?.CenterControl as TabsViewModel;
                    if (mainVm?.ActiveTab != null)
                    {
                        await mainVm.ActiveTab.ChangeMultimediaPath();
                    }
                }
                // Re-reads existence after the prompt, so a No answer or a change that did not
                // help returns false.
                return Database.Multimedia.Exists;
            }
            return true;
        }
        #endregion
        #region DialogHandling
        /// <summary>
        /// Identifikátor pro zobrazování dat.
        /// </summary>
        public Guid DialogHostIdentifier
        {
            get
            {
                // Created on first read. Until something reads this property, GetDialogController
                // uses the main window's host, because it checks the field and not the property.
                if (!_dialogHostIdentifier.HasValue)
                {
                    _dialogHostIdentifier = Guid.NewGuid();
                }
                return _dialogHostIdentifier.Value;
            }
        }
        /// <summary>
        /// The dialog open in this model's host. It is set when the host reports the dialog open
        /// and cleared when the host's task ends.
        /// </summary>
        internal DialogViewModelBase _currentDialog;
        private Guid? _dialogHostIdentifier;

        private bool _dialogOpened;
        /// <summary>
        /// Stanoví, zda je otevřen nějaký dialog.
        /// </summary>
        public bool DialogOpened
        {
            get { return _dialogOpened; }
            set
            {
                if (_dialogOpened == value)
                {
                    return;
                }
                _dialogOpened = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Zobrazí dialog pro práci s progressem.
        /// </summary>
        /// <returns></returns>
        public async Task<ProgressDialogController> ShowProgressDialog(string title = null, string description = null)
        {
            var viewModel = new ProgressDialogViewModel();
            viewModel.Title = title ?? viewModel.Title;
            viewModel.Description = description ?? viewModel.Description;
            // Returns as soon as the dialog is open, without waiting for a result, so the caller
            // must close it through the controller. The as cast gives null if the controller is of
            // another type.
            var controller = await GetDialogController(viewModel);
            return controller as ProgressDialogController;
        }
        /// <summary>
        /// Zobrazí dialog zprávu, který lze uzavřít, pouze pokud neběží nějaký jiný z nich a zároveň je povolené zavření tlačítkem zpátky.
        /// </summary>
        /// <param name="title">Titulek dialogu.</param>
        /// <param name="message">Zpráva dialogu.</param>
        /// <param name="buttons">Jaká tlačítka chce uživatel zobrazit.</param>
        /// <param name="icon">Jakou ikonu chceme u dialogu zobrazit.</param>
        /// <returns>Výsledek dialogu.</returns>
        public async Task<DialogResult> ShowMessageDialog(string title = null, string message = null, MessageDialogButtons buttons = MessageDialogButtons.Ok, MessageDialogIcons icon = MessageDialogIcons.Info, bool showCustomButton = false, object customButtonContent = null, Action<MessageDialogViewModel> customButtonAction = null, string customButtonTooltip = null, System.Windows.Controls.Control customIcon = null)
        {
            var viewModel = new MessageDialogViewModel();
            // A null title or message keeps the view model's own default text.
            viewModel.Title = title ?? viewModel.Title; 
            viewModel.Message = message ?? viewModel.Message;
            viewModel.Buttons = buttons;
            viewModel.Icon = icon;
            viewModel.ShowCustomButton = showCustomButton;
            viewModel.CustomButtonContent = customButtonContent;
            viewModel.CustomButtonAction = customButtonAction;
            viewModel.CustomButtonTooltip = customButtonTooltip;
            if (customIcon != null) viewModel.IconControl = customIcon;
            var controller = await GetDialogController(viewModel);
            // Waits until the dialog is closed and returns what the user chose.
            return await controller.WaitForResult();
        }
        /// <summary>
        /// Zobrazí dialog s chybou s daným textem.
        /// </summary>
        /// <param name="message">Text chyby.</param>
        /// <returns>Výsledek dialogu.</returns>
        public async Task<DialogResult> ShowErrorDialog(string message)
        {
            return await ShowMessageDialog(LocalizationHelper.GetLocalized("Messages.Error", true), message, MessageDialogButtons.Ok, MessageDialogIcons.Error);
        }
        /// <summary>
        /// Zobrazí informační dialog s daným textem.
        /// </summary>
        /// <param name="message">Text informace.</param>
        /// <returns>Výsledek dialogu.</returns>
        public async Task<DialogResult> ShowInfoDialog(string message)
        {
            return await ShowMessageDialog(LocalizationHelper.GetLocalized("Messages.Information", true), message, MessageDialogButtons.Ok, MessageDialogIcons.Info);
        }
        /// <summary>
        /// Zobrazí dialog s varováním daným textem.
        /// </summary>
        /// <param name="message">Text chyby.</param>
        /// <returns></returns>
        public async Task<DialogResult> ShowWarningDialog(string message)
        {
            return await ShowMessageDialog(LocalizationHelper.GetLocalized("Messages.Warning", true), message, MessageDialogButtons.Ok, MessageDialogIcons.Warning);
        }
        /// <summary>
        /// Zobrazí dialog s dotazem daným titulkem a textem.
        /// </summary>
        /// <param name="title">Titulek dialogu.</param>
        /// <param name="message">Text chyby.</param>
        /// <returns>Výsledek dialogu.</returns>
        public async Task<DialogResult> ShowConfirmDialog(string title, string message)
        {
            return await ShowMessageDialog(title, message, MessageDialogButtons.YesNo, MessageDialogIcons.Question);
        }
        /// <summary>
        /// Zobrazí potvrzovací dialog pro smazání danného objektu.
        /// </summary>
        /// <param name="messageEnding">Zpráva dotazu bez objektu (karta, složka, ...).</param>
        /// <returns>Výsledek dialogu.</returns>
        public async Task<DialogResult> ShowDeleteDialog(string messageEnding)
        {
            // The passed ending goes to LocalizationHelper together with the message key, while
            // the title uses the plain localized key. The archive, restore and delete-forever
            // helpers follow the same pattern.
            return await ShowMessageDialog(LocalizationHelper.GetLocalized("Messages.DeleteConfirmation", true), LocalizationHelper.GetLocalized("Messages.Delete", messageEnding), MessageDialogButtons.YesNo, MessageDialogIcons.Question);
        }
        /// <summary>
        /// Zobrazí potvrzovací dialog pro archivaci danného objektu.
        /// </summary>
        /// <param name="messageEnding">Zpráva dotazu bez objektu (karta, složka, ...).</param>
        /// <returns>Výsledek dialogu.</returns>
        public async Task<DialogResult> ShowArchiveDialog(string messageEnding)
        {
            return await ShowMessageDialog(LocalizationHelper.GetLocalized("Messages.ArchiveConfirmation", true), LocalizationHelper.GetLocalized("Messages.Archive", messageEnding), MessageDialogButtons.YesNo, MessageDialogIcons.Question);
        }
        /// <summary>
        /// Zobrazí potvrzovací dialog pro obnovu danného objektu.
        /// </summary>
        /// <param name="messageEnding">Zpráva dotazu bez objektu (karta, složka, ...).</param>
        /// <returns>Výsledek dialogu.</returns>
        public async Task<DialogResult> ShowRestoreDialog(string messageEnding)
        {
            return await ShowMessageDialog(LocalizationHelper.GetLocalized("Messages.RestoreConfirmation", true), LocalizationHelper.GetLocalized("Messages.Restore", messageEnding), MessageDialogButtons.YesNo, MessageDialogIcons.Question);
        }
        /// <summary>
        /// Zobrazí potvrzovací dialog pro zcela smazání danného objektu.
        /// </summary>
        /// <param name="messageEnding">Zpráva dotazu bez objektu (karta, složka, ...).</param>
        /// <returns>Výsledek dialogu.</returns>
        public async Task<DialogResult> ShowDeleteForeverDialog(string messageEnding)
        {
            return await ShowMessageDialog(LocalizationHelper.GetLocalized("Messages.DeleteForeverConfirmation", true), LocalizationHelper.GetLocalized("Messages.DeleteForever", messageEnding), MessageDialogButtons.YesNo, MessageDialogIcons.Question);
        }
        /// <summary>
        /// Získá kontroler dialogu pro daný viewModel.
        /// </summary>
        /// <param name="viewModel">Model.</param>
        /// <returns>Kontroler.</returns>
        public async Task<DialogController> GetDialogController(DialogViewModelBase viewModel)
        {
            //Párování ViewModel<->View
            if (_currentDialog != null)
            {
                // Only one dialog per model is tracked, so an open one is closed through its
                // controller before the new one is shown.
                _currentDialog.Controller.CloseDialog();
            }
            // Finds the view for the model by Caliburn.Micro's conventions and binds the two,
            // because DialogHost receives a view object rather than a model.
            var view = Caliburn.Micro.ViewLocator.LocateForModel(viewModel, null, null);
            Caliburn.Micro.ViewModelBinder.Bind(viewModel, view, null);            
            // Starts at 0 with a maximum of 1, so WaitAsync blocks until one of the handlers
            // releases it.
            using (SemaphoreSlim openedSignal = new SemaphoreSlim(0, 1))
            {
                DialogHost
                    .Show(view, _dialogHostIdentifier ?? Program.MainWindowViewModel.DialogHostIdentifier, delegate (object sender, DialogOpenedEventArgs args)
                    {
                        // Runs when the host has opened the dialog. The session is stored on the
                        // controller before the waiting caller continues, so the caller can use
                        // the controller right away.
                        _currentDialog = viewModel;
                        viewModel.Controller.Session = args.Session;
                        openedSignal.Release();
                    }, delegate (object sender, DialogClosingEventArgs args)
                    {
                        if (args.Session != null)
                        {
                            // Replaces the session content with an empty object while the dialog
                            // closes.
                            args.Session.UpdateContent(new object());
                        }
                    })
                    .ContinueWith(result =>
                    {
                        // Runs when the Show task ends. A normal end stores the host's result on
                        // the controller. A fault releases the signal, so the waiting caller is
                        // not left blocked if the opened handler never ran.
                        if (ReferenceEquals(_currentDialog, viewModel)) _currentDialog = null;
                        if (!result.IsFaulted)
                        {
                            viewModel.Controller.Result = result.Result;
                        }
                        else
                        {
                            openedSignal.Release();
                        }
                    });            
                //Čeká na to, než se dialog otevře (a vše s ním spojené se inicializuje).
                await openedSignal.WaitAsync();
            }
            
            // Returned once the dialog is open; the result arrives later through WaitForResult.
            return viewModel.Controller;
        }

        public async Task<DialogResult> ShowDialog(DialogViewModelBase viewModel)
        {
            var controller = await GetDialogController(viewModel);            
            return await controller.WaitForResult();
        }
        #endregion
        #region IDisposable Support
        private bool _disposedValue = false;

        /// <summary>
        /// Disposes the cached repository and any tracked dialog only once; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (_repository != null)
                    {
                        _repository.Dispose();
                    }
                    if (_currentDialog != null)
                    {
                        _currentDialog.Dispose();
                    }
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
