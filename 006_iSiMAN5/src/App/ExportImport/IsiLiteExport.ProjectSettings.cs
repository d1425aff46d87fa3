/*
 * Loads one project with its settings and lookup collections from the source repository, then
 * writes them into the target database inside a single transaction, commits, exports the levels,
 * and saves the repository last. If no project matches, a localized exception is thrown before
 * anything is written. The label loop fills _dictUdf with slot codes and UDF GUIDs, and the
 * mandatory-field mapping reads that dictionary back, so the label step must run first. Progress
 * is reported at 20, 50 and 100, and the UDF codes assigned along the way change the loaded
 * entities before SaveAsync runs at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;
using CalroNia.Wpf.Data;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.ExportImport
{
    public partial class IsiLiteExport : IDisposable
    {
        private async Task ExportProjectSettings(ProjectDto projectDto, IList<LevelDto>? checkedLevels, IProgress<int> progress)
        {
            // The repository lives until the method returns, because it serves the initial query,
            // the service-parameter lookup and the final SaveAsync, which runs after the levels
            // are exported.
            using var repo = _sourceDatabase.GetRepository();

            Project project = await repo.GetQueryable<Project>()
                .Where(x => x.Guid == projectDto.Guid)
                .Include(x => x.ProjectSettings.LevelSettings)
                .Include(x => x.ProjectSettings.LevelSettings.Select(y => y.Levels))
                .Include(x => x.ProjectSettings.UdfSettings)
                .Include(x => x.ProjectSettings.UdfSettings.Select(y => y.UdfOptions))
                .Include(x => x.SurfaceSealing)
                .Include(x => x.Contractor)
                .Include(x => x.Codominants)
                .Include(x => x.AgeClass)
                .Include(x => x.Longevity)
                .Include(x => x.TreeSite)
                .Include(x => x.Priority)
                .Include(x => x.TotalResult)
                .Include(x => x.Pathogen)
                .Include(x => x.Deadwood)
                .Include(x => x.Compaction)
                .FirstOrDefaultAsync();

            // This check comes before the transaction is opened, so a missing project leaves the
            // target database untouched.
            if (project == null)
            {
                throw new ISiManException(LocalizationHelper.GetLocalized("Messages.ProjectNotFound", true));
            }

            // Every write up to Commit passes this transaction, and an exception before Commit
            // leaves the using block without committing.
            using (var transaction = _targetDatabase.BeginTransaction())
            {
                // ExportData takes a sequence, so the single project is wrapped in a list and
                // becomes one header row.
                List<Project> projects = new() { project };

                // MESTO_ID is always written as 0, which is the same value the S_PROJECTS row uses
                // below, so the two rows share that id.
                await ExportData(projects, transaction, "T_MESTO", new()
                {
                    { "MESTO", (x => x.Name, 100) },
                    { "MESTO_ID", (x => 0, null) },
                    { "PROJEKT", (x => x.Description, 40) },
                    { "DATUM_ZPRACOVANI", (x => x.CreatedDate, null) },
                    { "NADMORSKA_VYSKA", (x => x.Elevation, null) },
                    { "KRAJ", (x => x.County, 40) },
                    { "POZNAMKA", (x => x.Comments, null) },
                    { "SMAZAT", (x => GetSmazat(x), null) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) },
                    { "GUID", (x => x.Guid.ToString(), 50) }
                });

                // Stores StemCircumference as 1 or 0 under the fixed ID 'circumference'.
                _targetDatabase.QueryNoResult(@"INSERT INTO [S_GENERAL]
		([ID]
		,[VALUE])
	VALUES
		('circumference'
		,@VALUE)", new Parameters(new Parameters.Parameter("VALUE", StemCircumference ? 1 : 0)), transaction);

                // Collects the S_LABELS rows: codes "1" to "4" for the evaluate buttons, then one
                // row per UDF slot that finds a setting.
                List<(string code, string caption)> eval = new();

                // Each entry holds a text-slot number from 1 to 6, an option value and its BrinonorId.
                List<(int number, string text, int? brinonorId)> cUdfT = new();

                // The codes are shifted by one against the property names: i = 1 reads
                // EvaluateButton2Label, and i = 4 reads EvaluateButton5Label, so code "1" carries
                // button 2's caption.
                for (var i = 1; i <= 4; i++)
                {
                    string caption;
                    if (i == 1)
                    {
                        caption = project.ProjectSettings.EvaluateButton2Label;
                    }
                    else if (i == 2)
                    {
                        caption = project.ProjectSettings.EvaluateButton3Label;
                    }
                    else if (i == 3)
                    {
                        caption = project.ProjectSettings.EvaluateButton4Label;
                    }
                    else
                    {
                        caption = project.ProjectSettings.EvaluateButton5Label;
                    }

                    eval.Add((i.ToString(), caption));
                }

                for (var i = 1; i <= 12; i++)
                {

                    // Slots 1 to 6 get codes "t1" to "t6", and slots 7 to 12 get "n1" to "n6"; for
                    // example, i = 8 gives "n2".
                    string code = (i > 6 ? "n" + (i - 6) : "t" + i);

                    // A setting that already carries this code keeps its slot.
                    var udf = project.ProjectSettings.UdfSettings.Where(x => x.Code == code).FirstOrDefault();
                    // Only text slots fall back to the first setting with no code that is not yet
                    // in _dictUdf, so uncoded settings fill the lowest free t slots in order,
                    // while n slots never take one.
                    if (udf is null && i <= 6)
                    {
                        udf = project.ProjectSettings.UdfSettings.Where(x => x.Code == null && !_dictUdf.Values.Contains(x.Guid)).FirstOrDefault();
                    }

                    if (udf != null)
                    {
                        _dictUdf.Add(code, udf.Guid);

                        // Setting Code here also removes this setting from later fallback
                        // searches, because those only match a null Code.
                        udf.Code = code;

                        eval.Add((code, udf.Name));

                        // Options are exported only for t slots and are numbered by the slot, so a
                        // setting in "t3" gives rows with NUMBER 3; options of n slots are not
                        // written.
                        if (i <= 6)
                        {
                            foreach (var val in udf.UdfOptions)
                            {
                                cUdfT.Add((i, val.Value, val.BrinonorId));
                            }
                        }
                    }
                }

                await ExportData(eval, transaction, "S_LABELS", new()
                {
                    { "CODE", (x => x.code, 50) },
                    { "CAPTION", (x => x.caption, 255) }
                });

                await ExportData(cUdfT, transaction, "C_UDF_T", new Dictionary<string, (Func<(int number, string text, int? brinonorId), object>, int?)>()
                {
                    { "NUMBER", (x => x.number, null) },
                    { "TEXT", (x => x.text, 255) },
                    { "EXTERNAL_ID", (x => x.brinonorId, null) }
                });

                List<string> fieldsTree = new();

                // The S_PROJECTS row is written only when mandatory fields are configured;
                // otherwise the whole block is skipped.
                if (!string.IsNullOrEmpty(project.ProjectSettings.TreeMandatoryFields))
                {
                    // Entries are split on commas and empty entries are dropped, but they are not
                    // trimmed, so " Height" reaches the default branch and is ignored like any
                    // unknown name.
                    foreach (var field in project.ProjectSettings.TreeMandatoryFields.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        switch (field)
                        {
                            case "Height":
                                fieldsTree.Add("VYSKA");
                                break;
                            case "StemDiam1":
                                fieldsTree.Add("PRUMER1");
                                break;
                            case "StemDiam2":
                                fieldsTree.Add("PRUMER2");
                                break;
                            case "StemDiam3":
                                fieldsTree.Add("PRUMER3");
                                break;
                            case "Longevity":
                                fieldsTree.Add("PERSPEKTIVA");
                                break;
                            case "GpsLatitude":
                                fieldsTree.Add("GPS_A");
                                break;
                            case "GpsLongitude":
                                fieldsTree.Add("GPS_B");
                                break;
                            case "CrownBase":
                                fieldsTree.Add("VYSKA_KORUNY");
                                break;
                            case "CrownDiam":
                                fieldsTree.Add("PRUMET_KORUNY");
                                break;
                            case "AgeClass":
                                fieldsTree.Add("FYZIOLOGICKE_STARI");
                                break;
                            case "Tag":
                                fieldsTree.Add("RFID");
                                break;
                            case "TreeSite":
                                fieldsTree.Add("KORENOVA_MISA");
                                break;
                            case "SurfaceSealing":
                                fieldsTree.Add("ASFALT");
                                break;
                            case "Compaction":
                                fieldsTree.Add("ZHUTNENI");
                                break;
                            case "TotalResult":
                                fieldsTree.Add("SADOVNICKA_HODNOTA");
                                break;
                            default:
                                // The text after "UDF" is parsed as a GUID, and new Guid throws on
                                // malformed text. The GUID is looked up among the values of
                                // _dictUdf, so a setting placed in "t2" yields the column T2. If
                                // no entry matches, the default pair's Key is null and the field
                                // is skipped.
                                if (field.StartsWith("UDF"))
                                {
                                    var udfKey = _dictUdf.FirstOrDefault(x => x.Value == new Guid(field.Remove(0, 3))).Key;
                                    if (udfKey != null)
                                    {
                                        fieldsTree.Add(udfKey.ToUpper());
                                    }
                                }
                                break;
                        }
                    }

                    // Every mandatory column receives the value 1. For example, VYSKA and T2 give
                    // "([MESTO_ID], [ID], [VYSKA], [T2]) VALUES (0, 0, 1, 1)". A name repeated in
                    // the setting produces a repeated column.
                    string strBackForNames = "[MESTO_ID], [ID]";
                    string strBackForValues = "0, 0";
                    foreach (var item in fieldsTree)
                    {
                        strBackForNames += $", [{item}]";
                        strBackForValues += ", 1";
                    }

                    _targetDatabase.QueryNoResult($"INSERT INTO [S_PROJECTS] ({strBackForNames}) VALUES ({strBackForValues})", transaction);
                }

                // Only service parameters whose ProjectGuid matches this project are exported;
                // unlike the other calls, this ExportData call passes an extra trailing null
                // argument.
                var brinonorServices = await repo.FindAllAsync<BrinonorService>(x => x.ProjectGuid == project.Guid);

                await ExportData(brinonorServices, transaction, "ISI_PARAM", new()
                {
                    { "PARAMETER", (x => x.Parameter, 100) },
                    { "VALUE", (x => x.Value, 100) }
                }, null);

                // 20 marks the header, labels, UDF options, mandatory fields and parameters as
                // written.
                progress.Report(20);

                await ExportData(project.SurfaceSealing, transaction, "C_ASFALT", new()
                {
                    { "CODE", (x => x.Code, 50) },
                    { "CAPTION", (x => x.Description, 255) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) }
                });

                // Contractors are written in descending CnCode order, and the four address columns
                // come from GetContractorAddress with indexes 1 to 4.
                await ExportData(project.Contractor.OrderByDescending(x => x.CnCode), transaction, "C_CONTRACT", new()
                {
                    { "CNCODE", (x => GetCnCode(x), 8) },
                    { "NAME", (x => x.Name, 50) },
                    { "POSTCODE", (x => x.Zip, 12) },
                    { "TEL", (x => x.TelOffice, 16) },
                    { "FAX", (x => x.Fax, 16) },
                    { "EMAIL", (x => x.Email1, 40) },
                    { "CONTACTNAME", (x => x.RepresentativeName, 50) },
                    { "ADDITIONAL", (x => x.Comments, null) },
                    { "ADDRESS1", (x => GetContractorAddress(x, 1), 50) },
                    { "ADDRESS2", (x => GetContractorAddress(x, 2), 50) },
                    { "ADDRESS3", (x => GetContractorAddress(x, 3), 50) },
                    { "ADDRESS4", (x => GetContractorAddress(x, 4), 50) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) }
                });

                await ExportData(project.Codominants, transaction, "C_DEF_VETVENI", new()
                {
                    { "CODE", (x => x.Code, null) },
                    { "CAPTION", (x => x.Description, 255) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) }
                });

                await ExportData(project.AgeClass, transaction, "C_FYZ_STA", new()
                {
                    { "CODE", (x => x.Code, 50) },
                    { "CAPTION", (x => x.Description, 255) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) }
                });

                await ExportData(project.Longevity, transaction, "C_FYZ_STAA", new()
                {
                    { "CODE", (x => x.Code, 50) },
                    { "CAPTION", (x => x.Description, 255) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) }
                });

                await ExportData(project.TreeSite, transaction, "C_KORENOVA_MISA", new()
                {
                    { "CODE", (x => x.Code, 50) },
                    { "CAPTION", (x => x.Description, 255) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) }
                });

                await ExportData(project.Priority, transaction, "C_NAL_ZAS", new()
                {
                    { "CODE", (x => x.Code, 50) },
                    { "CAPTION", (x => x.Description, 255) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) }
                });

                await ExportData(project.TotalResult, transaction, "C_SAD_HODNOTA", new()
                {
                    { "CODE", (x => x.Code, 50) },
                    { "CAPTION", (x => x.Description, 255) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) }
                });

                // The localized pathogen name goes into a column named after the UI culture in
                // upper case when it is one of five supported codes, and into EN otherwise; for
                // example, "de" gives DE and "fr" gives EN.
                string cultureName = Program.Settings.CultureName;
                // The CODE selector increments this captured counter on each call, so codes follow
                // the order and number of those calls, starting at "1".
                int skudciCode = 1;
                string culture = "EN";
                if (new[] { "CS", "DE", "EN", "ES", "IT" }.Contains(cultureName.ToUpper()))
                {
                    culture = cultureName.ToUpper();
                }
                await ExportData(project.Pathogen, transaction, "C_SKUDCI", new()
                {
                    { "CODE", (x => (skudciCode++).ToString(), 50) },
                    { "CAPTION", (x => x.ScientificName, 255) },
                    { culture, (x => x.LocalizedName, 255) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) }
                });

                await ExportData(project.Deadwood, transaction, "C_SUCH_VYH", new()
                {
                    { "CODE", (x => x.Code, 50) },
                    { "CAPTION", (x => x.Description, 255) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) }
                });

                // Only species flagged for trees or tree groups are exported.
                var plantSpecies = project.PlantSpecies.Where(x => x.ForTree || x.ForTreeGroup);

                await ExportData(plantSpecies, transaction, "C_TAXONY", new()
                {
                    { "TAXON", (x => x.BotanicalName, 255) },
                    { "TAXON_LOCAL", (x => x.LocalizedName, 255) },
                    { "TAXON_TYP", (x => x.IsConifer ? 1 : 0, null) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) }
                });

                // Technologies use the same tree or tree-group filter as the species.
                var technologies = project.Technology.Where(x => x.ForTree || x.ForTreeGroup);

                await ExportData(technologies, transaction, "C_TECHNOL", new()
                {
                    { "CODE", (x => x.Code, 50) },
                    { "CAPTION", (x => x.LongDescription, null) },
                    { "SHORT_TEXT", (x => x.ShortDescription, 100) },
                    { "KC", (x => x.Cost, null) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) }
                });

                await ExportData(project.Compaction, transaction, "C_ZHUTNENI", new()
                {
                    { "CODE", (x => x.Code, 50) },
                    { "CAPTION", (x => x.Description, 255) },
                    { "EXTERNAL_ID", (x => x.BrinonorId, null) }
                });

                // 50 marks all lookup tables as written, just before the commit.
                progress.Report(50);

                // The commit happens before ExportLevels, so levels are written outside this
                // transaction, and a failure there leaves the settings already committed.
                transaction.Commit();
            }

            // The DTO is rebuilt from the loaded project rather than reusing the passed-in one;
            // checkedLevels may be null and is passed through unchanged.
            await ExportLevels(ProjectDto.Create(project), checkedLevels);

            progress.Report(100);

            // This runs only after the levels export succeeds, so if ExportLevels throws, the UDF
            // codes assigned above are never saved through this call.
            await repo.SaveAsync();
        }
    }
}
