/*
 * Turns one tree row from the survey data into either a single tree or a tree group, attaches its
 * child records and registers it in the import state. The row is checked first: a missing number
 * or an unknown area parent rejects it with a log entry. Ratings and coordinates are cleaned, with
 * each problem logged, before the item is built. A tree gets its pathogens, while a group gets its
 * species rows and outline. Both then get up to twelve user-defined values. The item is stored in
 * projectToImport.StromMapping only after all these steps succeed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Repositories;
using Microsoft.Win32;
using CalroNia.Wpf.Extensions;
using Dto = iSiMAN5.App.Model.Dto;

namespace iSiMAN5.App.ExportImport
{
    public partial class IsiLiteImport : IDisposable
    {
        #region Private methods

        /// <summary>
        /// Returns null when the row is rejected, so callers must skip null results. Otherwise it
        /// returns a Tree or a TreeGroup that already holds its group species, contour and UDF
        /// data. Pathogens are collected through ImportPathogen into treePathogens rather than on
        /// the item. udfData supplies UDF records that already exist, keyed by item Guid, so that
        /// re-importing updates them instead of duplicating them.
        /// </summary>
        private InventoryItem CreateInventoryItem(DataRow treeRow, DataTable t_strom_skupina, DataTable g_strom_skupina, ProjectImportDto projectToImport, ProjectDto importedProject, IRepository repository, Dictionary<Guid, List<TreePathogen>> treePathogens, Dictionary<Guid, List<InventoryItemUdfData>> udfData, Controls.Map.CoordinateSystem coordinateSystem)
        {
            // PLOCHA_ID and STROM_ID are read as non-nullable int, so every row must carry both.
            // All later columns are read as nullable, so an empty cell becomes null instead of a
            // default value.
            int plochaId = treeRow.Field<int>("PLOCHA_ID");
            int stromId = treeRow.Field<int>("STROM_ID");
            int? cislo = treeRow.Field<int?>("CISLO");
            string rfid = treeRow.Field<string>("RFID");
            string skupina = treeRow.Field<string>("SKUPINA");
            string smazat = treeRow.Field<string>("SMAZAT");
            string gpsA = treeRow.Field<string>("GPS_A");
            string gpsB = treeRow.Field<string>("GPS_B");
            short? vyska = treeRow.Field<short?>("VYSKA");
            short? vyskaKoruny = treeRow.Field<short?>("VYSKA_KORUNY");
            double? prumetKoruny = treeRow.Field<double?>("PRUMET_KORUNY");
            short? prumer1 = treeRow.Field<short?>("PRUMER1");
            short? prumer2 = treeRow.Field<short?>("PRUMER2");
            short? prumer3 = treeRow.Field<short?>("PRUMER3");
            byte? vitalita = treeRow.Field<byte?>("VITALITA");
            byte? sucheVyhony = treeRow.Field<byte?>("SUCHE_VYHONY");
            byte? defektyVetveni = treeRow.Field<byte?>("DEFEKTY_VETVENI");
            byte? zdravotniStav = treeRow.Field<byte?>("ZDRAVOTNI_STAV");
            byte? sadovnickaHodnota = treeRow.Field<byte?>("SADOVNICKA_HODNOTA");
            DateTime? hodnoceno = treeRow.Field<DateTime?>("HODNOCENO");
            string poznamka = treeRow.Field<string>("POZNAMKA");
            bool? bezpStav = treeRow.Field<bool?>("BEZP_STAV");
            string inspektor = treeRow.Field<string>("INSPECTOR");
            double? plochaSkupiny = treeRow.Field<double?>("PLOCHA_SKUPINY");
            int? externalId = treeRow.Field<int?>("EXTERNAL_ID"); //EXTERNAL_ID
            byte? svRanyPoRezu = treeRow.Field<byte?>("SV_RANY_PO_REZU");
            byte? svPoskozeniKury = treeRow.Field<byte?>("SV_POSKOZENI_KURY");
            byte? svOteveneDutiny = treeRow.Field<byte?>("SV_OTEVRENE_DUTINY");
            byte? svTrhliny = treeRow.Field<byte?>("SV_TRHLINY");
            byte? svRustoveDeficity = treeRow.Field<byte?>("SV_RUSTOVE_DEFICITY");
            byte? kvRanyPoRezu = treeRow.Field<byte?>("KV_RANY_PO_REZU");
            byte? kvPoskozeniKury = treeRow.Field<byte?>("KV_POSKOZENI_KURY");
            byte? kvOteveneDutiny = treeRow.Field<byte?>("KV_OTEVRENE_DUTINY");
            byte? kvTrhliny = treeRow.Field<byte?>("KV_TRHLINY");
            byte? kvRustoveDeficity = treeRow.Field<byte?>("KV_RUSTOVE_DEFICITY");
            byte? kmenRanyPoRezu = treeRow.Field<byte?>("KMEN_RANY_PO_REZU");
            byte? kmenPoskozeniKury = treeRow.Field<byte?>("KMEN_POSKOZENI_KURY");
            byte? kmenOteveneDutiny = treeRow.Field<byte?>("KMEN_OTEVRENE_DUTINY");
            byte? kmenTrhliny = treeRow.Field<byte?>("KMEN_TRHLINY");
            byte? kmenRustoveDeficity = treeRow.Field<byte?>("KMEN_RUSTOVE_DEFICITY");
            byte? bkRanyPoRezu = treeRow.Field<byte?>("BK_RANY_PO_REZU");
            byte? bkPoskozeniKury = treeRow.Field<byte?>("BK_POSKOZENI_KURY");
            byte? bkOteveneDutiny = treeRow.Field<byte?>("BK_OTEVRENE_DUTINY");
            byte? bkTrhliny = treeRow.Field<byte?>("BK_TRHLINY");
            byte? bkRustoveDeficity = treeRow.Field<byte?>("BK_RUSTOVE_DEFICITY");
            byte? statVyznSymptomy = treeRow.Field<byte?>("STAT_VYZN_SYMPTOMY");
            string poOlisteni = treeRow.Field<string>("PO_OLISTENI");
            string poJemneVetve = treeRow.Field<string>("PO_JEMNE_VETVE");
            string poSilneVetve = treeRow.Field<string>("PO_SILNE_VETVE");
            string poKosterniVetve = treeRow.Field<string>("PO_KOSTERNI_VETVE");
            string svSkudci = treeRow.Field<string>("SV_SKUDCI");
            string kvSkudci = treeRow.Field<string>("KV_SKUDCI");
            string kmenSkudci = treeRow.Field<string>("KMEN_SKUDCI");
            string bkSkudci = treeRow.Field<string>("BK_SKUDCI");
            string taxon = treeRow.Field<string>("TAXON");
            byte? fyziologickeStari = treeRow.Field<byte?>("FYZIOLOGICKE_STARI");
            string perspektiva = treeRow.Field<string>("PERSPEKTIVA");
            byte? zhutneni = treeRow.Field<byte?>("ZHUTNENI");
            byte? asfalt = treeRow.Field<byte?>("ASFALT");
            byte? korenovaMisa = treeRow.Field<byte?>("KORENOVA_MISA");

            // A tree without a number cannot be placed, so the row is logged with its RFID, tree
            // id and area id and then dropped.
            if (cislo == null)
            {
                AddToImportLog(LocalizationHelper.GetLocalized("Messages.ImportWarningInventoryItemNumberEmpty", rfid, stromId.ToString(), plochaId.ToString()), projectToImport);

                return null;
            }

            // The parent level must already have been imported into PlochaMapping; an orphan row
            // is logged and dropped. Because nothing was added to StromMapping yet, a dropped row
            // leaves no trace in the mapping.
            if (!projectToImport.PlochaMapping.ContainsKey(plochaId))
            {
                AddToImportLog(LocalizationHelper.GetLocalized("Messages.ImportWarningInventoryItemParentMissing", cislo.ToString(), rfid, stromId.ToString(), plochaId.ToString()), projectToImport);

                return null;
            }

            Level parent = projectToImport.PlochaMapping[plochaId];

            // The row is a group only when SKUPINA is "X" in either case; an empty value or any
            // other text gives a single tree.
            bool isGroup = false;
            if (!string.IsNullOrEmpty(skupina))
            {
                if (skupina.ToUpper() == "X")
                    isGroup = true;
            }

            // A coordinate that cannot be parsed is logged and left null, but the row is still
            // imported without it. The same happens for longitude below.
            decimal? gpsLat = null;
            if (!string.IsNullOrEmpty(gpsA))
            {
                gpsLat = gpsA.TryConvertToInvariantDecimal();
                if (!gpsLat.HasValue)
                    AddToImportLog(LocalizationHelper.GetLocalized("Messages.ImportWarningInventoryItemWrongValue", LocalizationHelper.GetLocalized("GpsLatitude", true), gpsA, cislo.ToString(), rfid, stromId.ToString()), projectToImport);
            }

            decimal? gpsLong = null;
            if (!string.IsNullOrEmpty(gpsB))
            {
                gpsLong = gpsB.TryConvertToInvariantDecimal();
                if (!gpsLong.HasValue)
                    AddToImportLog(LocalizationHelper.GetLocalized("Messages.ImportWarningInventoryItemWrongValue", LocalizationHelper.GetLocalized("GpsLongitude", true), gpsB, cislo.ToString(), rfid, stromId.ToString()), projectToImport);
            }

            // Each rating is replaced by the helper's return value, so that value is what gets
            // stored. The ratings are checked even for groups, which store only TotalResult, so a
            // group row can still add log entries for tree-only ratings.
            vitalita = Validate02345Field(vitalita, "Vitality", cislo.Value, rfid, stromId, projectToImport);
            sucheVyhony = Validate02345Field(sucheVyhony, "Deadwood", cislo.Value, rfid, stromId, projectToImport);
            defektyVetveni = Validate02345Field(defektyVetveni, "Codominants", cislo.Value, rfid, stromId, projectToImport);
            zdravotniStav = Validate02345Field(zdravotniStav, "DamageDegree", cislo.Value, rfid, stromId, projectToImport);
            sadovnickaHodnota = Validate02345Field(sadovnickaHodnota, "TotalResult", cislo.Value, rfid, stromId, projectToImport);
            svRanyPoRezu = Validate02345Field(svRanyPoRezu, "CrownWounds", cislo.Value, rfid, stromId, projectToImport);
            svPoskozeniKury = Validate02345Field(svPoskozeniKury, "CrownBarkDamage", cislo.Value, rfid, stromId, projectToImport);
            svOteveneDutiny = Validate02345Field(svOteveneDutiny, "CrownDecay", cislo.Value, rfid, stromId, projectToImport);
            svTrhliny = Validate02345Field(svTrhliny, "CrownCracks", cislo.Value, rfid, stromId, projectToImport);
            svRustoveDeficity = Validate02345Field(svRustoveDeficity, "CrownGrowthDeficits", cislo.Value, rfid, stromId, projectToImport);
            kvRanyPoRezu = Validate02345Field(kvRanyPoRezu, "CrownbaseWounds", cislo.Value, rfid, stromId, projectToImport);
            kvPoskozeniKury = Validate02345Field(kvPoskozeniKury, "CrownbaseBarkDamage", cislo.Value, rfid, stromId, projectToImport);
            kvOteveneDutiny = Validate02345Field(kvOteveneDutiny, "CrownbaseDecay", cislo.Value, rfid, stromId, projectToImport);
            kvTrhliny = Validate02345Field(kvTrhliny, "CrownbaseCracks", cislo.Value, rfid, stromId, projectToImport);
            kvRustoveDeficity = Validate02345Field(kvRustoveDeficity, "CrownbaseGrowthDeficits", cislo.Value, rfid, stromId, projectToImport);
            kmenRanyPoRezu = Validate02345Field(kmenRanyPoRezu, "StemWounds", cislo.Value, rfid, stromId, projectToImport);
            kmenPoskozeniKury = Validate02345Field(kmenPoskozeniKury, "StemBarkDamage", cislo.Value, rfid, stromId, projectToImport);
            kmenOteveneDutiny = Validate02345Field(kmenOteveneDutiny, "StemDecay", cislo.Value, rfid, stromId, projectToImport);
            kmenTrhliny = Validate02345Field(kmenTrhliny, "StemCracks", cislo.Value, rfid, stromId, projectToImport);
            kmenRustoveDeficity = Validate02345Field(kmenRustoveDeficity, "StemGrowthDeficits", cislo.Value, rfid, stromId, projectToImport);
            bkRanyPoRezu = Validate02345Field(bkRanyPoRezu, "RootWounds", cislo.Value, rfid, stromId, projectToImport);
            bkPoskozeniKury = Validate02345Field(bkPoskozeniKury, "RootBarkDamage", cislo.Value, rfid, stromId, projectToImport);
            bkOteveneDutiny = Validate02345Field(bkOteveneDutiny, "RootDecay", cislo.Value, rfid, stromId, projectToImport);
            bkTrhliny = Validate02345Field(bkTrhliny, "RootCracks", cislo.Value, rfid, stromId, projectToImport);
            bkRustoveDeficity = Validate02345Field(bkRustoveDeficity, "RootGrowthDeficits", cislo.Value, rfid, stromId, projectToImport);
            statVyznSymptomy = Validate02345Field(statVyznSymptomy, "ReducedStability", cislo.Value, rfid, stromId, projectToImport);

            // Each damage flag has three states. An empty cell gives null, "X" or "x" gives true,
            // and any other text, for example "-", gives false.
            bool? damageFoliage = null;
            if (!string.IsNullOrEmpty(poOlisteni))
            {
                damageFoliage = poOlisteni.ToUpper() == "X";
            }

            bool? damageTwigs = null;
            if (!string.IsNullOrEmpty(poJemneVetve))
            {
                damageTwigs = poJemneVetve.ToUpper() == "X";
            }

            bool? damageBranches = null;
            if (!string.IsNullOrEmpty(poSilneVetve))
            {
                damageBranches = poSilneVetve.ToUpper() == "X";
            }

            bool? damageScaffolds = null;
            if (!string.IsNullOrEmpty(poKosterniVetve))
            {
                damageScaffolds = poKosterniVetve.ToUpper() == "X";
            }

            // Surrounding whitespace and leading zeros are removed, so " 00123 " becomes "123". An
            // all-zero tag such as "000" becomes an empty string rather than null.
            if (!string.IsNullOrEmpty(rfid))
            {
                rfid = rfid.Trim().TrimStart(new char[] { '0' });
            }

            // The tree branch uses nearly every column. The group branch keeps only height, total
            // result, inspection data, comments, canopy coverage and the external id, so GPS,
            // diameters and damage data are not stored for groups.
            InventoryItem result;
            if (!isGroup)
            {
                // When StemCircumference is set, PRUMER1-3 are passed through
                // CircumferenceToDiameter; otherwise they are stored as they are. The lookup GUIDs
                // are resolved from the row's codes through the repository, and the species lookup
                // is called with false here but with true for group species.
                Tree isiItem = new Tree
                {
                    ProjectGuid = importedProject.Guid,
                    LevelGuid = parent.Guid,
                    RecordState = GetRecordState(smazat, parent.RecordState),
                    Number = cislo.Value,
                    Tag = rfid,
                    GpsLatitude = gpsLat,
                    GpsLongitude = gpsLong,
                    Height = vyska != null ? (decimal?)vyska : null,
                    CrownBase = vyskaKoruny != null ? (decimal?)vyskaKoruny : null,
                    CrownDiam = prumetKoruny != null ? (decimal?)prumetKoruny : null,
                    StemDiam1 = StemCircumference ? ((int?)prumer1).CircumferenceToDiameter() : (prumer1 != null ? (decimal?)prumer1 : null),
                    StemDiam2 = StemCircumference ? ((int?)prumer2).CircumferenceToDiameter() : (prumer2 != null ? (decimal?)prumer2 : null),
                    StemDiam3 = StemCircumference ? ((int?)prumer3).CircumferenceToDiameter() : (prumer3 != null ? (decimal?)prumer3 : null),
                    Vitality = vitalita != null ? (int?)vitalita : null,
                    Deadwood = sucheVyhony != null ? (int?)sucheVyhony : null,
                    Codominants = defektyVetveni != null ? (int?)defektyVetveni : null,
                    DamageDegree = zdravotniStav != null ? (int?)zdravotniStav : null,
                    TotalResult = sadovnickaHodnota != null ? (int?)sadovnickaHodnota : null,
                    InspectionDate = hodnoceno,
                    Comments = poznamka,
                    Cabling = bezpStav,
                    Inspector = inspektor,
                    CrownWounds = svRanyPoRezu != null ? (int?)svRanyPoRezu : null,
                    CrownBarkDamage = svPoskozeniKury != null ? (int?)svPoskozeniKury : null,
                    CrownDecay = svOteveneDutiny != null ? (int?)svOteveneDutiny : null,
                    CrownCracks = svTrhliny != null ? (int?)svTrhliny : null,
                    CrownGrowthDeficits = svRustoveDeficity != null ? (int?)svRustoveDeficity : null,
                    CrownbaseWounds = kvRanyPoRezu != null ? (int?)kvRanyPoRezu : null,
                    CrownbaseBarkDamage = kvPoskozeniKury != null ? (int?)kvPoskozeniKury : null,
                    CrownbaseDecay = kvOteveneDutiny != null ? (int?)kvOteveneDutiny : null,
                    CrownbaseCracks = kvTrhliny != null ? (int?)kvTrhliny : null,
                    CrownbaseGrowthDeficits = kvRustoveDeficity != null ? (int?)kvRustoveDeficity : null,
                    StemWounds = kmenRanyPoRezu != null ? (int?)kmenRanyPoRezu : null,
                    StemBarkDamage = kmenPoskozeniKury != null ? (int?)kmenPoskozeniKury : null,
                    StemDecay = kmenOteveneDutiny != null ? (int?)kmenOteveneDutiny : null,
                    StemCracks = kmenTrhliny != null ? (int?)kmenTrhliny : null,
                    StemGrowthDeficits = kmenRustoveDeficity != null ? (int?)kmenRustoveDeficity : null,
                    RootWounds = bkRanyPoRezu != null ? (int?)bkRanyPoRezu : null,
                    RootBarkDamage = bkPoskozeniKury != null ? (int?)bkPoskozeniKury : null,
                    RootDecay = bkOteveneDutiny != null ? (int?)bkOteveneDutiny : null,
                    RootCracks = bkTrhliny != null ? (int?)bkTrhliny : null,
                    RootGrowthDeficits = bkRustoveDeficity != null ? (int?)bkRustoveDeficity : null,
                    ReducedStability = statVyznSymptomy != null ? (int?)statVyznSymptomy : null,
                    DamageFoliage = damageFoliage,
                    DamageBranches = damageBranches,
                    DamageScaffolds = damageScaffolds,
                    DamageTwigs = damageTwigs,
                    PlantSpeciesGuid = GetPlantSpeciesGuid(taxon, importedProject, repository, false),
                    AgeClassGuid = GetAgeClassGuid(fyziologickeStari, importedProject, repository),
                    LongevityGuid = GetLongevityGuid(perspektiva, importedProject, repository),
                    CompactionGuid = GetCompactionGuid(zhutneni, importedProject, repository),
                    SurfaceSealingGuid = GetSurfaceSealingGuid(asfalt, importedProject, repository),
                    TreeSiteGuid = GetTreeSiteGuid(korenovaMisa, importedProject, repository),
                    BrinonorId = externalId,
                };

                // The pathogen calls and the UDF loop below use this item's Guid, so this call
                // must come before them.
                SetGuid(isiItem, treeRow, projectToImport);

                // One call is made per body part: crown, crown base, stem and root base. Each
                // passes that column's pest text and the matching location.
                ImportPathogen(svSkudci, isiItem, PathogenLocation.ImportLocations.Crown, importedProject, repository, treePathogens);
                ImportPathogen(kvSkudci, isiItem, PathogenLocation.ImportLocations.CrownBase, importedProject, repository, treePathogens);
                ImportPathogen(kmenSkudci, isiItem, PathogenLocation.ImportLocations.Stem, importedProject, repository, treePathogens);
                ImportPathogen(bkSkudci, isiItem, PathogenLocation.ImportLocations.Roots, importedProject, repository, treePathogens);

                result = isiItem;
            }
            else
            {
                // The group's RecordState combines its own SMAZAT with the parent's state, and the
                // group species below derive their state from this value in turn.
                TreeGroup isiItem = new TreeGroup
                {
                    ProjectGuid = importedProject.Guid,
                    LevelGuid = parent.Guid,
                    RecordState = GetRecordState(smazat, parent.RecordState),
                    Number = cislo.Value,
                    Tag = rfid,
                    Height = vyska != null ? (decimal?)vyska : null,
                    TotalResult = sadovnickaHodnota != null ? (int?)sadovnickaHodnota : null,
                    InspectionDate = hodnoceno,
                    Comments = poznamka,
                    Inspector = inspektor,
                    GroupCanopyCoverage = plochaSkupiny != null ? (decimal?)plochaSkupiny : null,
                    BrinonorId = externalId,
                };

                // The species rows copy isiItem.Guid as InventoryItemGuid, so the Guid is set
                // before the loop.
                SetGuid(isiItem, treeRow, projectToImport);

                //import species
                foreach (DataRow dataRow in t_strom_skupina.AsEnumerable().Where(x => x.Field<int>("STROM_ID") == stromId))
                {
                    // Every t_strom_skupina row with this STROM_ID is one species of the group. A
                    // taxon that cannot be resolved is logged and skipped, and the group is kept
                    // without that species.
                    string importedGroupTaxon = dataRow.Field<string>("TAXON");
                    Guid? speciesGuid = GetPlantSpeciesGuid(importedGroupTaxon, importedProject, repository, true);
                    if (speciesGuid != null)
                    {
                        // The species RecordState comes from its own SMAZAT combined with the
                        // group's state. POCET and EXTERNAL_ID may be null.
                        InventoryItemGroupSpecies item = new InventoryItemGroupSpecies
                        {
                            InventoryItemGuid = isiItem.Guid,
                            RecordState = GetRecordState(dataRow.Field<string>("SMAZAT"), isiItem.RecordState),
                            PlantSpeciesGuid = speciesGuid.Value,
                            Count = dataRow.Field<int?>("POCET"),
                            BrinonorId = dataRow.Field<int?>("EXTERNAL_ID"), //EXTERNAL_ID
                        };

                        SetGuid(item, dataRow, projectToImport);

                        isiItem.InventoryItemGroupSpecies.Add(item);
                    }
                    else
                    {
                        AddToImportLog(LocalizationHelper.GetLocalized("Messages.ImportWarningInventoryItemGroupSpecies", importedGroupTaxon, cislo.ToString(), rfid, stromId.ToString()), projectToImport);
                    }
                }

                //import contour
                foreach (DataRow dataRow in g_strom_skupina.AsEnumerable().Where(x => x.Field<int>("STROM_ID") == stromId))
                {
                    // OGIS_C holds the outline as a string that is turned into bytes and parsed as
                    // WKB. Empty values are skipped. If several rows match, each polygon
                    // overwrites GroupGeometry, so the last one wins.
                    string geometry = dataRow.Field<string>("OGIS_C");
                    if (!string.IsNullOrEmpty(geometry))
                    {
                        // Geometry that parses to anything other than a Polygon, such as a point
                        // or line, is ignored without a log entry.
                        if (Mapsui.Geometries.Geometry.GeomFromWKB(geometry.ToByteArray()) is Mapsui.Geometries.Polygon polygon)
                        {
                            // The outline is reprojected from the project's EPSG code to 4326,
                            // which is WGS 84 latitude/longitude.
                            Mapsui.Geometries.Polygon transformedPolygon = Program.Transformation.Transform<Mapsui.Geometries.Polygon>(coordinateSystem.EpsgCode, Controls.Map.CoordinateSystem.WGS84, polygon);

                            // The stored geometry is the reprojected polygon written back as WKB
                            // and kept as a hex string.
                            isiItem.GroupGeometry = transformedPolygon.AsBinary().ToHexString();
                        }
                    }
                }

                result = isiItem;
            }

            // Twelve UDF slots are covered. Slots 1-6 are text fields with codes t1-t6 from
            // UDF_T_1 to UDF_T_6. Slots 7-12 are numeric fields with codes n1-n6; for example, i =
            // 8 gives code "n2" read from UDF_N_2.
            for (int i = 1; i <= 12; i++)
            {
                string code = "";
                if (i > 6)
                {
                    code = "n" + (i - 6).ToString();
                }
                else
                {
                    code = "t" + i.ToString();
                }

                // A numeric value is converted to text with double.ToString, which uses the
                // current culture. An empty numeric cell stays null.
                string udfValue = null;
                if (i > 6)
                {
                    double? value = treeRow.Field<double?>("UDF_N_" + (i - 6).ToString());
                    if (value != null)
                    {
                        udfValue = value.ToString();
                    }
                }
                else
                {
                    udfValue = treeRow.Field<string>("UDF_T_" + (i).ToString());
                }

                //find corect udf settings in project
                ProjectUdfSettingsDto udfSettings = importedProject.UdfSettings.FirstOrDefault(x => x.Code == code);
                // Slots that have no matching UdfSettings code in the project are skipped
                // entirely, even if the row has a value for them.
                if (udfSettings != null)
                {
                    //find if any udf data already exists for this tree
                    InventoryItemUdfData itemData = udfData?.GetValue(result.Guid)?.Where(x => x.UdfSettingsGuid == udfSettings.Guid)?.OrderBy(x => x.RecordState)?.FirstOrDefault();

                    // If more than one existing record matches, the one with the lowest
                    // RecordState is reused. A record is written when the row has a value or when
                    // an existing record is found. In the second case an empty cell overwrites the
                    // old value with null or an empty string.
                    if (!string.IsNullOrEmpty(udfValue) || itemData != null)
                    {
                        // A new record is created only when none exists. Its Guid is left to the
                        // object's own initialisation here.
                        if (itemData == null)
                        {
                            itemData = new InventoryItemUdfData
                            {
                                InventoryItemGuid = result.Guid,
                                UdfSettingsGuid = udfSettings.Guid
                            };
                        }

                        // Passing null as the deletion flag makes the UDF record inherit only the
                        // item's record state, so deleted items carry deleted UDF data.
                        itemData.RecordState = GetRecordState(null, result.RecordState);

                        itemData.Value = udfValue;

                        // Both reused and new records are added to the item, so a reused record
                        // also ends up in result.UdfData.
                        result.UdfData.Add(itemData);
                    }
                }
            }

            // The finished item is registered under its STROM_ID only after every step above
            // succeeds, so rejected rows never appear in StromMapping.
            projectToImport.StromMapping.Add(stromId, result);

            return result;
        }

        #endregion Private methods
    }
}
