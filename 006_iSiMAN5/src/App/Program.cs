using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Map.Transformation;
using iSiMAN5.App.Distribution;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Queries;
using iSiMAN5.Data;
using iSiMAN5.Properties;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global;
using log4net;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using CalroNia.Wpf.Tools;
using Syncfusion.Licensing;

namespace iSiMAN5.App
{
    internal static class Program
    {
        internal static class Constants
        {
            public const string DEFAULT_BACKUP_FOLDER = "Backup";

            public const string UPDATE_URL = "https://www.updates.example/iSi5/";
            public const string WHATS_NEW_FILE_URL = "https://www.updates.example/iSi5/news/news_{0}.txt";
            public const string LOOKUPTABLES_URL = "https://www.updates.example/iSi5/lookuptables/lookuptables_{0}.xml";
            public const string QUERIES_URL = "https://www.updates.example/iSi5/queries/queries_{0}.xml";
            public const string CHARTS_URL = "https://www.updates.example/iSi5/charts/charts_{0}.xml";
            public const string LOCALIZATION_UPDATE_URL = "https://www.updates.example/iSi5/localization/localization.xml";
            public const int UPDATE_DELAY = 20000;
            public const int UPDATE_REPEAT_INTERVAL = 60 * 60 * 1000;

            public const string SETTINGS_FILENAME = "settings.xml";
            public const string PDF_VIEWER_SETTINGS_FILENAME = "PdfViewerSettings.xml";

            public const string LOCALIZATION_FILENAME = "localization.xml";

            public const int HISTORY_ITEMS_LIMIT = 15;

            public static readonly Version MIN_SUPPORTED_ISILITE_DB_VERSION = new Version("2.9");
            public const string SQLITE_FILENAME = @"iSiMan.db";
            public const string ISILITE_FILENAME = @"datasdf.sdf";

            public const string EXPORT_XLSX_FILENAME = "Export.xlsx";
            public const string EXPORT_SHP_FILENAME = "Export.shp";
            public const string EXPORT_LOOKUPTABLES = "Lookuptables.xml";
            public const string EXPORT_QUERIES = "Queries.xml";
            public const string EXPORT_CHARTS = "Charts.xml";
            public const string EXPORT_CHART_IMAGE = "Chart.png";
            public const string EXPORT_MAP_IMAGE = "Map.png";
            public const string EXPORT_MAP_PDF = "Map.pdf";
            public const string EXPORT_PRINT_PDF = "Print.pdf";
            public const string EXPORT_PRINT_IMAGE = "Print.png";
            public const string EXPORT_XML = "Export.xml";

            public const string TEMP_FOLDER_NAME = "Temp";

            public const int DRAG_START_WAIT_INTERVAL = 1500;
            public const int IN_LIMIT = 1000;
            public const int GIS_MIN_WHEEL_DELAY = 100;
        }

        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly List<string> NATIVE_LIBS = new List<string>()
        {
            "libHarfBuzzSharp.dll",
            "libSkiaSharp.dll",
        };

        private static readonly Mutex _appMutex = new Mutex(false, "1A93EA6B-5832-40C4-8537-12697314226B");

        private static string _dataDir = null;
        private static string _tempDir = null;
        private static WindowManager _windowManager = null;
        private static MainWindowViewModel _mainWindowViewModel = null;

        public static string DataDir
        {
            get
            {
                if (_dataDir == null)
                {
                    string dataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    try
                    {
                        dataDir = Path.Combine(dataDir, Assembly.GetCallingAssembly().GetName().Name);
                        if (!Directory.Exists(dataDir))
                        {
                            Directory.CreateDirectory(dataDir);
                        }
                        _dataDir = dataDir;
                    }
                    catch (Exception ex)
                    {
                        throw new ISiManException($"Unable to create data dir in {dataDir}.", ex);
                    }
                }

                return _dataDir;
            }
        }

