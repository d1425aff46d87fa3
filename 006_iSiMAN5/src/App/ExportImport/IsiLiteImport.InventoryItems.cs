/*
 * Reads one city's trees and tree groups from the source survey database, converts each row into a
 * target entity and bulk-writes the results into the target database, reporting progress from 0 to
 * 100. ImportInventoryItems first loads the tree rows joined with their damage columns, then the
 * group tables, and passes each row with those tables to CreateInventoryItem, which returns either
 * a Tree or a TreeGroup. Child records (pathogens, group species, custom-field values) are taken
 * from the returned entities into flat lists, so each target table is written by one InsertData
 * call. The progress range is split into fixed bands: 0–6 for the queries, 6–40 for conversion,
 * and 40–100 across the five inserts.
 */
using AutoMapper;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using MediaDevices;
using NetTopologySuite.Geometries;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using iSiMAN5.Data;
using Project = iSiMAN5.Data.Models.Project;
using Enum = System.Enum;
using Color = System.Drawing.Color;
using MediaDevice = MediaDevices.MediaDevice;
using Point = System.Windows.Point;
using iSiMAN5.App.Controls.Map;

namespace iSiMAN5.App.ExportImport
{
	public partial class IsiLiteImport : IDisposable
	{

		private async Task ImportInventoryItems(ProjectImportDto projectToImport, ProjectDto importedProject, DateTime timestamp, CoordinateSystem coordinateSystem, IProgress<int> progress)
		{
			// Each phase below owns a fixed slice of the 0–100 range, so the bands must stay in
			// ascending order if a phase is added or moved.
			progress.Report(0);

			// The LEFT JOIN keeps trees that have no T_NEMECKA row, and their joined columns then
			// come back as DBNull. The join uses all five key columns, so each tree is paired only
			// with the damage record of that same tree.
			var t_strom = _sourceDatabase.Query($@"SELECT s.*, n.[SV_RANY_PO_REZU], n.[SV_POSKOZENI_KURY], n.[SV_OTEVRENE_DUTINY], n.[SV_TRHLINY], n.[SV_RUSTOVE_DEFICITY], n.[SV_SKUDCI], 
													n.[SV_SKUDCI_INDEX], n.[KV_RANY_PO_REZU], n.[KV_POSKOZENI_KURY], n.[KV_OTEVRENE_DUTINY], n.[KV_TRHLINY], n.[KV_RUSTOVE_DEFICITY], 
													n.[KV_SKUDCI], n.[KV_SKUDCI_INDEX], n.[KMEN_RANY_PO_REZU], n.[KMEN_POSKOZENI_KURY], n.[KMEN_OTEVRENE_DUTINY], n.[KMEN_TRHLINY], 
													n.[KMEN_RUSTOVE_DEFICITY], n.[KMEN_SKUDCI], n.[KMEN_SKUDCI_INDEX], n.[BK_RANY_PO_REZU], n.[BK_POSKOZENI_KURY], n.[BK_OTEVRENE_DUTINY], 
													n.[BK_TRHLINY], n.[BK_RUSTOVE_DEFICITY], n.[BK_SKUDCI], n.[BK_SKUDCI_INDEX], n.[STAT_VYZN_SYMPTOMY], n.[PO_OLISTENI], n.[PO_JEMNE_VETVE], 
													n.[PO_SILNE_VETVE], n.[PO_KOSTERNI_VETVE] 
													FROM T_STROM s
													LEFT JOIN T_NEMECKA n ON s.MESTO_ID = n.MESTO_ID AND s.KU_ID = n.KU_ID AND s.TYP_ID = n.TYP_ID AND s.PLOCHA_ID = n.PLOCHA_ID AND s.STROM_ID = n.STROM_ID
													WHERE s.MESTO_ID = {projectToImport.MestoId}");
			progress.Report(3);

			// With no tree rows, nothing else is read or written and progress goes straight to
			// 100.
			if(t_strom.Rows.Count > 0)
			{
				// The group tables are loaded once for the whole city and handed to
				// CreateInventoryItem with every row, instead of being queried once per tree.
				var t_strom_skupina = _sourceDatabase.Query($@"SELECT *
													FROM T_STROM_SKUPINA
													WHERE MESTO_ID = {projectToImport.MestoId}");
				var g_strom_skupina = _sourceDatabase.Query($@"SELECT *
													FROM G_STROM_SKUPINA
													WHERE MESTO_ID = {projectToImport.MestoId}");
				progress.Report(6);

				// These lists gather the converted entities and their children so that each target
				// table can be bulk-inserted in one pass after the loop.
				var trees = new List<Tree>();
				var treeGroups = new List<TreeGroup>();
				var treeGroupSpecies = new List<InventoryItemGroupSpecies>();
				var pathogens = new List<TreePathogen>();
				var udfs = new List<InventoryItemUdfData>();

				using(var repository = _targetDatabase.GetRepository())
				{
					// This is set before any query runs, so the setting covers the lookups below
					// and any query CreateInventoryItem makes through this repository.
					repository.Context.RecordStateFilterEnabled = false;

					// These lookups stay null unless earlier data is being replaced, and
					// CreateInventoryItem is given null in that case.
					Dictionary<Guid, List<TreePathogen>> treePathogens = null;
					Dictionary<Guid, List<InventoryItemUdfData>> inventoryItemUdfDatas = null;

					if(projectToImport.Overwrite)
					{
						// Existing pathogen and custom-field records of the target project are
						// read without tracking and keyed by inventory item Guid, so they can be
						// matched to source rows without being attached to the context.
						treePathogens = (await repository.GetQueryable<TreePathogen>()
																	 .Where(x => x.Tree.ProjectGuid == importedProject.Guid)
																	 .AsNoTracking()
																	 .ToListAsync())
																	 .GroupBy(x => x.InventoryItemGuid)
																	 .ToDictionary(g => g.Key, g => g.ToList());

						inventoryItemUdfDatas = (await repository.GetQueryable<InventoryItemUdfData>()
																		.Where(x => x.InventoryItem.ProjectGuid == importedProject.Guid)
																		.AsNoTracking()
																		.ToListAsync())
																		.GroupBy(x => x.InventoryItemGuid)
																		.ToDictionary(g => g.Key, g => g.ToList());
					}

					// Conversion fills the band from 6 to 40. A report is considered once every
					// split rows, with split capped at 500. Because all is greater than zero here,
					// split is at least 1 and all / split cannot be zero.
					var all = t_strom.Rows.Count;
					var split = Math.Min(500, all);
					// all / split is integer division, so rows after the last full block are not
					// counted. For example, 1200 rows give split 500 and 34 / 2 = 17. Row 500 then
					// reports 23, row 1000 reports 40, and rows 1001–1200 report nothing more.
					var allProgress = (34M / (all / split));
					var progressCurrent = 0M;
					var progressSplit = 0;
					var progressInt = 0;
					foreach(DataRow row in t_strom.Rows)
					{
						progressSplit += 1;

						if(progressSplit % split == 0)
						{
							progressCurrent += allProgress;

							// Ceiling plus the comparison with the last value means the same
							// integer is never reported twice in a row.
							var progressCurrentInt = (int)Math.Ceiling(progressCurrent);

							if(progressInt != progressCurrentInt)
							{
								progress.Report(6 + progressCurrentInt);
							}
							progressInt = progressCurrentInt;
						}

						// The group tables and the lookups for earlier data are passed along with
						// every row. The result is either a Tree or a TreeGroup.
						var inventoryItem = CreateInventoryItem(row, t_strom_skupina, g_strom_skupina, projectToImport, importedProject, repository, treePathogens, inventoryItemUdfDatas, coordinateSystem);

						// Trees add their pathogens and custom-field values, and groups add their
						// species counts and custom-field values. Any other result is dropped
						// without being written.
						if(inventoryItem is Tree tree)
						{
							trees.Add(tree);
							pathogens.AddRange(tree.TreePathogens);
							udfs.AddRange(tree.UdfData);
						}
						else if(inventoryItem is TreeGroup treeGroup)
						{
							treeGroups.Add(treeGroup);
							treeGroupSpecies.AddRange(treeGroup.InventoryItemGroupSpecies);
							udfs.AddRange(treeGroup.UdfData);
						}
					}
					progress.Report(40);
					// The repository's pending changes are saved before it is disposed. The bulk
					// inserts below run through _targetDatabase.Queries, outside this repository.
					await repository.SaveAsync();
				}

				// Each map pairs a column name with a getter and that column's CLR type, and enums
				// are written as their int values. LastChange is the same timestamp for every row
				// of the import. InsertData's own 0–100 progress is mapped onto 40–60, so 50
				// reports 40 + 20 * 50 / 100 = 50.
				await _targetDatabase.Queries.InsertData(trees, "D_InventoryItem",
						new Dictionary<string, (Func<Tree, object> getValue, Type type)>
						{
							{ "Guid", (x => x.Guid, typeof(Guid)) },
							{ "LastChange", (x => timestamp, typeof(DateTime)) },
							{ "RecordState", (x => (int)x.RecordState, typeof(int)) },
							{ "Type", (x => (int)x.Type, typeof(int)) },
							{ "ProjectGuid", (x => x.ProjectGuid, typeof(Guid)) },
							{ "LevelGuid", (x => x.LevelGuid, typeof(Guid)) },
							{ "Number", (x => x.Number, typeof(int)) },
							{ "Tag", (x => x.Tag, typeof(string)) },
							{ "GpsLatitude", (x => x.GpsLatitude, typeof(decimal)) },
							{ "GpsLongitude", (x => x.GpsLongitude, typeof(decimal)) },
							{ "Height", (x => x.Height, typeof(decimal)) },
							{ "CrownBase", (x => x.CrownBase, typeof(decimal)) },
							{ "CrownDiam", (x => x.CrownDiam, typeof(decimal)) },
							{ "StemDiam1", (x => x.StemDiam1, typeof(decimal)) },
							{ "StemDiam2", (x => x.StemDiam2, typeof(decimal)) },
							{ "StemDiam3", (x => x.StemDiam3, typeof(decimal)) },
							{ "Vitality", (x => x.Vitality, typeof(int)) },
							{ "Deadwood", (x => x.Deadwood, typeof(int)) },
							{ "Codominants", (x => x.Codominants, typeof(int)) },
							{ "DamageDegree", (x => x.DamageDegree, typeof(int)) },
							{ "TotalResult", (x => x.TotalResult, typeof(int)) },
							{ "InspectionDate", (x => x.InspectionDate, typeof(DateTime)) },
							{ "Comments", (x => x.Comments, typeof(string)) },
							{ "Cabling", (x => x.Cabling, typeof(bool)) },
							{ "Inspector", (x => x.Inspector, typeof(string)) },
							{ "CrownWounds", (x => x.CrownWounds, typeof(int)) },
							{ "CrownBarkDamage", (x => x.CrownBarkDamage, typeof(int)) },
							{ "CrownDecay", (x => x.CrownDecay, typeof(int)) },
							{ "CrownCracks", (x => x.CrownCracks, typeof(int)) },
							{ "CrownGrowthDeficits", (x => x.CrownGrowthDeficits, typeof(int)) },
							{ "CrownbaseWounds", (x => x.CrownbaseWounds, typeof(int)) },
							{ "CrownbaseBarkDamage", (x => x.CrownbaseBarkDamage, typeof(int)) },
							{ "CrownbaseDecay", (x => x.CrownbaseDecay, typeof(int)) },
							{ "CrownbaseCracks", (x => x.CrownbaseCracks, typeof(int)) },
							{ "CrownbaseGrowthDeficits", (x => x.CrownbaseGrowthDeficits, typeof(int)) },
							{ "StemWounds", (x => x.StemWounds, typeof(int)) },
							{ "StemBarkDamage", (x => x.StemBarkDamage, typeof(int)) },
							{ "StemDecay", (x => x.StemDecay, typeof(int)) },
							{ "StemCracks", (x => x.StemCracks, typeof(int)) },
							{ "StemGrowthDeficits", (x => x.StemGrowthDeficits, typeof(int)) },
							{ "RootWounds", (x => x.RootWounds, typeof(int)) },
							{ "RootBarkDamage", (x => x.RootBarkDamage, typeof(int)) },
							{ "RootDecay", (x => x.RootDecay, typeof(int)) },
							{ "RootCracks", (x => x.RootCracks, typeof(int)) },
							{ "RootGrowthDeficits", (x => x.RootGrowthDeficits, typeof(int)) },
							{ "ReducedStability", (x => x.ReducedStability, typeof(int)) },
							{ "DamageFoliage", (x => x.DamageFoliage, typeof(bool)) },
							{ "DamageTwigs", (x => x.DamageTwigs, typeof(bool)) },
							{ "DamageBranches", (x => x.DamageBranches, typeof(bool)) },
							{ "DamageScaffolds", (x => x.DamageScaffolds, typeof(bool)) },
							{ "PlantSpeciesGuid", (x => x.PlantSpeciesGuid, typeof(Guid)) },
							{ "AgeClassGuid", (x => x.AgeClassGuid, typeof(Guid)) },
							{ "LongevityGuid", (x => x.LongevityGuid, typeof(Guid)) },
							{ "CompactionGuid", (x => x.CompactionGuid, typeof(Guid)) },
							{ "SurfaceSealingGuid", (x => x.SurfaceSealingGuid, typeof(Guid)) },
							{ "TreeSiteGuid", (x => x.TreeSiteGuid, typeof(Guid)) },
							{ "BrinonorId", (x => x.BrinonorId, typeof(int)) }
						}, projectToImport.Overwrite, null, new Progress<int>(x => progress.Report((int)(Math.Ceiling(40M + 20 * x / 100M)))));

				// Groups go into the same D_InventoryItem table as trees but with their own column
				// set. It adds GroupGeometry and GroupCanopyCoverage and leaves out the tree-only
				// measurements, GPS and damage columns. Progress is mapped onto 60–70.
				await _targetDatabase.Queries.InsertData(treeGroups, "D_InventoryItem",
						new Dictionary<string, (Func<TreeGroup, object> getValue, Type type)>
						{
							{ "Guid", (x => x.Guid, typeof(Guid)) },
							{ "LastChange", (x => timestamp, typeof(DateTime)) },
							{ "RecordState", (x => (int)x.RecordState, typeof(int)) },
							{ "Type", (x => (int)x.Type, typeof(int)) },
							{ "ProjectGuid", (x => x.ProjectGuid, typeof(Guid)) },
							{ "LevelGuid", (x => x.LevelGuid, typeof(Guid)) },
							{ "Number", (x => x.Number, typeof(int)) },
							{ "Tag", (x => x.Tag, typeof(string)) },
							{ "GroupGeometry", (x => x.GroupGeometry, typeof(string)) },
							{ "Height", (x => x.Height, typeof(decimal)) },
							{ "TotalResult", (x => x.TotalResult, typeof(int)) },
							{ "InspectionDate", (x => x.InspectionDate, typeof(DateTime)) },
							{ "Comments", (x => x.Comments, typeof(string)) },
							{ "Inspector", (x => x.Inspector, typeof(string)) },
							{ "GroupCanopyCoverage", (x => x.GroupCanopyCoverage, typeof(decimal)) },
							{ "BrinonorId", (x => x.BrinonorId, typeof(int)) }
						}, projectToImport.Overwrite, null, new Progress<int>(x => progress.Report((int)(Math.Ceiling(60M + 10 * x / 100M)))));

				// Each group species row points to its group through InventoryItemGuid. This
				// insert fills the 70–80 band, so 30 reports 73.
				await _targetDatabase.Queries.InsertData(treeGroupSpecies, "D_InventoryItemGroupSpecies",
						new Dictionary<string, (Func<InventoryItemGroupSpecies, object> getValue, Type type)>
						{
							{ "Guid", (x => x.Guid, typeof(Guid)) },
							{ "LastChange", (x => timestamp, typeof(DateTime)) },
							{ "RecordState", (x => (int)x.RecordState, typeof(int)) },
							{ "InventoryItemGuid", (x => x.InventoryItemGuid, typeof(Guid)) },
							{ "PlantSpeciesGuid", (x => x.PlantSpeciesGuid, typeof(Guid)) },
							{ "Count", (x => x.Count, typeof(int)) },
							{ "BrinonorId", (x => x.BrinonorId, typeof(int)) },
						}, projectToImport.Overwrite, null, new Progress<int>(x => progress.Report((int)(Math.Ceiling(70M + 10 * x / 100M)))));

				// Pathogen rows point to their tree through InventoryItemGuid and carry the
				// location and index taken from the source damage data. This insert fills the
				// narrow 80–85 band.
				await _targetDatabase.Queries.InsertData(pathogens, "D_TreePathogen",
						new Dictionary<string, (Func<TreePathogen, object> getValue, Type type)>
						{
							{ "Guid", (x => x.Guid, typeof(Guid)) },
							{ "LastChange", (x => timestamp, typeof(DateTime)) },
							{ "RecordState", (x => (int)x.RecordState, typeof(int)) },
							{ "InventoryItemGuid", (x => x.InventoryItemGuid, typeof(Guid)) },
							{ "PathogenGuid", (x => x.PathogenGuid, typeof(Guid)) },
							{ "PathogenLocationGuid", (x => x.PathogenLocationGuid, typeof(Guid)) },
							{ "Index", (x => x.Index, typeof(int)) }
						}, projectToImport.Overwrite, null, new Progress<int>(x => progress.Report((int)(Math.Ceiling(80M + 5 * x / 100M)))));

				// Custom-field values of both trees and groups are written here with Type fixed at
				// 0. This last insert fills 85–100, so its own 100 already reports 85 + 15 = 100.
				await _targetDatabase.Queries.InsertData(udfs, "D_UdfData",
						new Dictionary<string, (Func<InventoryItemUdfData, object> getValue, Type type)>
						{
							{ "Guid", (x=>x.Guid, typeof(Guid)) },
							{ "LastChange", (x => timestamp, typeof(DateTime)) },
							{ "RecordState", (x => (int)x.RecordState, typeof(int)) },
							{ "Type", (x => 0, typeof(int)) },
							{ "UdfSettingsGuid", (x => x.UdfSettingsGuid, typeof(Guid)) },
							{ "InventoryItemGuid", (x => x.InventoryItemGuid, typeof(Guid)) },
							{ "Value", (x => x.Value, typeof(string)) },
						}, projectToImport.Overwrite, null, new Progress<int>(x => progress.Report((int)(Math.Ceiling(85M + 15 * x / 100M)))));
			}
			// Runs on both paths, so the caller always sees a final 100, including when the city
			// had no tree rows.
			progress.Report(100);
		}
	}
}
