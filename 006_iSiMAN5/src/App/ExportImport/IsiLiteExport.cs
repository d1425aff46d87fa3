/*
 * Exports a project into a temporary lightweight database file, then moves that file to the target
 * path. Export builds the temporary database, fills it with project settings and then with data,
 * and reports progress in fixed bands: 1, 5, 5–20, 20–95 and 100. Failures are not thrown to the
 * caller. They go to log4net and to the user-facing ExportLog text. In every case the target
 * database is disposed and the temporary file is deleted at the end.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data;
using iSiMAN5.Data.Databases;
using log4net;
using CalroNia.Wpf;
using CalroNia.Wpf.Data;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;

namespace iSiMAN5.App.ExportImport
{
    public partial class IsiLiteExport : IDisposable
    {
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private DAL _targetDatabase;
        private string _tempDatabasePath;
        private readonly IDatabase _sourceDatabase;
        private StringBuilder _exportLogBuilder;
        private readonly Dictionary<string, Guid> _dictUdf = new Dictionary<string, Guid>();
        private readonly Dictionary<string, Guid> _dictContractor = new Dictionary<string, Guid>();
        private readonly Dictionary<Guid, int> _dictKu = new Dictionary<Guid, int>();
        private readonly Dictionary<Guid, (int key, int codeKey)> _dictTyp = new Dictionary<Guid, (int key, int codeKey)>();
        private readonly Dictionary<Guid, (int segmentKey, int ownershipKey, int ownershipKindKey)> _dictPlocha = new Dictionary<Guid, (int segmentKey, int ownershipKey, int ownershipKindKey)>();

        public IsiLiteExport(IDatabase sourceDatabase)
        {
            _sourceDatabase = sourceDatabase;
        }

        /// <summary>
        /// Null until the first AddToExportLog call creates the builder, so a null result means
        /// nothing was logged.
        /// </summary>
        public string ExportLog => _exportLogBuilder?.ToString();

        public bool StemCircumference { get; set; }

        public async Task Export(ProjectDto project, string targetPath, IList<LevelDto> checkedLevels, CoordinateSystem coordinateSystem, Filter filter, Dictionary<string, List<Guid>> filterData, bool exportAttachments, string attachmentsPath, IProgress<ProgressState> progressReporter)
        {
            const int progressValue1 = 1;
            const int progressValue2 = 5;
            const int progressValue3 = 20;
            const int progressValue4 = 95;
            const int progressValue5 = 100;

            try
            {
                progressReporter.Report(new ProgressState(LocalizationHelper.GetLocalized("Messages.DatabaseCreating"), progressValue1));
                CreateTempDatabase();
                progressReporter.Report(new ProgressState(LocalizationHelper.GetLocalized("Messages.DatabaseCreating"), progressValue2));

                // Scales the settings step's 0–100 progress into the 5–20 band; the decimal cast
                // keeps fractions, so 33 becomes 5 + 495/100 = 9.95.
                await ExportProjectSettings(project, checkedLevels, new Progress<int>(progress => progressReporter.Report(new ProgressState(LocalizationHelper.GetLocalized("Messages.ExportingProjectSettings"), 5 + (decimal)(15 * progress) / 100))));
                progressReporter.Report(new ProgressState(progressValue3));

                // Scales the data step's 0–100 progress into the 20–95 band, so 50 becomes 20 +
                // 3750/100 = 57.5.
                await ExportData(project, coordinateSystem, filter, filterData, exportAttachments, attachmentsPath, new Progress<int>(progress => progressReporter.Report(new ProgressState(LocalizationHelper.GetLocalized("Messages.ExportingData"), 20 + (decimal)(75 * progress) / 100))));
                progressReporter.Report(new ProgressState(progressValue4));

                // The target database is disposed before the move so that the temporary file can
                // be moved.
                _targetDatabase?.Dispose();
                // File.Move throws when the destination already exists, so any existing file at
                // the target is deleted first.
                if (System.IO.File.Exists(targetPath))
                {
                    System.IO.File.Delete(targetPath);
                }

                // After the move the temporary path no longer exists, so DeleteTempDatabase in the
                // finally block finds nothing to delete.
                System.IO.File.Move(_tempDatabasePath, targetPath);
                progressReporter.Report(new ProgressState(progressValue5));
            }
            catch (Exception ex)
            {
                // The exception is swallowed here, and the caller learns of the failure only
                // through the fatal entry in ExportLog.
                _log.Error(ex);
                AddToExportLog(LocalizationHelper.GetLocalized("Messages.ExportFatalError", ex.GetAllMessages(" ")), true);
            }
            finally
            {
                // Cleanup runs after both success and failure; an error during cleanup reaches
                // only log4net and never ExportLog.
                try
                {
                    _targetDatabase?.Dispose();
                    DeleteTempDatabase();
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }
        }

        private void CreateTempDatabase()
        {
            // The path is stored before the database is created, so cleanup can still delete the
            // file if ISiLite.Create throws.
            _tempDatabasePath = Io.CreateTempFile(Program.TempDir, ".sdf");
            _targetDatabase = ISiLite.Create(_tempDatabasePath);
        }

        private void DeleteTempDatabase()
        {
            try
            {
                // The path is empty or null if the export failed before CreateTempDatabase
                // assigned it.
                if (!string.IsNullOrEmpty(_tempDatabasePath) && System.IO.File.Exists(_tempDatabasePath))
                {
                    System.IO.File.Delete(_tempDatabasePath);
                }
            }
            catch (Exception)
            {
                //ignored
            }
        }

        private void AddToExportLog(string message, bool fatal = false)
        {
            // The first entry creates the builder, and each later entry is preceded by two line
            // breaks, leaving a blank line between entries.
            if (_exportLogBuilder == null)
            {
                _exportLogBuilder = new StringBuilder();
            }
            else
            {
                _exportLogBuilder.AppendLine();
                _exportLogBuilder.AppendLine();
            }
            // Fatal entries get a leading asterisk and the localized error label, warnings get the
            // warning label, and the line is formatted as "label: message".
            var logType = fatal ? "* " + LocalizationHelper.GetLocalized("Messages.Error") : LocalizationHelper.GetLocalized("Messages.Warning");
            _exportLogBuilder.AppendFormat("{0}: {1}", logType, message);
        }
    }
}
