/*
 * Imports data from the survey database into the project, in three separate steps. One step turns
 * the single row of mandatory-field flags into the comma-separated mandatory field lists for trees
 * and tree groups. Another copies the option texts of one custom field into its settings. The last
 * rebuilds the three-level area hierarchy and bulk-inserts it. The level import fills KuMapping,
 * TypMapping and PlochaMapping in parent-before-child order, so each child pass can resolve its
 * parent, and orphans are logged and skipped.
 */
using iSiMAN5.Data.Models;
using CalroNia.Wpf.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.ExportImport
{
    public partial class IsiLiteImport : IDisposable
    {
        /// <summary>
        /// Only the first row of mandatoryFields is read. Both lists start empty, so with no rows
        /// both settings end up null.
        /// </summary>
        private void ImportMandatoryFields(ProjectSettings projectSettings, DataTable mandatoryFields)
        {
            var treeMandatories = new List<string>();
            var treeGroupMandatories = new List<string>();
            if (mandatoryFields.Rows.Count > 0)
            {
                var row = mandatoryFields.Rows[0];
                foreach (DataColumn column in mandatoryFields.Columns)
                {
                    // Only columns whose value converts to true are considered. Each switch case
                    // ends with continue, so a known column never reaches the custom-field lookup
                    // below.
                    if (row[column].Convert<bool>())
                    {
                        // Column names are upper-cased, so matching ignores case. Each known
                        // column adds one tree property name, and RFID is the only known column
                        // that also adds to the tree group list.
                        switch (column.ColumnName.ToUpper())
                        {
                            case "VYSKA":
                                treeMandatories.Add("Height");
                                continue;
                            case "PRUMER1":
                                treeMandatories.Add("StemDiam1");
                                continue;
                            case "PRUMER2":
                                treeMandatories.Add("StemDiam2");
                                continue;
                            case "PRUMER3":
                                treeMandatories.Add("StemDiam3");
                                continue;
                            case "PERSPEKTIVA":
                                treeMandatories.Add("Longevity");
                                continue;
                            case "GPS_A":
                                treeMandatories.Add("GpsLatitude");
                                continue;
                            case "GPS_B":
                                treeMandatories.Add("GpsLongitude");
                                continue;
                            case "VYSKA_KORUNY":
                                treeMandatories.Add("CrownBase");
                                continue;
                            case "PRUMET_KORUNY":
                                treeMandatories.Add("CrownDiam");
                                continue;
                            case "FYZIOLOGICKE_STARI":
                                treeMandatories.Add("AgeClass");
                                continue;
                            case "RFID":
                                treeMandatories.Add("Tag");
                                treeGroupMandatories.Add("Tag");
                                continue;
                            case "KORENOVA_MISA":
                                treeMandatories.Add("TreeSite");
                                continue;
                            case "ASFALT":
                                treeMandatories.Add("SurfaceSealing");
                                continue;
                            case "ZHUTNENI":
                                treeMandatories.Add("Compaction");
                                continue;
                            case "SADOVNICKA_HODNOTA":
                                treeMandatories.Add("TotalResult");
                                continue;
                        }
                        // Any other flagged column starting with T or N is treated as a
                        // custom-field code. It is matched against UdfSettings by its lower-cased
                        // name, for example column "T3" matches Code "t3". A match adds "UDF" plus
                        // the field's Guid to both lists. Unmatched columns are silently ignored.
                        if (column.ColumnName.ToUpper().StartsWith("T") || column.ColumnName.ToUpper().StartsWith("N"))
                        {
                            var udf = projectSettings.UdfSettings.FirstOrDefault(x => x.Code == column.ColumnName.ToLower());
                            if (udf != null)
                            {
                                treeMandatories.Add("UDF" + udf.Guid);
                                treeGroupMandatories.Add("UDF" + udf.Guid);
                            }
                        }
                    }
                }
            }
            // An empty list stores null rather than an empty string, so "no mandatory fields" is
            // always null.
            projectSettings.TreeMandatoryFields = treeMandatories.Count > 0 ? string.Join(",", treeMandatories) : null;
            projectSettings.TreeGroupMandatoryFields = treeGroupMandatories.Count > 0 ? string.Join(",", treeGroupMandatories) : null;
        }

        /// <summary>
        /// Merges the option rows whose NUMBER equals index into the given custom field's options.
        /// An existing option whose Value equals the row TEXT is updated in place, otherwise a new
        /// one is appended. Options with no matching row are left untouched, and duplicate texts
        /// collapse into one option.
        /// </summary>
        private void ImportUdfOptions(ProjectUdfSettings udfSettings, int index, DataTable c_udf_t)
        {
            foreach (var udfT in c_udf_t.AsEnumerable().Where(x => x.Field<int>("NUMBER") == index))
            {
                var text = udfT.Field<string>("TEXT");
                var existing = udfSettings.UdfOptions.FirstOrDefault(x => x.Value == text);
                if (existing == null)
                {
                    existing = new UdfOption();
                    udfSettings.UdfOptions.Add(existing);
                }
                existing.Value = text;
                existing.BrinonorId = udfT.Field<int?>("EXTERNAL_ID");
                // Each touched option takes the field's own RecordState.
                existing.RecordState = udfSettings.RecordState;
            }
        }

        /// <summary>
        /// Builds every Level in memory first, then writes them in one InsertData call into
        /// D_Level.
        /// </summary>
        private async Task ImportLevels(ProjectImportDto projectToImport, ProjectDto importedProject, DateTime timestamp, IProgress<int> progress)
        {
            var levels = new List<Level>();

            //K.U.
            var kus = _sourceDatabase.Query("SELECT * FROM T_KU WHERE KU_ID IS NOT NULL AND KU IS NOT NULL AND MESTO_ID = " + projectToImport.MestoId);
            var kuSettings = importedProject.GetLevelSettings(1);
            foreach (DataRow kuRow in kus.Rows)
            {
                var kuId = kuRow.Field<int>("KU_ID");
                var kuName = kuRow.Field<string>("KU");
                var comment = kuRow.Field<string>("POZNAMKA");
                var delete = kuRow.Field<string>("SMAZAT");
                var externalId = kuRow.Field<int?>("EXTERNAL_ID");
                var level = new Level { LevelSettingsGuid = kuSettings.Guid, Name = kuName, Comments = comment, RecordState = GetRecordState(delete, importedProject.ModelObject.RecordState), BrinonorId = externalId };
                SetGuid(level, kuRow, projectToImport, "GUID");
                // Dictionary.Add throws if the query returns two rows with the same KU_ID.
                projectToImport.KuMapping.Add(kuId, level);
                levels.Add(level);
            }

            progress.Report(10);

            //Typ
            var typs = _sourceDatabase.Query("SELECT * FROM T_TYP WHERE TYP_ID IS NOT NULL AND KU_ID IS NOT NULL AND POPIS IS NOT NULL AND MESTO_ID = " + projectToImport.MestoId);
            var typSettings = importedProject.GetLevelSettings(2);
            foreach (DataRow typRow in typs.Rows)
            {
                var kuId = typRow.Field<int>("KU_ID");
                var typId = typRow.Field<int>("TYP_ID");
                var typName = typRow.Field<string>("POPIS");
                var comment = typRow.Field<string>("POZNAMKA");
                var delete = typRow.Field<string>("SMAZAT");
                var externalId = typRow.Field<int?>("EXTERNAL_ID");
                // A type whose KU_ID was not imported is logged and skipped. Any plot under it
                // then becomes an orphan too.
                if(!projectToImport.KuMapping.ContainsKey(kuId))
                {
                    AddToImportLog(LocalizationHelper.GetLocalized("Messages.ImportWarningTypeParentMissing", typName, typId.ToString(), kuId.ToString()), projectToImport);
                    continue;
                }
                var ku = projectToImport.KuMapping[kuId];
                // The child's record state is derived from the parent level already built, so a
                // parent's state can carry down the chain.
                var level = new Level { LevelSettingsGuid = typSettings.Guid, ParentGuid = ku.Guid, Name = typName, Comments = comment, RecordState = GetRecordState(delete, ku.RecordState), BrinonorId = externalId };
                SetGuid(level, typRow, projectToImport, "GUID");
                projectToImport.TypMapping.Add(typId, level);
                levels.Add(level);
            }

            progress.Report(20);

            //Plocha
            var plochy = _sourceDatabase.Query("SELECT * FROM T_PLOCHA WHERE PLOCHA_ID IS NOT NULL AND TYP_ID IS NOT NULL AND KU_ID IS NOT NULL AND PLOCHA IS NOT NULL AND MESTO_ID = " + projectToImport.MestoId);
            var plochaSettings = importedProject.GetLevelSettings(3);
            // Plots are linked only through TYP_ID, and KU_ID is required by the query but not
            // checked against the mapping.
            foreach (DataRow plochaRow in plochy.Rows)
            {
                var plochaId = plochaRow.Field<int>("PLOCHA_ID");
                var typId = plochaRow.Field<int>("TYP_ID");
                var plochaName = plochaRow.Field<string>("PLOCHA");
                var comment = plochaRow.Field<string>("POZNAMKA");
                var delete = plochaRow.Field<string>("SMAZAT");
                var externalId = plochaRow.Field<int?>("EXTERNAL_ID");
                // A missing parent type is logged with the StreetParentMissing message and the
                // plot is skipped.
                if (!projectToImport.TypMapping.ContainsKey(typId))
                {
                    AddToImportLog(LocalizationHelper.GetLocalized("Messages.ImportWarningStreetParentMissing", plochaName, plochaId.ToString(), typId.ToString()), projectToImport);
                    continue;
                }
                var typ = projectToImport.TypMapping[typId];
                var level = new Level { LevelSettingsGuid = plochaSettings.Guid, ParentGuid = typ.Guid, Name = plochaName, Comments = comment, RecordState = GetRecordState(delete, typ.RecordState), BrinonorId = externalId };
                SetGuid(level, plochaRow, projectToImport, "GUID");
                projectToImport.PlochaMapping.Add(plochaId, level);
                levels.Add(level);
            }

            progress.Report(30);
            // Every row gets the same timestamp as LastChange. RecordState is written as its int
            // value.
            await _targetDatabase.Queries.InsertData(levels, "D_Level", new Dictionary<string, (Func<Level, object>, Type)>
                {
                    { nameof(Level.Guid), (x => x.Guid, typeof(Guid)) },
                    { nameof(Level.LastChange), (x => timestamp, typeof(DateTime)) },
                    { nameof(Level.ParentGuid), (x => x.ParentGuid, typeof(Guid)) },
                    { nameof(Level.LevelSettingsGuid), (x => x.LevelSettingsGuid, typeof(Guid)) },
                    { nameof(Level.Name), (x => x.Name, typeof(string)) },
                    { nameof(Level.Comments), (x => x.Comments, typeof(string)) },
                    { nameof(Level.RecordState), (x => (int)x.RecordState, typeof(int)) },
                    { nameof(Level.BrinonorId), (x => x.BrinonorId, typeof(int)) },
                },
                projectToImport.Overwrite, null,
                new Progress<int>(x => progress.Report((int)Math.Ceiling(30 + ((decimal)(70 * x) / 100)))));
            progress.Report(100);
        }
    }
}
