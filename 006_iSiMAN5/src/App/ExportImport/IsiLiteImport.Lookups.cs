/*
 * Resolves column values from the field-survey records to code-list entries of the imported
 * project, creating any entry that is missing. Each lookup method searches the project's in-memory
 * lookup table first. On a miss it inserts a new entity through the repository and adds a DTO for
 * it to that same table, so later rows in the same import find the entry instead of inserting a
 * duplicate. Pathogen import also makes sure a location entry exists and links pathogen, location
 * and tree. Rating values are filtered, deletion markers become record states, and Dispose
 * releases the source database and then deletes the temporary one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Caliburn.Micro;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Repositories;
using log4net;
using CalroNia.Wpf.Data;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.ExportImport
{
    public partial class IsiLiteImport : IDisposable
    {
        /// <summary>
        /// Matches the byte against the age class Code as text with an exact, case-sensitive
        /// comparison, so value 3 matches only the code "3". A null value returns null and changes
        /// nothing.
        /// </summary>
        private Guid? GetAgeClassGuid(byte? fyziologicke_stari, ProjectDto importedProject, IRepository repo)
        {
            if (fyziologicke_stari.HasValue)
            {
                AgeClassDto physAge = importedProject.GetLookuptableData<AgeClassDto>().FirstOrDefault(x => x.Code == fyziologicke_stari.ToString());
                if (physAge == null)
                {
                    // A created entry uses the number's text as both code and description, because
                    // the survey supplies no other label.
                    AgeClass newEntity = new AgeClass
                    {
                        Code = fyziologicke_stari.ToString(),
                        Description = fyziologicke_stari.ToString(),
                        ProjectGuid = importedProject.Guid,
                    };
                    repo.Insert(newEntity);
                    // Adding the DTO to the shared lookup list makes the next row with the same
                    // value take the found branch instead of inserting again.
                    importedProject.GetLookuptableData<AgeClassDto>().Add(new AgeClassDto(newEntity));
                    return newEntity.Guid;
                }
                else
                {
                    return physAge.Guid;
                }
                
            }
            return null;
        }

        /// <summary>
        /// Text codes are compared trimmed and case-insensitively, so " Ab " matches an existing
        /// code "ab". A new entry stores the value exactly as read, spaces included. Null or empty
        /// input returns null.
        /// </summary>
        private Guid? GetLongevityGuid(string perspektiva, ProjectDto importedProject, IRepository repo)
        {
            if (!string.IsNullOrEmpty(perspektiva))
            {
                LongevityDto item = importedProject.GetLookuptableData<LongevityDto>().FirstOrDefault(x => x.Code.Trim().ToLower() == perspektiva.Trim().ToLower());
                if (item == null)
                {
                    Longevity newEntity = new Longevity
                    {
                        Code = perspektiva,
                        Description = perspektiva,
                        ProjectGuid = importedProject.Guid,
                    };
                    repo.Insert(newEntity);
                    importedProject.GetLookuptableData<LongevityDto>().Add(new LongevityDto(newEntity));
                    return newEntity.Guid;
                }
                else
                {
                    return item.Guid;
                }

            }
            return null;
        }

        /// <summary>
        /// Uses the same exact text-of-byte matching and insert-on-miss pattern as the age class
        /// lookup, here for the compaction code list.
        /// </summary>
        private Guid? GetCompactionGuid(byte? zhutneni, ProjectDto importedProject, IRepository repo)
        {
            if (zhutneni.HasValue)
            {
                CompactionDto item = importedProject.GetLookuptableData<CompactionDto>().FirstOrDefault(x => x.Code == zhutneni.ToString());
                if (item == null)
                {
                    Compaction newEntity = new Compaction
                    {
                        Code = zhutneni.ToString(),
                        Description = zhutneni.ToString(),
                        ProjectGuid = importedProject.Guid,
                    };
                    repo.Insert(newEntity);
                    importedProject.GetLookuptableData<CompactionDto>().Add(new CompactionDto(newEntity));
                    return newEntity.Guid;
                }
                else
                {
                    return item.Guid;
                }

            }
            return null;
        }

        /// <summary>
        /// Uses the same exact text-of-byte matching and insert-on-miss pattern, here for the
        /// surface sealing code list.
        /// </summary>
        private Guid? GetSurfaceSealingGuid(byte? asfalt, ProjectDto importedProject, IRepository repo)
        {
            if (asfalt.HasValue)
            {
                SurfaceSealingDto item = importedProject.GetLookuptableData<SurfaceSealingDto>().FirstOrDefault(x => x.Code == asfalt.ToString());
                if (item == null)
                {
                    SurfaceSealing newEntity = new SurfaceSealing
                    {
                        Code = asfalt.ToString(),
                        Description = asfalt.ToString(),
                        ProjectGuid = importedProject.Guid,
                    };
                    repo.Insert(newEntity);
                    importedProject.GetLookuptableData<SurfaceSealingDto>().Add(new SurfaceSealingDto(newEntity));
                    return newEntity.Guid;
                }
                else
                {
                    return item.Guid;
                }

            }
            return null;
        }

        /// <summary>
        /// Uses the same exact text-of-byte matching and insert-on-miss pattern, here for the tree
        /// site code list.
        /// </summary>
        private Guid? GetTreeSiteGuid(byte? korenova_misa, ProjectDto importedProject, IRepository repo)
        {
            if (korenova_misa.HasValue)
            {
                TreeSiteDto item = importedProject.GetLookuptableData<TreeSiteDto>().FirstOrDefault(x => x.Code == korenova_misa.ToString());
                if (item == null)
                {
                    TreeSite newEntity = new TreeSite
                    {
                        Code = korenova_misa.ToString(),
                        Description = korenova_misa.ToString(),
                        ProjectGuid = importedProject.Guid,
                    };
                    repo.Insert(newEntity);
                    importedProject.GetLookuptableData<TreeSiteDto>().Add(new TreeSiteDto(newEntity));
                    return newEntity.Guid;
                }
                else
                {
                    return item.Guid;
                }

            }
            return null;
        }

        /// <summary>
        /// Links one named pathogen to the tree at the given location and adds the link to
        /// tree.TreePathogens. An empty name does nothing. The pathogen, the location entry and the
        /// link are each reused when they already exist and are created otherwise.
        /// </summary>
        private void ImportPathogen(string pathogenName, Tree tree, PathogenLocation.ImportLocations importLocation, ProjectDto importedProject, IRepository repo, Dictionary<Guid, List<TreePathogen>> treePathogens)
        {
            if (!string.IsNullOrEmpty(pathogenName))
            {
                // The name is first compared with scientific names and then with localized names,
                // both trimmed and case-insensitive. A new pathogen is created only if neither
                // comparison matches.
                PathogenDto pathogen = importedProject.GetLookuptableData<PathogenDto>().FirstOrDefault(x => x.ScientificName.Trim().ToLower() == pathogenName.Trim().ToLower());

                if (pathogen == null)
                {
                    pathogen = importedProject.GetLookuptableData<PathogenDto>().FirstOrDefault(x => x.LocalizedName.Trim().ToLower() == pathogenName.Trim().ToLower());
                }

                if (pathogen == null)
                {
                    // A created pathogen takes the survey name for both its scientific and
                    // localized name.
                    Pathogen newEntity = new Pathogen
                    {
                        ScientificName = pathogenName,
                        LocalizedName = pathogenName,
                        ProjectGuid = importedProject.Guid,
                    };
                    repo.Insert(newEntity);
                    pathogen = new PathogenDto(newEntity);
                    importedProject.GetLookuptableData<PathogenDto>().Add(pathogen);
                }

                // There is at most one location entry per import location value. When the first
                // one is created, its code and description come from the localized name of the
                // enum value.
                PathogenLocationDto location = importedProject.GetLookuptableData<PathogenLocationDto>().FirstOrDefault(x => x.ImportLocation == importLocation);
                if (location == null)
                {
                    PathogenLocation newEntity = new PathogenLocation
                    {
                        Code = GetPathogenLocationCode(importLocation),
                        Description = GetPathogenLocationDescription(importLocation),
                        ImportLocation = importLocation,
                        ProjectGuid = importedProject.Guid,
                    };
                    repo.Insert(newEntity);
                    location = new PathogenLocationDto(newEntity);
                    importedProject.GetLookuptableData<PathogenLocationDto>().Add(location);
                }

                TreePathogen treePathogen = null;
                // The dictionary is optional. When it holds links for this tree, a link at the
                // same location is reused, taking the one with the lowest RecordState enum value
                // first. That link then gets its pathogen replaced instead of a second link being
                // created.
                if (treePathogens != null && treePathogens.ContainsKey(tree.Guid))
                {
                    treePathogen = treePathogens[tree.Guid].Where(x => x.PathogenLocationGuid == location.Guid).OrderBy(x => x.RecordState).FirstOrDefault();
                }

                if (treePathogen == null)
                {
                    treePathogen = new TreePathogen
                    {
                        InventoryItemGuid = tree.Guid,
                        PathogenLocationGuid = location.Guid,
                        Index = 0,
                    };
                }

                // With no marker, the state follows the tree: Active when the tree is Active
                // and Deleted for any other tree state.
                treePathogen.RecordState = GetRecordState(null, tree.RecordState);

                treePathogen.PathogenGuid = pathogen.Guid;
                tree.TreePathogens.Add(treePathogen);
                
            }
        }

        /// <summary>
        /// The code is the lowercased first letters of each word of the localized description.
        /// </summary>
        private string GetPathogenLocationCode(PathogenLocation.ImportLocations importLocation)
        {
            return GetPathogenLocationDescription(importLocation).GetFirstWordLetters().ToLower();
        }

        private string GetPathogenLocationDescription(PathogenLocation.ImportLocations importLocation)
        {
            return LocalizationHelper.GetLocalized(importLocation.ToString(), true);
        }


        /// <summary>
        /// Existing technologies are matched by trimmed, case-insensitive code. A new technology is
        /// always enabled for both trees and tree groups, whatever treeGroup says. An existing one
        /// only gains the flag for the kind of item being imported.
        /// </summary>
        private Guid? GetTechnologyGuid(string technologie, ProjectDto importedProject, IRepository repo, bool treeGroup)
        {
            if (!string.IsNullOrEmpty(technologie))
            {
                TechnologyDto item = importedProject.GetLookuptableData<TechnologyDto>().FirstOrDefault(x => x.Code.Trim().ToLower() == technologie.Trim().ToLower());
                if (item == null)
                {
                    Technology newEntity = new Technology
                    {
                        Code = technologie,
                        ShortDescription = technologie,
                        LongDescription = technologie,
                        ProjectGuid = importedProject.Guid,
                        ForTree = true,
                        ForTreeGroup = true,
                    };
                    repo.Insert(newEntity);
                    importedProject.GetLookuptableData<TechnologyDto>().Add(new TechnologyDto(newEntity));
                    return newEntity.Guid;
                }
                else
                {
                    if (!treeGroup)
                    {
						// The underlying model object is attached to the repository before its
						// flag is set. The DTO and the model object are both updated so the
						// in-memory list and the stored entity agree.
						if (!item.ForTree)
						{
							repo.Attach(item.ModelObject);
							item.ForTree = true;
						    item.ModelObject.ForTree = true;
                        }
                    }
                    else
                    {
                        if (!item.ForTreeGroup)
                        {
							repo.Attach(item.ModelObject);
							item.ForTreeGroup = true;
						    item.ModelObject.ForTreeGroup = true;
                        }
                    }
                    return item.Guid;
                }

            }
            return null;
        }

        private Guid? GetPriorityGuid(byte? nalehavost, ProjectDto importedProject, IRepository repo)
        {
            if (nalehavost.HasValue)
            {
                PriorityDto item = importedProject.GetLookuptableData<PriorityDto>().FirstOrDefault(x => x.Code == nalehavost.ToString());
                if (item == null)
                {
                    // Newly created priorities get a Months value of 48, because the survey
                    // provides only the numeric code.
                    Priority newEntity = new Priority
                    {
                        Code = nalehavost.ToString(),
                        Description = nalehavost.ToString(),
                        ProjectGuid = importedProject.Guid,
                        Months = 48,
                    };
                    repo.Insert(newEntity);
                    importedProject.GetLookuptableData<PriorityDto>().Add(new PriorityDto(newEntity));
                    return newEntity.Guid;
                }
                else
                {
                    return item.Guid;
                }

            }
            return null;
        }

        /// <summary>
        /// Contractors are matched by trimmed, case-insensitive CnCode. A new contractor uses that
        /// code as its name too, since no name is available.
        /// </summary>
        private Guid? GetContractorGuid(string cnCode, ProjectDto importedProject, IRepository repo)
        {
            if (!string.IsNullOrEmpty(cnCode))
            {
                ContractorDto item = importedProject.GetLookuptableData<ContractorDto>().FirstOrDefault(x => x.CnCode.Trim().ToLower() == cnCode.Trim().ToLower());
                if (item == null)
                {
                    Contractor newEntity = new Contractor
                    {
                        Name = cnCode,
                        CnCode = cnCode,
                        ProjectGuid = importedProject.Guid,
                    };
                    repo.Insert(newEntity);
                    importedProject.GetLookuptableData<ContractorDto>().Add(new ContractorDto(newEntity));
                    return newEntity.Guid;
                }
                else
                {
                    return item.Guid;
                }

            }
            return null;
        }

        /// <summary>
        /// Returns the value only when _allowedRatingValues contains it. Any other value is dropped
        /// to null, and a warning naming the field, the value and the record identifiers cislo,
        /// rfid and strom_id is written to the import log. A null input returns null and logs
        /// nothing.
        /// </summary>
        private byte? Validate02345Field(byte? fieldValue, string nameLocalization, int cislo, string rfid, int strom_id, ProjectImportDto projectToImport)
        {
            if (fieldValue.HasValue)
            {
                if (_allowedRatingValues.Contains(fieldValue.Value))
                {
                    return fieldValue;
                }
                else
                {
                    AddToImportLog(LocalizationHelper.GetLocalized("Messages.ImportWarningInventoryItemWrongValue", LocalizationHelper.GetLocalized(nameLocalization, true), fieldValue.ToString(), cislo.ToString(), rfid, strom_id.ToString()), projectToImport, false);
                    return null;
                }
            }

            return null;
        }


        /// <summary>
        /// Maps a deletion marker to a record state. A parent state other than Active forces
        /// Deleted in every branch except "Y". For example, "x" on a tree record with an Active
        /// parent gives Active, while the same "x" with a Deleted parent gives Deleted.
        /// </summary>
        private RecordStates GetRecordState(string smazat, RecordStates parentState = RecordStates.Active, bool treeWork = false)
        {
            // A null, empty or whitespace marker means no change of its own, so the result depends
            // only on the parent.
            if (string.IsNullOrWhiteSpace(smazat))
            {
                if (parentState != RecordStates.Active)
                {
                    return RecordStates.Deleted;
                }
                else
                {
                    return RecordStates.Active;
                }

            }
            // The comparison uses ToUpper but does not trim, so "x" counts while " X" falls
            // through to the last branch. "X" is honoured only when treeWork is false.
            if (smazat.ToUpper() == "X" && !treeWork)
            {
                if (parentState != RecordStates.Active)
                {
                    return RecordStates.Deleted;
                }
                return RecordStates.Active;
            }
            else if (smazat.ToUpper() == "Y" && !treeWork)
            {
                return RecordStates.Active;
            }
            else if (smazat.ToUpper() == "Z" && treeWork)
            {
                if (parentState != RecordStates.Active)
                {
                    return RecordStates.Deleted;
                }
                return RecordStates.Active;
            }
            else
            {
                // An unknown marker is treated like an empty one.
                if (parentState != RecordStates.Active)
                {
                    return RecordStates.Deleted;
                }
                return RecordStates.Active;
            }
        }


        /// <summary>
        /// The entity's Guid is replaced from the row only when the import overwrites. The column
        /// defaults to "GUID". If the text does not convert to a Guid, the entity keeps the Guid it
        /// already had.
        /// </summary>
        private void SetGuid(BaseEntity entity, DataRow row, ProjectImportDto projectToImport, string guidColumn = "GUID")
        {
            if (projectToImport.Overwrite)
            {
                var value = row.Field<string>(guidColumn);
                var guid = value.ToGuid();
                if (guid != null)
                {
                    entity.Guid = guid.Value;
                }
            }
        }


        /// <summary>
        /// The source database is disposed before the temporary database is deleted. The
        /// null-conditional call lets Dispose run even when no source was opened.
        /// </summary>
        public void Dispose()
        {
            _sourceDatabase?.Dispose();
            DeleteTempDatabase();
        }
    }
}
