/*
 * Base for view models that own a whole window. Caliburn.Micro attaches the MetroWindow through
 * IViewAware; the model then shows itself, modal or modeless, through Program.WindowManager and
 * closes itself through Close. A modal show returns the result stored by Close, or Cancel when the
 * window was closed another way. MahApps dialogs use this model as their context and the
 * MaterialDesign dialog theme, and the window's dialog registration is dropped while the window
 * closes. WindowClosed tells listeners when the window is gone.
 */
using iSiMAN5.App;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.ViewModels.Global.Dialogs;
using log4net;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace iSiMAN5.ViewModels.Base
{
    /// <summary>
    /// Základní třída pro všechna viewModely oken.
    /// </summary>
    public class WindowViewModelBase : ViewModelBase, Caliburn.Micro.IViewAware
    {
        #region Fields
        /// <summary>
        /// Výsledek dialogu.
        /// </summary>
        private DialogResult _dialogResult = new DialogResult { Type = DialogResultType.Cancel };
        /// <summary>
        /// Metro okno windows, patřící k danému viewModelu.
        /// </summary>
        protected MetroWindow _window;
        #endregion

        #region Properties 
        private string _title = string.Empty;
        /// <summary>
        /// Titulek okna.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }
                _title = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Methods
        #region MetroDialogs
        /// <summary>
        /// Zobrazí danou zprávu s danými parametry.
        /// </summary>
        /// <param name="title">Titulek zprávy.</param>
        /// <param name="message">Text zprávy.</param>
        /// <param name="style">Styl oken.</param>
        /// <param name="settings">Nastavení pro dialog.</param>
        /// <returns>Výsledek zprávy.</returns>
        public Task<MessageDialogResult> ShowMessage(string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            if (settings == null)
            {
                settings = new MetroDialogSettings();
            }
            // Overwrites the resource dictionary on the settings object, including one passed in
            // by the caller, so every MahApps message uses the MaterialDesign dialog styling.
            settings.CustomResourceDictionary = new ResourceDictionary { Source = new Uri(@"pack://application:,,,/MaterialDesignThemes.MahApps;component/Themes/MaterialDesignTheme.MahApps.Dialogs.xaml", UriKind.RelativeOrAbsolute) };
            // DialogCoordinator finds the target window through the DialogParticipation
            // registration made for this model as context.
            return DialogCoordinator.Instance.ShowMessageAsync(this, title, message, style, settings);
        }
        /// <summary>
        /// Zobrazí dialog obsahující progress bar.
        /// </summary>
        /// <param name="title">Titulek dialogu.</param>
        /// <param name="message">Text dialogu.</param>
        /// <param name="isCancelable">Je progress možné zrušit?</param>
        /// <param name="settings">Nastavení pro dialog.</param>
        /// <returns>Progress.</returns>
        public Task<MahApps.Metro.Controls.Dialogs.ProgressDialogController> ShowProgress(string title, string message, bool isCancelable = false, MetroDialogSettings settings = null)
        {
            if (settings == null)
            {
                settings = new MetroDialogSettings();
            }
            settings.CustomResourceDictionary = new ResourceDictionary { Source = new Uri(@"pack://application:,,,/MaterialDesignThemes.MahApps;component/Themes/MaterialDesignTheme.MahApps.Dialogs.xaml", UriKind.RelativeOrAbsolute) };
            // Uses the same styling and window lookup as ShowMessage. The returned controller lets
            // the caller update and close the progress dialog.
            return DialogCoordinator.Instance.ShowProgressAsync(this, title, message, isCancelable, settings);
        }
        #endregion
        /// <summary>
        /// Ošetřuje vypnutí dialogu na MainWindow stisknutím escape.
        /// </summary>
        public void DialogHostEscapePressed()
        {
            // Clears DialogOpened only when the tracked dialog allows Escape, shows its close
            // button and does not have a dialog of its own open.
            if (_currentDialog != null && _currentDialog.CloseOnEscape && _currentDialog.CloseButtonVisible && !_currentDialog.DialogOpened)
            {
                DialogOpened = false;
            }
        }
        #endregion
        #region Interface IViewAware
        public void AttachView(object view, object context = null)
        {
            // Only a MetroWindow is kept. Any other view leaves _window null, raises no
            // ViewAttached and hooks no events.
            _window = view as MetroWindow;
            if (_window != null)
            {
                ViewAttached?.Invoke(this, new Caliburn.Micro.ViewAttachedEventArgs { View = view, Context = context });
                _window.Closing += Closing;
                _window.Closed += Closed;
            }
        }

        public object GetView(object context = null)
        {
            return _window;
        }
        public event EventHandler<Caliburn.Micro.ViewAttachedEventArgs> ViewAttached;
        #endregion
        #region Events
        public event EventHandler WindowClosed;
        private void OnWindowClosed()
        {
            // Raised with a null sender, so listeners have to identify the window some other way.
            WindowClosed?.Invoke(null, new EventArgs());
        }
        /// <summary>
        /// Okno se zavírá.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Parametry.</param>
        private void Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (_window != null)
                {
                    // Drops the window's DialogParticipation registration while it closes. Errors
                    // here are only logged, so closing goes on.
                    DialogParticipation.SetRegister(_window, null);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
        /// <summary>
        /// Zavření okna.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Parametry.</param>
        private void Closed(object sender, EventArgs e)
        {
            OnWindowClosed();
        }
        #endregion
        /// <summary>
        /// Zavřít okno okno.
        /// </summary>
        public void Close(DialogResult result = null)
        {
            // A null result keeps the value stored before, which is Cancel by default. A window
            // must be attached before this is called.
            if(result != null)
                _dialogResult = result;
            _window.Close();
        }
        /// <summary>
        /// Zobrazí dialogové okno s obsahem.
        /// </summary>
        /// <returns>Výsledek dialogu.</returns>
        public async Task<DialogResult> ShowDialogWindow()
        {
            // Completes when the modal window closes, then returns the result left by Close.
            _dialogResult = new DialogResult { Type = DialogResultType.Cancel };
            await Program.WindowManager.ShowDialogAsync(this);
            return _dialogResult;
        }
        /// <summary>
        /// Zobrazí obyčejné okno s obsahem.
        /// </summary>
        public async Task ShowWindow()
        {
            await Program.WindowManager.ShowWindowAsync(this);
        }
    }
}
