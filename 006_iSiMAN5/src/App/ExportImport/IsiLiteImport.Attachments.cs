/*
 * Copies the photos of one project's trees from the source database into the target database, then
 * saves each photo file into the target's multimedia storage. ImportAttachmentsAsync reads the
 * source photo rows and keeps only rows whose tree was imported and whose file can be found. It
 * pairs each new attachment with its resolved file path, bulk-inserts all attachment rows, and
 * then reloads them in small batches to save the file data against them. Progress runs from 0 to
 * 30 while reading, then to 90 during the insert, and file saving reports its own 0 to 60 scale.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using log4net;
using MahApps.Metro.IconPacks;
using SkiaSharp;
using CalroNia.Wpf.Data;
using CalroNia.Wpf.Extensions;
using Attachment = iSiMAN5.Data.Models.Attachment;

namespace iSiMAN5.App.ExportImport
{
    public partial class IsiLiteImport : IDisposable
    {
        private async Task ImportAttachmentsAsync(DateTime timestamp, IProgress<int> progress, ProjectDto importedProject, ProjectImportDto projectToImport, string sourceAttachmentsPath)
        {
            progress.Report(0);
            var attachmentsDt = _sourceDatabase.Query($@"SELECT *
																FROM T_STROM_FOTKA
																WHERE MESTO_ID = {projectToImport.MestoId}");

            progress.Report(6);

            Dictionary<InventoryItemAttachment, string> attachments = new Dictionary<InventoryItemAttachment, string>();

            int totalRows = attachmentsDt.Rows.Count;
            // For 1000 rows, chunks is 50 and step is 24/(1000/50)=1.2, so every 50th row adds 1.2
            // and the total reaches 24 (progress 30). For 120 rows, step is 24/2=12. With zero
            // rows, step stays 0 and the loop body never runs, so the modulo below is never
            // evaluated with a zero divisor.
            int chunks = Math.Min(50, totalRows);
            decimal step = chunks > 0 ? 24m / (totalRows / chunks) : 0m;
            decimal currentProgress = 0;
            int roundProgress = 0;

            int i = 0;
            foreach (DataRow dataRow in attachmentsDt.Rows)
            {
                i++;
                if (i % chunks == 0)
                {
                    currentProgress += step;
                    // Rounding up and reporting only on change keeps the same percentage from
                    // being reported twice.
                    int newProgress = (int)Math.Ceiling(currentProgress);
                    if (roundProgress != newProgress)
                    {
                        progress.Report(6 + newProgress);
                        roundProgress = newProgress;
                    }
                }

                int stromId = dataRow.Field<int>("STROM_ID");
                string deleted = dataRow.Field<string>("SMAZAT");
                string comment = dataRow.Field<string>("POPIS");
                string source = dataRow.Field<string>("ZDROJ");
                int? externalId = dataRow.Field<int?>("EXTERNAL_ID");

                // A row whose tree is not in StromMapping is dropped without a log entry.
                if (!projectToImport.StromMapping.ContainsKey(stromId))
                {
                    continue;
                }

                var targetApp = projectToImport.StromMapping[stromId];

                string actualSource = null;
                // The stored path is tried as is first. If that file is missing, the same file
                // name is tried under sourceAttachmentsPath, so "X:\old\a.jpg" falls back to
                // sourceAttachmentsPath\a.jpg.
                if (!string.IsNullOrEmpty(source))
                {
                    if (File.Exists(source))
                    {
                        actualSource = source;
                    }
                    else
                    {
                        var alternativePath = Path.Combine(sourceAttachmentsPath, Path.GetFileName(source));
                        if (File.Exists(alternativePath))
                        {
                            actualSource = alternativePath;
                        }
                    }
                }

                // A row with an empty path or no file in either place is skipped without a log
                // entry.
                if (actualSource == null)
                {
                    continue;
                }

                var appAsset = AttachmentDto.FromFile(actualSource);

                InventoryItemAttachment newAttachment = new InventoryItemAttachment
                {
                    InventoryItemGuid = targetApp.Guid,
                    RecordState = GetRecordState(deleted, targetApp.RecordState, false),
                    Comments = comment,
                    Name = appAsset.Name,
                    Extension = appAsset.Extension,
                    DataType = appAsset.DataType,
                    BrinonorId = externalId
                };

                // The Guid set here is the key the batch loop later uses to find the inserted row
                // again.
                SetGuid(newAttachment, dataRow, projectToImport, "GUID");

                // The resolved path is stored with the attachment so the save step can read the
                // file without resolving it again.
                attachments.Add(newAttachment, actualSource);
            }

            progress.Report(30);

            List<InventoryItemAttachment> newAttachmentsList = attachments.Keys.ToList();
            // Every row gets the same timestamp as LastChange and a constant Type of 2. The insert
            // callback maps item index i to 30+ceil(60*(i+1)/totalRows). totalRows also counts
            // skipped rows, so with 100 rows, i=49 reports 60.
            await _targetDatabase.Queries.InsertData(newAttachmentsList, "D_Attachment", new Dictionary<string, (Func<InventoryItemAttachment, object>, Type)>{
                    { "Guid", ( delegate(InventoryItemAttachment x) { return x.Guid; }, typeof(Guid))  },
	                { "LastChange", ( delegate(InventoryItemAttachment x) { return timestamp; }, typeof(DateTime))  },
	                { "RecordState", ( delegate(InventoryItemAttachment x) { return (int)x.RecordState; }, typeof(int))  },
	                { "Type", ( delegate(InventoryItemAttachment x) { return 2; }, typeof(int))  },
	                { "InventoryItemGuid", ( delegate(InventoryItemAttachment x) { return x.InventoryItemGuid; }, typeof(Guid))  },
	                { "Name", ( delegate(InventoryItemAttachment x) { return x.Name; }, typeof(string))  },
	                { "Extension", ( delegate(InventoryItemAttachment x) { return x.Extension; }, typeof(string))  },
	                { "Comments", ( delegate(InventoryItemAttachment x) { return x.Comments; }, typeof(string))  },
	                { "DataType", ( delegate(InventoryItemAttachment x) { return (int)x.DataType; }, typeof(int))  },
	                { "BrinonorId", ( delegate(InventoryItemAttachment x) { return x.BrinonorId; }, typeof(int))  }
	            }, projectToImport.Overwrite, null, new Progress<int>(i => progress.Report(30 + (int)Math.Ceiling(60d * (i + 1) / totalRows))));

            List<(Guid Guid, string Tag)> targetItems = null;

            // Item guids and tags are loaded only for External storage, because only
            // then is a parent tag passed to SaveData.
            if (_targetDatabase.Multimedia.StorageType == MultimediaStorage.StorageTypes.External)
            {
                using IRepository targetRepo = _targetDatabase.GetRepository();
                targetRepo.Context.RecordStateFilterEnabled = false;

                var data = await targetRepo.GetQueryable<InventoryItem>().Where(x => x.ProjectGuid == importedProject.Guid).Select(x => new { x.Guid, x.Tag }).ToListAsync();
                targetItems = data.Select(x => (x.Guid, x.Tag)).ToList();
            }

            // Each batch of five gets its own repository, which is disposed after its save, so
            // only five attachments' data and thumbnails are loaded at a time.
            int chunkSize = 5;
            for (int offset = 0; offset < newAttachmentsList.Count; offset += chunkSize)
            {
                // For 20 attachments, offset 10 reports ceil(60*11/20)=33.
                progress.Report((int)Math.Ceiling(60d * (offset + 1) / newAttachmentsList.Count));

                var chunkTargetGuids = newAttachmentsList.Skip(offset).Take(chunkSize).Select(x => x.Guid).ToList();

                using IRepository targetRepo = _targetDatabase.GetRepository();
                // With the record-state filter off, attachments inserted in any record state can
                // still be found.
                targetRepo.Context.RecordStateFilterEnabled = false;
                targetRepo.Context.DoNotSaveLastChange = true;

                // Data and Thumbnail are loaded into this context, so the SaveAsync below also
                // writes any changes SaveData makes to them.
                var chunkTargetAttachments = targetRepo.GetQueryable<Attachment>().Where(x => chunkTargetGuids.Contains(x.Guid)).Include(x => x.Data).Include(x => x.Thumbnail);

                var targetAttachments = await chunkTargetAttachments.ToListAsync();

                foreach (var sourceAttachment in newAttachmentsList.Skip(offset).Take(chunkSize))
                {
                    var targetAttachment = targetAttachments.FirstOrDefault(x => x.Guid == sourceAttachment.Guid);
                    // An attachment whose row is not found after the insert gets no file and no
                    // log entry.
                    if (targetAttachment == null)
                    {
                        continue;
                    }

                    try
                    {
                        string parentTag = null;

                        if (_targetDatabase.Multimedia.StorageType == MultimediaStorage.StorageTypes.External && targetItems != null)
                        {
                            // Only attachments loaded as InventoryItemAttachment get a tag, looked
                            // up from their parent item's Guid.
                            if (targetAttachment is InventoryItemAttachment invAttachment)
                            {
                                parentTag = targetItems.Where(x => x.Guid == invAttachment.InventoryItemGuid).Select(x => x.Tag).FirstOrDefault();
                            }
                        }

                        _targetDatabase.Multimedia.SaveData(targetAttachment, attachments[sourceAttachment], importedProject.ModelObject, parentTag);
                    }
                    catch (Exception ex)
                    {
                        // A failed file is logged with its name and all nested exception messages,
                        // and the batch continues with the next attachment.
                        AddToImportLog(LocalizationHelper.GetLocalized("Messages.ImportFileError", sourceAttachment.Name, ex.GetAllMessages(" ")), projectToImport, false);
                    }
                }

                // The save runs once per batch, after every file in it has been attempted.
                await targetRepo.SaveAsync();
            }
        }
    }
}
