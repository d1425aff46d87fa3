/*
 * Merges the code lists of a legacy source database into a project and then drives the data
 * import. ImportLookuptables reads each code table from _sourceDatabase in a fixed order and
 * matches every usable row against the project's existing entries by code or name. A match is
 * updated in place, and an unmatched row becomes a new entity handed to the repository; a step
 * percentage is reported after each table. ImportData runs levels, inventory items, works and
 * optional attachments in sequence, scaling each step's 0–100 progress into its own slice of one
 * overall bar, then records the import history under a single shared timestamp.
 */
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Exceptions;
using iSiMAN5.Data;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Repositories;
using CalroNia.Wpf.Data;
using CalroNia.Wpf.Extensions;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace iSiMAN5.App.ExportImport
{
    public partial class IsiLiteImport : IDisposable
    {
        /// <summary>
        /// Every table follows the same pattern. A matching entry gets only its text fields and
        /// BrinonorId overwritten, so other values already set on it, such as Months or the Technology
        /// flags, are kept. A row with no match becomes a new entity bound to projectModel. Matched
        /// entities are changed directly on the objects held by projectModel; only new ones go
        /// through repository.Insert. Progress rises from 0 to 100 in fixed steps, one per table,
        /// regardless of how many rows each table holds.
        /// </summary>
        private void ImportLookuptables(IRepository repository, iSiMAN5.Data.Models.Project projectModel, IProgress<int> progress)
        {
            progress.Report(0);

            // SURFACE SEALING (CZ: Povrchové úpravy)
            foreach (DataRow row in _sourceDatabase.Query("SELECT * FROM C_ASFALT").Rows)
            {
                // Source values are trimmed here, and the stored code is trimmed and lowercased in
                // the lookup below, so a source code " ab " becomes "ab" and matches an existing
                // "AB".
                var code = row.Field<string>("CODE")?.Trim();
                var description = row.Field<string>("CAPTION")?.Trim();
                var brinonorId = row.Field<int?>("EXTERNAL_ID");

                // Both code and caption must be non-empty, so a row that has only one of them is
                // ignored instead of producing a half-filled entry.
                if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(description))
                {
                    // FirstOrDefault means that if several existing entries share the same
                    // normalized code, only the first one is updated.
                    var item = projectModel.SurfaceSealing.FirstOrDefault(x => x.Code.Trim().ToLower() == code.ToLower());

                    if (item != null)
                    {
                        item.Description = description;
                        item.BrinonorId = brinonorId;
                    }
                    else
                    {
                        var i = new SurfaceSealing { Code = code, Description = description, Project = projectModel, BrinonorId = brinonorId };

                        repository.Insert<SurfaceSealing>(i);
                    }
                }
            }

            progress.Report(7);

            // CONTRACTOR (CZ: Zhotovitel = Poskytovatel služby)
            foreach (DataRow row in _sourceDatabase.Query("SELECT * FROM C_CONTRACT").Rows)
            {
                // Contractor columns are read untrimmed, and no row is skipped here: every source
                // row either updates a contractor or creates one.
                var contractorCode = row.Field<string>("CNCODE");
                var name = row.Field<string>("NAME");
                var zip = row.Field<string>("POSTCODE");
                var tel = row.Field<string>("TEL");
                var fax = row.Field<string>("FAX");
                var email1 = row.Field<string>("EMAIL");
                var representativeName = row.Field<string>("CONTACTNAME");
                var comments = row.Field<string>("ADDITIONAL");
                var brinonorId = row.Field<int?>("EXTERNAL_ID");

                string street = null;
                string town = null;
                // Walks ADDRESS4 down to ADDRESS1, so the highest-numbered non-empty line becomes
                // the town and lower lines are stacked into the street. Example: ADDRESS1 "Main St
                // 1", ADDRESS2 "Block B", ADDRESS3 "Prague", ADDRESS4 empty gives town "Prague"
                // and street "Main St 1", a newline, then "Block B".
                for (var i = 4; i >= 1; i--)
                {
                    var value = row.Field<string>($"ADDRESS{i}");

                    if (!string.IsNullOrEmpty(value))
                    {
                        if (string.IsNullOrEmpty(town))
                            town = value;
                        else if (string.IsNullOrEmpty(street))
                            street = value;
                        else
                            street = value + Environment.NewLine + street;

                    }
                }

                // The match is null-safe on both sides, so a source row with no CNCODE matches the
                // first existing contractor whose CnCode is also null.
                var item = projectModel.Contractor.FirstOrDefault(x => x.CnCode?.Trim().ToLower() == contractorCode?.ToLower());

                if (item != null)
                {
                    // Name falls back from NAME to CNCODE to "?", so it is never empty; for
                    // example, an empty NAME with CNCODE "C12" gives the name "C12".
                    item.Name = (!string.IsNullOrEmpty(name)) ? name : (!string.IsNullOrEmpty(contractorCode)) ? contractorCode : "?";
                    item.Street = street;
                    item.Town = town;
                    item.Zip = zip;
                    item.RepresentativeName = representativeName;
                    item.TelOffice = tel;
                    item.Fax = fax;
                    item.Email1 = email1;
                    item.Comments = comments;
                    item.CnCode = contractorCode;
                    item.Project = projectModel;
                    item.BrinonorId = brinonorId;
                }
                else
                {
                    var c = new Contractor
                    {
                        Name = (!string.IsNullOrEmpty(name)) ? name : (!string.IsNullOrEmpty(contractorCode)) ? contractorCode : "?",
                        Street = street,
                        Town = town,
                        Zip = zip,
                        RepresentativeName = representativeName,
                        TelOffice = tel,
                        Fax = fax,
                        Email1 = email1,
                        Comments = comments,
                        CnCode = contractorCode,
                        Project = projectModel,
                        BrinonorId = brinonorId
                    };

                    repository.Insert<Contractor>(c);
                }
            }

            progress.Report(14);

            // CODOMINANTS
            foreach (DataRow row in _sourceDatabase.Query("SELECT * FROM C_DEF_VETVENI").Rows)
            {
                // CODE is read directly as an integer here, whereas TotalResult and Deadwood read
                // it as text and convert it.
                var code = row.Field<int?>("CODE");
                var description = row.Field<string>("CAPTION")?.Trim();
                var brinonorId = row.Field<int?>("EXTERNAL_ID");

                if (code.HasValue && !string.IsNullOrEmpty(description))
                {
                    // Matching is by exact integer code, so any existing entry with that code is
                    // updated whatever its value.
                    var item = projectModel.Codominants.FirstOrDefault(x => x.Code == code.Value);

                    if (item != null)
                    {
                        item.Description = description;
                        item.BrinonorId = brinonorId;
                    }
                    else if (code.HasValue && code >= 1 && code <= 5)
                    {
                        // Reached only when nothing matched and the code lies between 1 and 5; a
                        // source row with code 7 and no existing entry is dropped, while an
                        // existing entry with code 7 would have been updated above.
                        var c = new Codominants { Code = code.Value, Description = description, Project = projectModel, BrinonorId = brinonorId };

                        repository.Insert<Codominants>(c);
                    }
                }
            }

            progress.Report(21);

            // AGE CLASS (CZ: Třídy věku a vývojová stádia)
            foreach (DataRow row in _sourceDatabase.Query("SELECT * FROM C_FYZ_STA").Rows)
            {
                var code = row.Field<string>("CODE")?.Trim();
                var caption = row.Field<string>("CAPTION")?.Trim();
                var brinonorId = row.Field<int?>("EXTERNAL_ID");

                if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(caption))
                {
                    var item = projectModel.AgeClass.FirstOrDefault(x => x.Code.Trim().ToLower() == code.ToLower());

                    if (item != null)
                    {
                        item.Description = caption;
                        item.BrinonorId = brinonorId;
                    }
                    else
                    {
                        var i = new AgeClass { Code = code, Description = caption, Project = projectModel, BrinonorId = brinonorId };

                        repository.Insert<AgeClass>(i);
                    }
                }
            }

            progress.Report(28);

            // LONGEVITY (CZ: Fyziologický věk)
            foreach (DataRow row in _sourceDatabase.Query("SELECT * FROM C_FYZ_STAA").Rows)
            {
                var code = row.Field<string>("CODE")?.Trim();
                var description = row.Field<string>("CAPTION")?.Trim();
                var brinonorId = row.Field<int?>("EXTERNAL_ID");

                if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(description))
                {
                    var item = projectModel.Longevity.FirstOrDefault(x => x.Code.Trim().ToLower() == code.ToLower());

                    if (item != null)
                    {
                        item.Description = description;
                        item.BrinonorId = brinonorId;
                    }
                    else
                    {
                        var i = new Longevity { Code = code, Description = description, Project = projectModel, BrinonorId = brinonorId };

                        repository.Insert<Longevity>(i);
                    }
                }
            }

            progress.Report(35);

            // TREE SITE (CZ: Růstové stanoviště)
            foreach (DataRow row in _sourceDatabase.Query("SELECT * FROM C_KORENOVA_MISA").Rows)
            {
                var code = row.Field<string>("CODE")?.Trim();
                var caption = row.Field<string>("CAPTION")?.Trim();
                var brinonorId = row.Field<int?>("EXTERNAL_ID");

                if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(caption))
                {
                    var item = projectModel.TreeSite.FirstOrDefault(x => x.Code.Trim().ToLower() == code.ToLower());

                    if (item != null)
                    {
                        item.Description = caption;
                        item.BrinonorId = brinonorId;
                    }
                    else
                    {
                        var i = new TreeSite { Code = code, Description = caption, Project = projectModel, BrinonorId = brinonorId };

                        repository.Insert<TreeSite>(i);
                    }
                }
            }

            progress.Report(42);

            // PRIORITY (CZ: Naléhavost zásahu)
            foreach (DataRow row in _sourceDatabase.Query("SELECT * FROM C_NAL_ZAS").Rows)
            {
                var code = row.Field<string>("CODE")?.Trim();
                var caption = row.Field<string>("CAPTION")?.Trim();
                var brinonorId = row.Field<int?>("EXTERNAL_ID");

                if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(caption))
                {
                    var item = projectModel.Priority.FirstOrDefault(x => x.Code.Trim().ToLower() == code.ToLower());

                    if (item != null)
                    {
                        item.Description = caption;
                        item.BrinonorId = brinonorId;
                    }
                    else
                    {
                        // Months is set to 48 only for newly created priorities; an existing
                        // priority keeps its Months and receives only the description and BrinonorId.
                        var i = new Priority { Code = code, Description = caption, Months = 48, Project = projectModel, BrinonorId = brinonorId };

                        repository.Insert<Priority>(i);
                    }
                }
            }

            progress.Report(49);

            // TOTAL RESULT (CZ: Celkové hodnocení)
            foreach (DataRow row in _sourceDatabase.Query("SELECT * FROM C_SAD_HODNOTA").Rows)
            {
                // CODE is stored as text in this table and converted to a nullable int; a row for
                // which this yields no value fails the HasValue check and is skipped.
                var code = row.Field<string>("CODE").Convert<int?>();
                var description = row.Field<string>("CAPTION")?.Trim();
                var brinonorId = row.Field<int?>("EXTERNAL_ID");

                if (code.HasValue && !string.IsNullOrEmpty(description))
                {
                    var item = projectModel.TotalResult.FirstOrDefault(x => x.Code == code.Value);

                    if (item != null)
                    {
                        item.Description = description;
                        item.BrinonorId = brinonorId;
                    }
                    else if (code.HasValue && code >= 1 && code <= 5)
                    {
                        // New entries are limited to codes 1 to 5, in the same way as for
                        // codominants.
                        var c = new TotalResult { Code = code.Value, Description = description, Project = projectModel, BrinonorId = brinonorId };

                        repository.Insert<TotalResult>(c);
                    }
                }
            }

            progress.Report(56);

            // PATHOGEN (CZ: Škůdci)
            var t = _sourceDatabase.Query("SELECT * FROM C_SKUDCI");
            // The table is held in t so that its Columns can be checked for a language-specific
            // column inside the loop.
            foreach (DataRow row in t.Rows)
            {
                // Pathogens have no code column; they are keyed by the trimmed CAPTION, which
                // serves as the scientific name.
                var scientificName = row.Field<string>("CAPTION")?.Trim();
                var brinonorId = row.Field<int?>("EXTERNAL_ID");

                if (!string.IsNullOrEmpty(scientificName))
                {
                    var item = projectModel.Pathogen.FirstOrDefault(x => x.ScientificName.Trim().ToLower() == scientificName.ToLower());

                    // The localized name comes from a column named after the upper-cased culture
                    // name, for example "DE" for "de". It is used only when that column exists and
                    // its trimmed value is longer than 3 characters; otherwise the scientific name
                    // is reused.
                    var culturelName = Program.Settings.CultureName;
                    var localizedName = scientificName;
                    if (t.Columns.Contains(culturelName.ToUpper()))
                    {
                        var value = row.Field<string>(culturelName.ToUpper())?.Trim();
                        if (!string.IsNullOrEmpty(value) && value.Length > 3)
                            localizedName = value;
                    }

                    // For an existing pathogen only LocalizedName and BrinonorId change, and the
                    // scientific name used as the key stays as it is.
                    if (item != null)
                    {
                        item.LocalizedName = localizedName;
                        item.BrinonorId = brinonorId;
                    }
                    else
                    {
                        var i = new Pathogen { ScientificName = scientificName, LocalizedName = localizedName, Project = projectModel, BrinonorId = brinonorId };

                        repository.Insert<Pathogen>(i);
                    }
                }
            }

            progress.Report(63);

            // DEADWOOD (CZ: Odumřelé dřevo / stromové dutiny)
            foreach (DataRow row in _sourceDatabase.Query("SELECT * FROM C_SUCH_VYH").Rows)
            {
                var code = row.Field<string>("CODE").Convert<int?>();
                var description = row.Field<string>("CAPTION")?.Trim();
                var brinonorId = row.Field<int?>("EXTERNAL_ID");

                if (code.HasValue && !string.IsNullOrEmpty(description))
                {
                    var item = projectModel.Deadwood.FirstOrDefault(x => x.Code == code.Value);

                    if (item != null)
                    {
                        item.Description = description;
                        item.BrinonorId = brinonorId;
                    }
                    else if (code.HasValue && code >= 1 && code <= 5)
                    {
                        // New entries are limited to codes 1 to 5, in the same way as for
                        // codominants.
                        var c = new Deadwood { Code = code.Value, Description = description, Project = projectModel, BrinonorId = brinonorId };

                        repository.Insert<Deadwood>(c);
                    }
                }
            }

            progress.Report(73);

            // PLANT SPECIES (CZ: Taxony - stromy)
            foreach (DataRow row in _sourceDatabase.Query("SELECT * FROM C_TAXONY").Rows)
            {
                var taxon = row.Field<string>("TAXON")?.Trim();
                var taxonLocal = row.Field<string>("TAXON_LOCAL")?.Trim();
                // TAXON_TYP values 1 and 3 mark conifers; any other value, including null, gives
                // IsConifer false.
                var taxonTyp = row.Field<byte?>("TAXON_TYP");
                var brinonorId = row.Field<int?>("EXTERNAL_ID");
                bool isConifer = (taxonTyp.HasValue) ? (taxonTyp == 1 || taxonTyp == 3) : false;

                if (!string.IsNullOrEmpty(taxon))
                {
                    // Without a local name, the botanical name doubles as the localized name.
                    if (string.IsNullOrEmpty(taxonLocal))
                        taxonLocal = taxon;

                    // Names are compared case-insensitively; the source name is trimmed, while the
                    // stored BotanicalName is compared as it is.
                    var item = projectModel.PlantSpecies.FirstOrDefault(x => x.BotanicalName.ToLower() == taxon.ToLower());

                    if (item != null)
                    {
                        item.LocalizedName = taxonLocal;
                        // Imported species are always made available for both trees and tree
                        // groups, and IsConifer is overwritten from the source.
                        item.ForTree = true;
                        item.ForTreeGroup = true;
                        item.IsConifer = isConifer;
                        item.BrinonorId = brinonorId;
                    }
                    else
                    {
                        var i = new PlantSpecies { BotanicalName = taxon, LocalizedName = taxonLocal, ForTree = true, ForTreeGroup = true, IsConifer = isConifer, Project = projectModel, BrinonorId = brinonorId };

                        repository.Insert<PlantSpecies>(i);
                    }
                }
            }

            progress.Report(83);

            // TECHNOLOGY (CZ: Technologie)
            foreach (DataRow row in _sourceDatabase.Query("SELECT * FROM C_TECHNOL").Rows)
            {
                var code = row.Field<string>("CODE")?.Trim();
                var longDescription = row.Field<string>("CAPTION")?.Trim();
                var shortDescription = row.Field<string>("SHORT_TEXT")?.Trim();
                var cost = row.Field<int?>("KC");
                var brinonorId = row.Field<int?>("EXTERNAL_ID");

                // Long text falls back from CAPTION to SHORT_TEXT to CODE. Example: empty CAPTION,
                // SHORT_TEXT "Prune" and CODE "12" give the long text "Prune"; if SHORT_TEXT is
                // empty too, the long text becomes "12".
                longDescription = (string.IsNullOrEmpty(longDescription)) ? (string.IsNullOrEmpty(shortDescription)) ? code : shortDescription : longDescription;
                // An empty SHORT_TEXT is filled from the long text passed through Truncate(100).
                shortDescription = (string.IsNullOrEmpty(shortDescription)) ? longDescription.Truncate(100) : shortDescription;

                if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(longDescription) && !string.IsNullOrEmpty(shortDescription))
                {
                    // The stored code is lowercased but not trimmed for this comparison, unlike
                    // the other code tables.
                    var item = projectModel.Technology.FirstOrDefault(x => x.Code.ToLower() == code.ToLower());

                    if (item != null)
                    {
                        item.LongDescription = longDescription;
                        item.ShortDescription = shortDescription;
                        item.Cost = cost;
                        item.BrinonorId = brinonorId;

                        // Flags are only ever switched on for existing technologies, never off, so
                        // flags a user already set survive the import.
                        if (!item.ForTree && !code.StartsWith("88"))
                            item.ForTree = true;

                        if (!item.ForTreeGroup && code.StartsWith("88"))
                            item.ForTreeGroup = true;
                    }
                    else
                    {
                        // New technologies get exactly one flag: a code beginning with "88", such
                        // as "8801", is for tree groups only, and any other code, such as "1201",
                        // is for trees only.
                        var i = new Technology
                        {
                            Code = code,
                            LongDescription = longDescription,
                            ShortDescription = shortDescription,
                            Cost = cost,
                            ForTree = (!code.StartsWith("88")),
                            ForTreeGroup = (code.StartsWith("88")),
                            Project = projectModel,
                            BrinonorId = brinonorId
                        };

                        repository.Insert<Technology>(i);
                    }
                }
            }

            progress.Report(93);

            // COMPACTION
            foreach (DataRow row in _sourceDatabase.Query("SELECT * FROM C_ZHUTNENI").Rows)
            {
                var code = row.Field<string>("CODE")?.Trim();
                // The caption of this table is held in sum and stored as the description.
                var sum = row.Field<string>("CAPTION")?.Trim();
                var brinonorId = row.Field<int?>("EXTERNAL_ID");

                if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(sum))
                {
                    var item = projectModel.Compaction.FirstOrDefault(x => x.Code.Trim().ToLower() == code.ToLower());

                    if (item != null)
                    {
                        item.Description = sum;
                        item.BrinonorId = brinonorId;
                    }
                    else
                    {
                        var i = new Compaction { Code = code, Description = sum, Project = projectModel, BrinonorId = brinonorId };

                        repository.Insert<Compaction>(i);
                    }
                }
            }

            // Reported after the last table so the caller always sees 100, even if some tables
            // were empty.
            progress.Report(100);
        }

        /// <summary>
        /// Each step gets its own Progress&lt;int&gt; that maps the step's 0–100 onto a fixed slice
        /// of the overall bar: levels 0–5, inventory items 5–65, works 65–85 and attachments
        /// 85–100. The steps are awaited one after another, so each starts only when the previous
        /// one has finished.
        /// </summary>
        private async Task ImportData(ProjectImportDto projectToImport, ProjectDto importedProject, CoordinateSystem coordinateSystem, bool importAttachments, string sourceAttachmentsPath, IProgress<int> progress)
        {
            progress.Report(0);

            // One timestamp is captured and passed to every step and to the import history, so all
            // records from this run share the same time.
            var timestamp = DateTime.Now;

            await ImportLevels(projectToImport, importedProject, timestamp, new Progress<int>(x =>
            {
                // Decimal division with Math.Ceiling rounds fractions up; for example, a levels
                // report of 30 becomes ceil(1.5) = 2.
                progress.Report((int)Math.Ceiling((5 * x) / 100m));
            }));

            await ImportInventoryItems(projectToImport, importedProject, timestamp, coordinateSystem, new Progress<int>(x =>
            {
                // Example: an inventory-items report of 50 maps to ceil(5 + 30) = 35, and a report
                // of 100 maps to 65, where the works slice begins.
                progress.Report((int)Math.Ceiling((5) + (60 * x) / 100m));
            }));

            await ImportTreeWorks(projectToImport, importedProject, timestamp, new Progress<int>(x =>
            {
                progress.Report((int)Math.Ceiling((65) + (20 * x) / 100m));
            }));

            // Without attachments the overall bar jumps straight from 85 to the final 100.
            if (importAttachments)
            {
                await ImportAttachmentsAsync(timestamp, new Progress<int>(x =>
                {
                    progress.Report((int)Math.Ceiling((85) + (15 * x) / 100m));
                }), importedProject, projectToImport, sourceAttachmentsPath);
            }

            progress.Report(100);

            // The history is written after progress reaches 100 and is marked Modified when the
            // import overwrote an existing project, or Added otherwise.
            await _targetDatabase.Queries.SetImportHistory(importedProject.Guid, timestamp, (projectToImport.Overwrite) ? iSiMAN5.Data.Models.EntityState.Modified : iSiMAN5.Data.Models.EntityState.Added);
        }

        /// <summary>
        /// Returns the CAPTION of the first row whose CODE equals code exactly, case-sensitive and
        /// untrimmed. defaultValue is returned when no row matches or the matching caption is null.
        /// labelTable must have string columns CODE and CAPTION.
        /// </summary>
        private string GetLabel(string code, DataTable labelTable, string defaultValue)
        {
            var value = labelTable.AsEnumerable().Where(x => x.Field<string>("CODE") == code).Select(x => x.Field<string>("CAPTION")).FirstOrDefault();

            return (value ?? defaultValue);
        }
    }
}