        public static string TempDir
        {
            get
            {
                if (_tempDir == null)
                {
                    string tempDir = Path.Combine(DataDir, Constants.TEMP_FOLDER_NAME);
                    try
                    {
                        if (!Directory.Exists(tempDir))
                        {
                            Directory.CreateDirectory(tempDir);
                        }
                        _tempDir = tempDir;
                    }
                    catch (Exception ex)
                    {
                        throw new ISiManException($"Unable to create temp dir in {tempDir}.", ex);
                    }
                }

                return _tempDir;
            }
        }

        public static Updater Updater { get; } = new Updater();

        public static WindowManager WindowManager => _windowManager ?? (_windowManager = new WindowManager());

        public static MainWindowViewModel MainWindowViewModel => _mainWindowViewModel ?? (_mainWindowViewModel = new MainWindowViewModel());

        public static Settings Settings { get; private set; }

        public static Version CurrentVersion => Assembly.GetEntryAssembly().GetName().Version;

        public static FileVersionInfo VersionInfo => FileVersionInfo.GetVersionInfo(ExePath);

        public static string ExePath => Assembly.GetEntryAssembly().Location;

        public static bool DesignMode => !(Application.Current is App);

        public static DateTime BuildDate => DateTime.Parse(Resources.BuildDate);

        public static bool IsWin10OrHigher { get; } = Environment.OSVersion.Version.Major >= 10;

        public static ISiMANThemeHelper ThemeHelper { get; } = new ISiMANThemeHelper();

        public static TransformationNTS Transformation { get; } = new TransformationNTS();

        public static bool IsWindowsXamlHostAvailable { get; internal set; } = true;

        internal static bool TestMode
        {
#if DEBUG
            get { return true; }
#else
            get { return false; }
#endif
        }

        public static void Start()
        {
            try
            {
                Updater.Init();
                Task.Run(() => Configuration.Init());
                Settings = Settings.Load(Constants.SETTINGS_FILENAME, DataDir);

                if (Settings.OneInstance)
                {
                    bool appMutexTaken = true;
                    try
                    {
                        appMutexTaken = _appMutex.WaitOne(200, false);
                    }
                    catch (AbandonedMutexException)
                    {
                    }

                    if (!appMutexTaken)
                    {
                        Process currentProcess = Process.GetCurrentProcess();
                        ProcessHelper.FocusProcess(currentProcess.ProcessName, currentProcess);
                        Shutdown();
                        return;
                    }
                }

                LocalizationHelper.Init();
                Korzh.EasyQuery.Wpf.License.Key = "YOUR-EASYQUERY-LICENSE-KEY";
                QueryManagerService.LoadEasyQueryLocalization();
                ThemeHelper.InitTheme();
                Settings.PropertyChanged += (o, e) =>
                {
                    if (e.PropertyName == nameof(Settings.ThemeDark))
                    {
                        ThemeHelper.SetBaseTheme(Settings.ThemeDark);
                    }
                    else if (e.PropertyName == nameof(Settings.PrimaryColor))
                    {
                        ThemeHelper.SetPrimaryColor(Settings.PrimaryColor);
                    }
                    else if (e.PropertyName == nameof(Settings.AccentColor))
                    {
                        ThemeHelper.SetAccentColor(Settings.AccentColor);
                    }
                };

                WindowManager.ShowWindowAsync(MainWindowViewModel, null, null);

                Task.Run(() => BackgroundInit());
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                Shutdown();
            }
        }

        public static void End()
        {
            Updater?.Dispose();
            CleanTemp();
            try
            {
                _appMutex.ReleaseMutex();
            }
            catch (Exception)
            {
            }
        }

        public static void DeleteDataDir()
        {
            try
            {
                if (Directory.Exists(DataDir))
                {
                    log4net.LogManager.Shutdown();
                    Directory.Delete(DataDir, true);
                    _dataDir = null;
                }
            }
            catch (Exception)
            {
            }
        }

        public static WindowViewModelBase GetActiveWindow()
        {
            return Application.Current.Windows.OfType<MetroWindow>()
                .Where(x => x.IsActive && x.DataContext is WindowViewModelBase)
                .Select(x => x.DataContext as WindowViewModelBase)
                .FirstOrDefault();
        }

