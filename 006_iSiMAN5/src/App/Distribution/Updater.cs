/*
 * Installs application updates through Squirrel, downloads translation updates, and reports the
 * outcome through events and change-notifying properties. UpdateApp always downloads the
 * translation file. It also runs the Squirrel update in parallel, but only when the app is
 * installed, which is detected by an Update.exe one folder above the executable. Both results are
 * combined into an UpdateFinishedEventArgs and raised as UpdateFinished. A one-shot timer repeats
 * the check after the given interval until an application update has been applied. Init is called
 * first during startup so that Squirrel's install, update and uninstall hooks can manage shortcuts
 * and the data folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Base;
using log4net;
using Squirrel;
using CalroNia.Wpf.Tools;

namespace iSiMAN5.App.Distribution
{
    internal class UpdateFinishedEventArgs : EventArgs
    {
        public bool AppUpdated { get; private set; }

        public Version AppVersion { get; private set; }

        public Exception AppUpdateException { get; set; }

        public bool LocalizationUpdated { get; private set; }

        /// <summary>
        /// Failure result: neither an app nor a localization update is reported, and the exception
        /// is kept for listeners.
        /// </summary>
        public UpdateFinishedEventArgs(Exception appUpdateException)
        {
            AppUpdated = false;
            LocalizationUpdated = false;
            AppUpdateException = appUpdateException;
        }

        /// <summary>
        /// The app counts as updated only when Squirrel returned an entry newer than the running
        /// assembly. For example, an entry of 5.2.0 while 5.1.3 runs sets AppUpdated and
        /// AppVersion. A null entry, or one equal or older, leaves AppUpdated false and AppVersion
        /// null.
        /// </summary>
        public UpdateFinishedEventArgs(ReleaseEntry re, bool localizationUpdated)
        {
            if (re != null && re.Version.Version > Program.CurrentVersion)
            {
                AppUpdated = true;
                AppVersion = re.Version.Version;
            }

            LocalizationUpdated = localizationUpdated;
        }
    }

    internal class Updater : NotifyPropertyChangedBase, IDisposable
    {
        public delegate void UpdateFinishedHandler(UpdateFinishedEventArgs e);
        public delegate void UpdateStartedHandler();

        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private UpdateManager _updateManager;
        private bool _appUpdated;
        private Version _appUpdatedVersion;
        private bool _updateRunning;
        private UpdateFinishedEventArgs _lastUpdateResult;

        /// <summary>
        /// AutoReset is false, so the timer fires once per Start; each UpdateApp call re-arms it.
        /// </summary>
        private readonly Timer _repeatTimer = new Timer() { AutoReset = false };

        public Updater()
        {
            // The timer starts a fresh check with no delay and passes its own interval back as
            // repeatAfter, which keeps the cycle going on the shared Program.Updater instance.
            // Math.Floor turns the double interval into whole milliseconds.
            _repeatTimer.Elapsed += (o, e) => Task.Run(() => Program.Updater.UpdateApp(0, (int)Math.Floor(_repeatTimer.Interval)));
        }

        private UpdateManager UpdateManager
        {
            // Created lazily and cached. For a copy that is not a Squirrel install this yields
            // null, and no manager is created.
            get { return _updateManager ?? (IsInstalledApp() ? _updateManager = new UpdateManager(Program.Constants.UPDATE_URL) : null); }
        }

        public bool AppUpdated
        {
            get { return _appUpdated; }
            private set
            {
                if (_appUpdated == value)
                {
                    return;
                }
                _appUpdated = value;
                OnPropertyChanged(nameof(AppUpdated));
            }
        }

        public Version AppUpdatedVersion
        {
            get { return _appUpdatedVersion; }
            private set
            {
                if (_appUpdatedVersion == value)
                {
                    return;
                }
                _appUpdatedVersion = value;
                OnPropertyChanged(nameof(AppUpdatedVersion));
            }
        }

        public bool UpdateRunning
        {
            get { return _updateRunning; }
            private set
            {
                if (_updateRunning == value)
                {
                    return;
                }
                _updateRunning = value;
                OnPropertyChanged(nameof(UpdateRunning));
            }
        }

        public UpdateFinishedEventArgs LastUpdateResult
        {
            get { return _lastUpdateResult; }
            private set
            {
                if (Equals(_lastUpdateResult, value))
                {
                    return;
                }
                _lastUpdateResult = value;
                OnPropertyChanged(nameof(LastUpdateResult));
            }
        }

        /// <summary>
        /// Both delay and repeatAfter are in milliseconds; at startup they are 20000 before the
        /// first check and 3600000 between checks.
        /// </summary>
        public async Task UpdateApp(int delay = 0, int repeatAfter = 0)
        {
            // Once an update is installed, no further check runs, and no repeat is scheduled
            // because this returns before the timer code.
            if (AppUpdated)
            {
                return;
            }

            if (delay > 0)
            {
                await Task.Delay(delay);
            }

            // A check already in progress is not started twice, but the repeat timer below is
            // still re-armed.
            if (!UpdateRunning)
            {
                OnUpdateStarted();

                _log.Info("Update check started.");
                UpdateRunning = true;
                try
                {
                    Task<ReleaseEntry> checkForAppUpdate = null;
                    // The translation download starts on a worker thread at once, so it overlaps
                    // with the Squirrel update.
                    Task<bool> checkForLocalizationUpdate = Task.Run(() => UpdateLocalization());
                    if (IsInstalledApp())
                    {
                        checkForAppUpdate = UpdateManager.UpdateApp();
                        await Task.WhenAll(checkForAppUpdate, checkForLocalizationUpdate);
                    }
                    else
                    {
                        _log.Info("This app is not installed. Only localization update will run.");
                        await checkForLocalizationUpdate;
                    }

                    // When the app is not installed, checkForAppUpdate stays null, so only the
                    // localization result is reported. Reading Result does not block because both
                    // tasks were already awaited.
                    UpdateFinishedEventArgs args = new UpdateFinishedEventArgs(checkForAppUpdate?.Result, checkForLocalizationUpdate.Result);
                    OnUpdateFinished(args);
                    if (args.AppUpdated)
                    {
                        _log.Info("App updated to version " + args.AppVersion.ToString(3));
                    }
                    _log.Info("Update check finished.");
                }
                catch (Exception ex)
                {
                    // Any failure, Squirrel's included, is logged as a warning and still raised
                    // through UpdateFinished, so listeners can remove their progress message.
                    _log.Warn("Update check failed.", ex);
                    OnUpdateFinished(new UpdateFinishedEventArgs(ex));
                }

                UpdateRunning = false;
            }

            // Repeats are scheduled only while no app update is pending; Interval is set before
            // Start so the new value applies.
            if (repeatAfter > 0 && !AppUpdated)
            {
                _repeatTimer.Interval = repeatAfter;
                _repeatTimer.Start();
            }
        }

        public async Task UninstallApp()
        {
            if (IsInstalledApp())
            {
                await UpdateManager.FullUninstall();
            }

            Program.Shutdown();
        }

        /// <summary>
        /// Releases the cached update manager before asking Squirrel to restart the application.
        /// </summary>
        public void RestartApp()
        {
            Dispose();
            UpdateManager.RestartApp();
        }

        public void Init()
        {
            // On install and on update the shortcut for this executable is created again. On
            // uninstall, the user data folder is deleted before the shortcut is removed.
            SquirrelAwareApp.HandleEvents(
                onInitialInstall: (v) => UpdateManager.CreateShortcutForThisExe(),
                onAppUpdate: (v) => UpdateManager.CreateShortcutForThisExe(),
                onAppUninstall: (v) =>
                {
                    Program.DeleteDataDir();
                    UpdateManager.RemoveShortcutForThisExe();
                }
            );
        }

        public async Task<bool> WhatsNewFileExists()
        {
            // Waits at most 4000 ms; the URL depends on the current culture setting.
            return await Io.UrlExistsAsync(GetWhatsNewUrl(), 4000);
        }

        public string GetWhatsNewContent()
        {
            try
            {
                return Io.DownloadString(GetWhatsNewUrl());
            }
            catch (Exception ex)
            {
                _log.Error("What's new downloading failed.", ex);
            }

            return null;
        }

        public string GetAppPath()
        {
            if (IsInstalledApp())
            {
                // Points to the executable named after the application in Squirrel's root
                // directory, not in a versioned subfolder.
                return Path.Combine(UpdateManager.RootAppDirectory, $"{UpdateManager.ApplicationName}.exe");
            }

            return null;
        }

        public event UpdateFinishedHandler UpdateFinished;

        /// <summary>
        /// AppUpdated and AppUpdatedVersion are set before the event fires, so handlers already see
        /// the new state. Each result is a new object, so LastUpdateResult changes and notifies on
        /// every call.
        /// </summary>
        private void OnUpdateFinished(UpdateFinishedEventArgs args)
        {
            UpdateRunning = false;
            if (args.AppUpdated)
            {
                AppUpdated = true;
                AppUpdatedVersion = args.AppVersion;
            }
            LastUpdateResult = args;

            UpdateFinished?.Invoke(args);
        }

        public event UpdateStartedHandler UpdateStarted;

        private void OnUpdateStarted()
        {
            UpdateStarted?.Invoke();
        }

        private bool IsInstalledApp()
        {
            // Squirrel puts Update.exe in the root folder, one level above the versioned folder
            // holding the executable; its presence is the only test for an installed copy.
            return File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "..", "Update.exe"));
        }

        private bool UpdateLocalization()
        {
            try
            {
                string uri = Program.Constants.LOCALIZATION_UPDATE_URL;
                // Checks reachability within 4000 ms first; a missing file returns false without
                // any download.
                if (Io.UrlExists(uri, 4000))
                {
                    string newLocalization = Io.DownloadString(uri);
                    using (MemoryStream cultureInfoStream = new MemoryStream(Encoding.UTF8.GetBytes(newLocalization)))
                    {
                        // UpdateProvider's answer about whether anything changed becomes this
                        // method's result.
                        bool updated = LocalizationHelper.UpdateProvider(cultureInfoStream);
                        if (updated)
                        {
                            _log.Info("Localization updated.");
                        }
                        return updated;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Localization update failed.", ex);
            }

            return false;
        }

        private string GetWhatsNewUrl()
        {
            // The lowercased culture name fills {0}; for example, culture "de-DE" gives
            // news_de-de.txt.
            return string.Format(Program.Constants.WHATS_NEW_FILE_URL, Program.Settings.CultureName.ToLower());
        }

        public void Dispose()
        {
            // Disposes only a manager that already exists, without creating one through the
            // property.
            _updateManager?.Dispose();
        }
    }
}
