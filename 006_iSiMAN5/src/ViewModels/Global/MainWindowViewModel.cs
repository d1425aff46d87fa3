/*
 * Holds the state behind the main window: which screen fills its centre, the lazily created tab
 * container, the menu entries, snackbar notifications and the status bar's long-running message.
 * Init chooses the starting screen and fills the menu. Later screens open, find and close tabs
 * through ShowTab, CloseTab and the Find methods, which all share one TabsViewModel. Long-running
 * messages wait in a list and are shown one at a time: the first entry is displayed until it is
 * removed, and then the next entry takes its place. Closing the window shuts the whole program
 * down.
 */
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Menu;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Test;
using iSiMAN5.ViewModels.Project.Detail;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace iSiMAN5.ViewModels.Global
{
    public class MainWindowViewModel : WindowViewModelBase
    {
        private LongRunningMessage _currentLongRunningMessage;
        private TabsViewModel _tabs;
        private string _longRunningMessage;
        private Action _longRunningMessageClickAction;
        /// <summary>
        /// Each snackbar message stays visible for ten seconds unless it is dismissed first.
        /// </summary>
        private SnackbarMessageQueue _notifications = new SnackbarMessageQueue(TimeSpan.FromSeconds(10));
        private MainWindowContentViewModelBase _centerControl;
        private bool _isMenuOpened;
        private string _appUpdatedMessage;
        public ObservableCollection<MenuItem> MenuOptionItems { get; } = new ObservableCollection<MenuItem>();
        /// <summary>
        /// Pending messages in arrival order; the one on display stays in this list as well, so it
        /// is normally at index 0.
        /// </summary>
        private readonly List<LongRunningMessage> _longRunningMessages = new List<LongRunningMessage>();
        /// <summary>
        /// These start at MaxValue and keep that value until the view pushes its real size through
        /// the setters.
        /// </summary>
        private double _actualWidth = double.MaxValue;
        private double _actualHeight = double.MaxValue;

        public MainWindowViewModel()
        {
            WindowClosed += MainWindowClosed;
        }

        public string AssemblyVersion => Program.CurrentVersion.ToString(3);

        public string LicenseInfo => "Administrator";

        public string LongRunningMessage
        {
            get => _longRunningMessage;
            private set
            {
                if (string.Equals(_longRunningMessage, value, StringComparison.Ordinal)) return;
                _longRunningMessage = value;
                OnPropertyChanged();
            }
        }

        public Action LongRunningMessageClickAction
        {
            get => _longRunningMessageClickAction;
            private set
            {
                if (Equals(_longRunningMessageClickAction, value)) return;
                _longRunningMessageClickAction = value;
                OnPropertyChanged();
            }
        }

        public SnackbarMessageQueue Notifications
        {
            get => _notifications;
            private set
            {
                if (Equals(_notifications, value)) return;
                _notifications = value;
                OnPropertyChanged();
            }
        }

        public MainWindowContentViewModelBase CenterControl
        {
            get => _centerControl;
            set
            {
                if (Equals(_centerControl, value)) return;
                _centerControl = value;
                OnPropertyChanged();
            }
        }

        public bool IsMenuOpened
        {
            get => _isMenuOpened;
            set
            {
                if (_isMenuOpened == value) return;
                _isMenuOpened = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The cultures of the translation table, for the status bar's language combo box.
        /// </summary>
        public ObservableCollection<CultureInfo> LanguageCombobox => LocalizationHelper.Provider.AvailableCultures;

        /// <summary>
        /// The UI culture of the settings; choosing another one stores it there, and
        /// LocalizationHelper follows the change.
        /// </summary>
        public CultureInfo SelectedLanguageCombobox
        {
            get => Program.Settings.Culture;
            set
            {
                // The combo box passes null while its items are refilled.
                if (value == null || Equals(Program.Settings.Culture, value)) return;
                Program.Settings.Culture = value;
                OnPropertyChanged();
            }
        }

        public string AppUpdatedMessage
        {
            get => _appUpdatedMessage;
            internal set
            {
                if (string.Equals(_appUpdatedMessage, value, StringComparison.Ordinal)) return;
                _appUpdatedMessage = value;
                OnPropertyChanged();
            }
        }

        public double ActualWidth
        {
            get => _actualWidth;
            set
            {
                if (_actualWidth == value) return;
                _actualWidth = value;
                OnPropertyChanged();
            }
        }

        public double ActualHeight
        {
            get => _actualHeight;
            set
            {
                if (_actualHeight == value) return;
                _actualHeight = value;
                OnPropertyChanged();
            }
        }

        internal TabsViewModel TabsVM
        {
            get
            {
                // Created on first use, so the tab container exists only once something asks for
                // it; every tab method works on this one instance.
                if (_tabs == null) _tabs = new TabsViewModel();
                return _tabs;
            }
        }

        private void MainWindowClosed(object sender, EventArgs e)
        {
            // The main window's lifetime is the program's lifetime, so closing it ends the whole
            // program.
            Program.Shutdown();
        }

        /// <summary>
        /// Call this once. The screen chosen here replaces nothing, but each call appends two more
        /// entries to MenuOptionItems.
        /// </summary>
        public void Init()
        {
           // Test mode takes priority; otherwise the login screen is only reached after the
           // licence has been agreed.
           if (Program.TestMode)
            {
                CenterControl = new TestViewModel();
            }
            else if (Program.Settings.LicenseAgreed)
            {
                CenterControl = new LoginViewModel();
            }
            else
            {
                CenterControl = new LicenseViewModel();
            }

            MenuOptionItems.Add(LocalizationHelper.Localize(new MenuItem
            {
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.AccountCogOutline },
                Action = async () => await ShowDialog(new SettingsViewModel())
            }, "Settings", "Title"));

            MenuOptionItems.Add(LocalizationHelper.Localize(new MenuItem
            {
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.InformationVariant },
                Action = async () => await ShowAboutDialog()
            }, "About", "Title"));
        }

        public async void AssemblyVersionStatusBarClicked()
        {
            await ShowAboutDialog();
        }

        public void RunStatusbarInfoClickAction()
        {
            // Forwards the click to whichever screen currently fills the centre, so each screen
            // decides what its status bar info does.
            CenterControl.StatusBarInfoClickAction?.Invoke();
        }

        public void RunLongRunningMessageClickAction()
        {
            LongRunningMessageClickAction?.Invoke();
        }

        #region Messages

        public void Notify(string message, object actionContent = null, Action action = null)
        {
            // A no-op handler is put in place when none is given, so Enqueue always receives a
            // handler to call.
            if (action == null) action = () => { };
            // The button label falls back to the localized "Close" text, and whatever label is
            // used is shown upper-case.
            Notifications.Enqueue(message, (actionContent ?? LocalizationHelper.GetLocalized("Close", true)).ToString().ToUpper(), action);
        }

        public LongRunningMessage AddLongRunningMessage(string message, Action clickAction = null)
        {
            var lrm = new LongRunningMessage(message, clickAction);
            _longRunningMessages.Add(lrm);
            // The new entry is only shown at once if nothing else is on display; otherwise it
            // waits behind the current message.
            EnqueueLongRunningMessage();
            return lrm;
        }

        public void RemoveLongRunningMessage(LongRunningMessage lrm)
        {
            if (_longRunningMessages.Contains(lrm)) _longRunningMessages.Remove(lrm);
            // Removing a message that is merely waiting leaves the display unchanged. Removing the
            // one on display clears it, and the following call promotes the next entry; for
            // example, after adding A and then B, removing A shows B.
            if (_currentLongRunningMessage == lrm)
            {
                _currentLongRunningMessage = null;
                LongRunningMessage = null;
                LongRunningMessageClickAction = null;
            }
            EnqueueLongRunningMessage();
        }

        #endregion

        #region Show Tab

        public void MenuItemClick(ItemClickEventArgs args)
        {
            if (args.ClickedItem is MenuItem menuItem)
            {
                menuItem.Action?.Invoke();
            }
            // The menu closes after every click, even when the clicked item is not a MenuItem.
            IsMenuOpened = false;
        }

        public async Task ShowWhatsNew()
        {
            try
            {
                var vm = new WhatsNewViewModel();
                await ShowDialog(vm);
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Calling this with no view model just brings the tab container back into the centre, for
        /// example after login, without adding or activating any tab.
        /// </summary>
        public void ShowTab(MainWindowContentViewModelBase vm = null, bool typeOnlyOnce = false)
        {
            if (vm != null)
            {
                // With typeOnlyOnce, an existing tab of the same runtime type is activated
                // instead, and the passed instance is dropped without being added.
                if (typeOnlyOnce && TabsVM.Tabs.Where(x => x.GetType() == vm.GetType()).Count() > 0)
                {
                    vm = TabsVM.Tabs.Where(x => x.GetType() == vm.GetType()).FirstOrDefault();
                    TabsVM.ActiveTab = vm;
                }
                else
                {
                    // Passing an instance that is already open only activates it, so the same
                    // object never appears twice in Tabs.
                    if (!TabsVM.Tabs.Contains(vm)) TabsVM.Tabs.Add(vm);
                    TabsVM.ActiveTab = vm;
                }

            }
            // This runs on every path, so any screen that was in the centre, such as login, is
            // replaced by the tab container.
            CenterControl = TabsVM;
        }

        public void CloseTabs(Func<MainWindowContentViewModelBase, bool> predicate)
        {
            // The matches are copied first because CloseTab removes items from Tabs, and the loop
            // must not enumerate a collection it is changing.
            foreach (var vm in TabsVM.Tabs.Where(predicate).ToList())
            {
                CloseTab(vm);
            }
        }

        public void CloseTab(MainWindowContentViewModelBase vm)
        {
            if (TabsVM.Tabs.Contains(vm))
            {
                TabsVM.Tabs.Remove(vm);
                if (TabsVM.ActiveTab == vm)
                {
                    // Closing the active tab activates the first remaining tab, or sets it to null
                    // when no tabs are left.
                    TabsVM.ActiveTab = TabsVM.Tabs.FirstOrDefault();
                }
            }
        }

        public List<MainWindowContentViewModelBase> FindTab(Func<MainWindowContentViewModelBase, bool> predicate)
        {
            return TabsVM.Tabs.Where(predicate).ToList();
        }

        public ProjectDetailViewModel FindProjectTab(ProjectDto project, IDatabase database)
        {
            return FindTab(x =>
            {
                if (x is ProjectDetailViewModel pvm)
                {
                    // The database is compared with == on an interface type, which means reference
                    // equality, so the same project opened from another database instance counts
                    // as a different tab.
                    if (pvm.Project.Guid == project.Guid && pvm.Database == database) return true;
                }
                return false;
            }).FirstOrDefault() as ProjectDetailViewModel;
        }

        public HomeViewModel FindHomeTab()
        {
            return FindTab(x =>
            {
                if(x is HomeViewModel) { return true; }
                return false;
            }).FirstOrDefault() as HomeViewModel;
        }

        public void RunMultimediaPathIconClickAction()
        {
            CenterControl?.MultimediaPathIconClickAction?.Invoke();
        }
        #endregion

        #region Utils

        private void EnqueueLongRunningMessage()
        {
            // A message is only promoted when nothing is on display, which keeps exactly one
            // message visible at a time.
            if (_currentLongRunningMessage == null && _longRunningMessages.Count > 0)
            {
                var message = _longRunningMessages[0];
                _currentLongRunningMessage = message;
                LongRunningMessage = message.Message;
                LongRunningMessageClickAction = message.ClickAction;
            }
        }

        private async Task ShowAboutDialog()
        {
            // The about view model is disposed once its dialog has closed.
            using (var vm = new AboutViewModel())
            {
                await ShowDialog(vm);
            }
        }

        #endregion


    }
}