        public static void Shutdown()
        {
            Application.Current.Shutdown();
        }

        private static void BackgroundInit()
        {
            if (Settings.LastVersion == null)
            {
                Settings.LastVersion = CurrentVersion;
            }
            else if (Settings.LastVersion < CurrentVersion)
            {
                Task.Run(async () =>
                {
                    if (await Updater.WhatsNewFileExists())
                    {
                        MainWindowViewModel.Notify(LocalizationHelper.GetLocalized("Messages.SuccessfullyUpdated", CurrentVersion.ToString(3)),
                            LocalizationHelper.GetLocalized("SeeWhatsNew", true), async () => await MainWindowViewModel.ShowWhatsNew());
                    }
                    else
                    {
                        MainWindowViewModel.Notify(LocalizationHelper.GetLocalized("Messages.SuccessfullyUpdated", CurrentVersion.ToString(3)), null, null);
                    }
                });
                Settings.LastVersion = CurrentVersion;
            }

            InitLibs();

            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            Configuration.LocalizationHandler = key => LocalizationHelper.GetLocalized(key, false);
            Configuration.UsernameHandler = () => Settings.Inspector;

            FastReportHelper.InitFastReport();

            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(WPFLocalizeExtension.Engine.LocalizeDictionary.Culture))
                {
                    QueryManagerService.LoadEasyQueryLocalization();
                    FastReportHelper.LoadLocalization();
                }
            };
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.DefaultProvider.ProviderChanged += (o, e) =>
            {
                QueryManagerService.LoadEasyQueryLocalization();
                FastReportHelper.LoadLocalization();
            };
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.DefaultProvider.ValueChanged += (o, e) =>
            {
                if (e.Key != null && e.Key.StartsWith("EasyQuery."))
                {
                    QueryManagerService.LoadEasyQueryLocalization();
                }
            };

            CleanTemp();

            LongRunningMessage updatingMessage = null;
            Updater.UpdateStarted += () => updatingMessage = MainWindowViewModel.AddLongRunningMessage(LocalizationHelper.GetLocalized("Updating", true), MainWindowViewModel.AssemblyVersionStatusBarClicked);
            Updater.UpdateFinished += (args) =>
            {
                if (args.AppUpdated)
                {
                    MainWindowViewModel.Notify(LocalizationHelper.GetLocalized("Messages.Updated", args.AppVersion.ToString(3)), LocalizationHelper.GetLocalized("Restart", true), () => Updater.RestartApp());
                    MainWindowViewModel.AppUpdatedMessage = LocalizationHelper.GetLocalized("Messages.Updated", args.AppVersion.ToString(3));
                }

                if (updatingMessage != null)
                {
                    MainWindowViewModel.RemoveLongRunningMessage(updatingMessage);
                    updatingMessage = null;
                }
            };
            if (Settings.AutoUpdate)
            {
                Task.Run(() => Updater.UpdateApp(Constants.UPDATE_DELAY, Constants.UPDATE_REPEAT_INTERVAL));
            }
        }

        private static void CleanTemp()
        {
            try
            {
                if (Directory.Exists(TempDir))
                {
                    Io.DeleteDir(TempDir);
                    _tempDir = null;
                }
            }
            catch (Exception ex)
            {
                _log.Warn($"Unable to clean temp dir in {TempDir}.", ex);
            }
        }

        private static void InitLibs()
        {
            try
            {
                string executingDir = Path.GetDirectoryName(ExePath);
                string archDesc = Environment.Is64BitProcess ? "x64" : "x86";
                foreach (var file in NATIVE_LIBS)
                {
                    string sourceFile = Path.Combine(executingDir, archDesc, file);
                    string destFile = Path.Combine(executingDir, file);
                    if (!File.Exists(destFile) && File.Exists(sourceFile))
                    {
                        File.Copy(sourceFile, destFile);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }
    }
}
