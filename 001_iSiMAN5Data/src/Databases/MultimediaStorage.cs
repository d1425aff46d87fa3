/*
 * Decides where attachment bytes live and moves them there: inside the attachment entities when
 * storage is Internal, or as files under Path in one folder per project when it is External. Init
 * reads the storage type and path from the settings table, and first seeds them from an earlier
 * SetStorage call if neither row exists yet. SetPath can later persist a new external path. Images
 * go through PrepareImage before storage, which rotates them, removes one EXIF entry, limits their
 * size and builds a thumbnail. Path lookups use a project folder named "Name-guid" and files named
 * "prefix-guid.ext". When the name part has changed, the lookups rename the folder or file on disk
 * that matches by GUID, so reading data can also move files.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ImageProcessor;
using ImageProcessor.Imaging;
using ImageProcessor.Imaging.Formats;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using CalroNia.Wpf;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.Data.Databases
{
    /// <summary>
    /// Every public operation branches on StorageType, and external branches also require Exists.
    /// Any other state either does nothing, returns null, or throws "Storage is not accessible".
    /// </summary>
    public class MultimediaStorage
    {
        public enum StorageTypes
        {
            Undefined = -1,
            Internal = 0,
            External = 1
        }

        /// <summary>
        /// Source of repositories, the database type check and the bulk attachment queries.
        /// </summary>
        private readonly IDatabase _database;
        /// <summary>
        /// The choice made by SetStorage before Init. Init writes it to the settings table only
        /// when neither settings row exists.
        /// </summary>
        private StorageTypes _initType;
        /// <summary>
        /// External folder chosen by SetStorage. Init persists it only when it is not null or
        /// empty.
        /// </summary>
        private string _initPath;
        /// <summary>
        /// Encoder for thumbnails. PrepareImage passes it to ToByteArray, and the thumbnail file is
        /// always named with a .jpg suffix.
        /// </summary>
        private readonly ISupportedImageFormat _thumbFormat;

        /// <summary>
        /// Pixel limit per quality level, passed to ResizeImage as a square box. A quality missing
        /// from this table gives no limit, so the image keeps its size.
        /// </summary>
        private static readonly Dictionary<ImageQuality, int> _imageLimits = new Dictionary<ImageQuality, int>()
        {
            { ImageQuality.Small, 1800 },
            { ImageQuality.Medium, 2500 },
            { ImageQuality.Large, 3600 },
        };

        /// <summary>
        /// Side of the square box that thumbnails are fitted to in PrepareImage.
        /// </summary>
        private const int THUMB_SIZE = 200;

        /// <summary>
        /// Type and seed type start Undefined, so Init reads them from the settings and SetStorage
        /// takes effect; thumbnails are JPEG (*_thumb.jpg).
        /// </summary>
        public MultimediaStorage(IDatabase database)
        {
            _database = database;
            _thumbFormat = new JpegFormat();
            StorageType = StorageTypes.Undefined;
            _initType = StorageTypes.Undefined;
        }

        public StorageTypes StorageType { get; private set; }
        public string Path { get; private set; }

        /// <summary>
        /// Internal storage always counts as present. External storage is present only when Path is
        /// set and the folder currently exists on disk, and this is checked again on every call.
        /// </summary>
        public bool Exists
        {
            get
            {
                if (StorageType == StorageTypes.Internal)
                    return true;

                if (StorageType == StorageTypes.External && !string.IsNullOrWhiteSpace(Path) && Directory.Exists(Path))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Runs only while StorageType is Undefined, so calling it again after it succeeds changes
        /// nothing.
        /// </summary>
        public async Task Init()
        {
            if (StorageType == StorageTypes.Undefined)
            {
                using (IRepository repo = _database.GetRepository())
                {
                    DbSettings typeSettings = (await repo.FindAllAsync<DbSettings>(x => x.Key == DbSettings.MULTIMEDIA_STORAGE_TYPE)).FirstOrDefault();
                    DbSettings pathSettings = (await repo.FindAllAsync<DbSettings>(x => x.Key == DbSettings.MULTIMEDIA_PATH)).FirstOrDefault();

                    // Seeds the settings only on a fresh database, meaning SetStorage chose a type
                    // and neither key is stored yet. An existing row is never overwritten here.
                    if (_initType != StorageTypes.Undefined && typeSettings == null && pathSettings == null)
                    {
                        typeSettings = new DbSettings()
                        {
                            Key = DbSettings.MULTIMEDIA_STORAGE_TYPE,
                            Value = ((int)_initType).ToString()
                        };
                        repo.Insert(typeSettings);

                        if (!string.IsNullOrEmpty(_initPath))
                        {
                            pathSettings = new DbSettings()
                            {
                                Key = DbSettings.MULTIMEDIA_PATH,
                                Value = _initPath
                            };
                            repo.Insert(pathSettings);
                        }

                        // Saved before the type is decided, so the seeded rows are stored even if
                        // the Internal check below then throws.
                        await repo.SaveAsync();
                    }

                    // Only the exact value "0" selects Internal. Any other value, and also a
                    // missing type row, falls through to External. For example, with no rows and
                    // no SetStorage call, the type becomes External, Path stays null, and Exists
                    // is false.
                    if (typeSettings != null && typeSettings.Value == ((int)StorageTypes.Internal).ToString())
                    {
                        if (_database.Type == DatabaseType.SQLite)
                        {
                            StorageType = StorageTypes.Internal;
                        }
                        else
                        {
                            throw new ISiManDataException(LocalizationHelper.Localize("Messages.InternalStorageNotAllowed", "Internal storage is allowed only for SQLite database."));
                        }
                    }
                    else
                    {
                        StorageType = StorageTypes.External;
                        if (pathSettings != null)
                        {
                            Path = pathSettings.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the preferred storage for Init to seed. It is ignored once the type is resolved
        /// and when the type passed is Undefined. Internal is rejected right away unless the
        /// database is SQLite, and an Internal choice keeps any earlier _initPath.
        /// </summary>
        public void SetStorage(StorageTypes type, string path = null)
        {
            if (StorageType == StorageTypes.Undefined)
            {
                if (type == StorageTypes.Internal)
                {
                    if (_database.Type != DatabaseType.SQLite)
                    {
                        throw new ISiManDataException(LocalizationHelper.Localize("Messages.InternalStorageNotAllowed", "Internal storage is allowed only for SQLite database."));
                    }
                    else
                    {
                        _initType = type;
                    }
                }
                else if (type == StorageTypes.External)
                {
                    _initType = type;
                    _initPath = path;
                }
            }
        }

        /// <summary>
        /// Has effect only in External mode. With temp set, only the in-memory Path changes.
        /// Otherwise the type row is created if missing, the path row is inserted or updated, both
        /// are saved, and then Path is updated.
        /// </summary>
        public async Task SetPath(string path, bool temp = false)
        {
            if (StorageType == StorageTypes.External)
            {
                if (!temp)
                {
                    using (var repo = _database.GetRepository())
                    {
                        var typeSettings = (await repo.FindAllAsync<DbSettings>(x => x.Key == DbSettings.MULTIMEDIA_STORAGE_TYPE)).FirstOrDefault();
                        if (typeSettings == null)
                        {
                            typeSettings = new DbSettings
                            {
                                Key = DbSettings.MULTIMEDIA_STORAGE_TYPE,
                                Value = ((int)StorageTypes.External).ToString()
                            };
                            repo.Insert(typeSettings);
                        }

                        var pathSettings = (await repo.FindAllAsync<DbSettings>(x => x.Key == DbSettings.MULTIMEDIA_PATH)).FirstOrDefault();
                        if (pathSettings == null)
                        {
                            pathSettings = new DbSettings
                            {
                                Key = DbSettings.MULTIMEDIA_PATH,
                                Value = path
                            };
                            repo.Insert(pathSettings);
                        }
                        else
                        {
                            pathSettings.Value = path;
                        }

                        await repo.SaveAsync();
                    }
                }

                Path = path;
            }
        }

        /// <summary>
        /// Stores a new attachment from a file on disk. Images are first converted by PrepareImage
        /// using the project's quality setting, and other types keep their bytes unchanged. The
        /// caller must persist the attachment entity, which gets new data rows in Internal mode and
        /// a DiskStorageFileName in External mode.
        /// </summary>
        public void SaveData(Attachment attachment, string filePath, Project project, string prefix = null)
        {
            byte[] data = null;
            byte[] thumbnail = null;

            if (attachment.DataType == Attachment.AttachmentDataTypes.Image)
            {
                using (ImageFactory imageFactory = new ImageFactory(false).Load(filePath))
                {
                    PrepareImage(imageFactory, project.ProjectSettings.AttachmentImageQuality, attachment, out data, out thumbnail);
                }
            }

            if (StorageType == StorageTypes.Internal)
            {
                if (data == null)
                {
                    // non-image
                    data = File.ReadAllBytes(filePath);
                }
                // For non-images the thumbnail row is still created, with a null Thumbnail.
                attachment.Data = new AttachmentData() { Attachment = attachment, Data = data };
                attachment.Thumbnail = new AttachmentThumbnail() { Attachment = attachment, Thumbnail = thumbnail };
            }
            else if (StorageType == StorageTypes.External && Exists)
            {
                // The returned path names a file that does not exist yet. Only its file name is
                // stored on the attachment, and the project folder is rebuilt from the project on
                // every lookup.
                string assetPath = CreateExternalStoragePath(attachment, project, prefix);
                attachment.DiskStorageFileName = System.IO.Path.GetFileName(assetPath);
                FileInfo fi = new FileInfo(assetPath);
                // Creates the project folder on first use. Creating it has no effect if the folder
                // already exists.
                fi.Directory.Create();

                if (data != null)
                {
                    File.WriteAllBytes(assetPath, data);
                }
                else
                {
                    // Non-images are copied without change. File.Copy does not overwrite, and the
                    // unique name from CreateExternalStoragePath keeps the target free.
                    File.Copy(filePath, assetPath);
                }
                if (thumbnail != null)
                {
                    string dir = System.IO.Path.GetDirectoryName(assetPath);
                    // Thumbnail sits beside the data file under the same base name. For example,
                    // "A1-abc.png" gets "A1-abc_thumb.jpg".
                    string thumbName = System.IO.Path.GetFileNameWithoutExtension(assetPath) + "_thumb" + ".jpg";
                    File.WriteAllBytes(System.IO.Path.Combine(dir, thumbName), thumbnail);
                }
            }
            else
            {
                throw new InvalidOperationException("Storage is not accessible");
            }
        }

        /// <summary>
        /// Replaces an attachment's bytes, for example after an image edit, and keeps its stored
        /// location. LastChange is set only when storage is accessible.
        /// </summary>
        public void UpdateData(Attachment attachment, byte[] data, Project project)
        {
            byte[] newData = data;
            byte[] thumbnail = null;

            if (attachment.DataType == Attachment.AttachmentDataTypes.Image)
            {
                using (ImageFactory newImageFactory = new ImageFactory(false).Load(data))
                {
                    // Reads the currently stored image so that its EXIF items can be copied onto
                    // the new bytes, which keeps metadata across edits. The old item list is
                    // assigned before PrepareImage so that the orientation entry is still removed
                    // from the result.
                    byte[] oldData = GetData(attachment, project);
                    if (oldData != null)
                    {
                        using (ImageFactory oldImageFactory = new ImageFactory(false).Load(oldData))
                        {
                            newImageFactory.ExifPropertyItems = oldImageFactory.ExifPropertyItems;
                            PrepareImage(newImageFactory, project.ProjectSettings.AttachmentImageQuality, attachment, out newData, out thumbnail);
                        }
                    }
                    else
                    {
                        PrepareImage(newImageFactory, project.ProjectSettings.AttachmentImageQuality, attachment, out newData, out thumbnail);
                    }
                }
            }

            if (StorageType == StorageTypes.Internal)
            {
                attachment.LastChange = DateTime.Now;
                attachment.Data = new AttachmentData() { Attachment = attachment, Data = newData };
                attachment.Thumbnail = new AttachmentThumbnail() { Attachment = attachment, Thumbnail = thumbnail };
            }
            else if (StorageType == StorageTypes.External && Exists)
            {
                attachment.LastChange = DateTime.Now;

                string storageDataPath = GetExternalStorageDataPath(attachment, project);
                // Overwrites the existing file in place. GetExternalStorageDataPath may first
                // rename a GUID-matching file to the stored name.
                File.WriteAllBytes(storageDataPath, newData);

                if (thumbnail != null)
                {
                    string storageThumbnailPath = GetExternalStorageThumbnailPath(attachment, project);
                    File.WriteAllBytes(storageThumbnailPath, thumbnail);
                }
            }
            else
            {
                throw new InvalidOperationException("Storage is not accessible");
            }
        }

        /// <summary>
        /// Returns null when nothing is stored: no data row in Internal mode, or no file or
        /// inaccessible storage in External mode. In External mode the lookup may rename files on
        /// disk as a side effect.
        /// </summary>
        public byte[] GetData(Attachment attachment, Project project)
        {
            byte[] data = null;

            if (StorageType == StorageTypes.Internal)
            {
                data = attachment.Data?.Data;
            }
            else if (StorageType == StorageTypes.External && Exists)
            {
                string storageDataPath = GetExternalStorageDataPath(attachment, project);
                if (File.Exists(storageDataPath))
                {
                    data = File.ReadAllBytes(storageDataPath);
                }
            }

            return data;
        }

        /// <summary>
        /// Only images have thumbnails, so other types always return null.
        /// </summary>
        public byte[] GetThumbnail(Attachment attachment, Project project)
        {
            byte[] thumbnail = null;

            if (attachment.DataType == Attachment.AttachmentDataTypes.Image)
            {
                if (StorageType == StorageTypes.Internal)
                {
                    thumbnail = attachment.Thumbnail?.Thumbnail;
                }
                else if (StorageType == StorageTypes.External && Exists)
                {
                    string storageThumbnailPath = GetExternalStorageThumbnailPath(attachment, project);
                    if (File.Exists(storageThumbnailPath))
                    {
                        thumbnail = File.ReadAllBytes(storageThumbnailPath);
                    }
                }
            }

            return thumbnail;
        }

        /// <summary>
        /// Internal mode reports true without looking at the bytes. External mode reports true only
        /// if the data file exists, after any rename done by the path lookup.
        /// </summary>
        public bool HasAttachmentData(Attachment attachment, Project project)
        {
            if (StorageType == StorageTypes.Internal)
                return true;

            if (StorageType == StorageTypes.External && Exists)
            {
                string storageDataPath = GetExternalStorageDataPath(attachment, project);
                if (File.Exists(storageDataPath))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the stored bytes to path, replacing any file already there. Nothing is written
        /// when there is no data.
        /// </summary>
        public void ExportData(string path, Attachment attachment, Project project)
        {
            if (StorageType == StorageTypes.Internal)
            {
                byte[] data = attachment.Data?.Data;
                if (data != null)
                    File.WriteAllBytes(path, data);
            }
            else if (StorageType == StorageTypes.External && Exists)
            {
                string storageDataPath = GetExternalStorageDataPath(attachment, project);
                if (File.Exists(storageDataPath))
                {
                    File.Copy(storageDataPath, path, true);
                }
            }
        }

        public void Delete(Attachment attachment, Project project)
        {
            if (StorageType == StorageTypes.Internal)
            {
                // Internal deletion clears the byte arrays but keeps the data and thumbnail rows,
                // so the caller must save the entity for the change to take effect.
                if (attachment.Data != null)
                    attachment.Data.Data = null;
                if (attachment.Thumbnail != null)
                    attachment.Thumbnail.Thumbnail = null;
            }
            else if (StorageType == StorageTypes.External && Exists)
            {
                string storageDataPath = GetExternalStorageDataPath(attachment, project);
                if (storageDataPath != null && File.Exists(storageDataPath))
                {
                    File.Delete(storageDataPath);
                }

                string storageThumbnailPath = GetExternalStorageThumbnailPath(attachment, project);
                if (storageThumbnailPath != null && File.Exists(storageThumbnailPath))
                {
                    File.Delete(storageThumbnailPath);
                }
            }
        }

        /// <summary>
        /// Removes the project's attachments from the database first, then deletes its whole
        /// external folder. If the query throws, the files stay in place.
        /// </summary>
        public async Task DeleteAll(Project project)
        {
            await _database.Queries.DeleteAttachments(project.Guid);
            DeleteExternalData(project);
        }

        /// <summary>
        /// Deletes the project folder recursively, including any files not recorded in the
        /// database. Finding the folder may first rename a GUID-matching folder.
        /// </summary>
        public void DeleteExternalData(Project project)
        {
            if (StorageType == StorageTypes.External && Exists)
            {
                var projectDir = GetProjectDir(project);
                string projectDirPath = System.IO.Path.Combine(Path, projectDir);
                if (Directory.Exists(projectDirPath))
                {
                    Directory.Delete(projectDirPath, true);
                }
            }
        }

        /// <summary>
        /// Takes disk file names rather than entities, so it can clean up files after their records
        /// are gone. Empty names are skipped, and the thumbnail name is derived the same way
        /// SaveData builds it.
        /// </summary>
        public void DeleteExternalData(Project project, List<string> attachments)
        {
            if (StorageType == StorageTypes.External && Exists)
            {
                foreach (var attachment in attachments)
                {
                    if (string.IsNullOrEmpty(attachment))
                        continue;

                    string storageDataPath = GetExternalStorageDataPath(attachment, project);
                    if (File.Exists(storageDataPath))
                    {
                        File.Delete(storageDataPath);
                    }
                    string thumbnailFileName = System.IO.Path.GetFileNameWithoutExtension(storageDataPath) + "_thumb" + ".jpg";
                    string thumbnailPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(storageDataPath), thumbnailFileName);
                    if (File.Exists(thumbnailPath))
                    {
                        File.Delete(thumbnailPath);
                    }
                }
            }
        }

        /// <summary>
        /// Internal size comes from a database query by attachment GUID, without loading the bytes.
        /// External size is the file length. In all other cases the result is null.
        /// </summary>
        public async Task<long?> GetSize(Attachment attachment, Project project)
        {
            if (StorageType == StorageTypes.Internal)
            {
                return await _database.Queries.GetAttachmentDataSize(attachment.Guid);
            }
            else if (StorageType == StorageTypes.External && Exists)
            {
                string storageDataPath = GetExternalStorageDataPath(attachment, project);
                if (storageDataPath != null && File.Exists(storageDataPath))
                {
                    return new FileInfo(storageDataPath).Length;
                }
            }

            return null;
        }

        /// <summary>
        /// Calling GetProjectDir is what does the work here. If no folder has the new "Name-guid"
        /// name, it moves the single folder ending with "-guid" to that name.
        /// </summary>
        public void UpdateProjectName(Project project)
        {
            if (StorageType == StorageTypes.External && Exists)
            {
                // rename project folder
                var path = GetProjectDir(project);
            }
        }

        /// <summary>
        /// Renames external files after an inventory item's Tag changes. It selects items with
        /// attachments, either by the given GUIDs or, when that list is null, by level. Passing
        /// neither throws.
        /// </summary>
        public async Task UpdateInventoryItemPrefix(Project project, List<Guid> inventoryItemGuids, Guid? levelGuid = null)
        {
            if (StorageType == StorageTypes.External && Exists)
            {
                using (IRepository repo = _database.GetRepository())
                {
                    IQueryable<InventoryItem> q = repo.GetQueryable<InventoryItem>();
                    if (inventoryItemGuids != null)
                    {
                        q = q.Where(x => inventoryItemGuids.Contains(x.Guid) && x.Attachments.Count > 0);
                    }
                    else if (levelGuid != null)
                    {
                        q = q.Where(x => x.LevelGuid == levelGuid.Value && x.Attachments.Count > 0);
                    }
                    else
                    {
                        throw new ArgumentException("");
                    }

                    var qRes = await q.Select(x => new { x.Tag, x.Attachments }).ToListAsync();
                    foreach (var inventory in qRes)
                    {
                        foreach (InventoryItemAttachment attachment in inventory.Attachments)
                        {
                            // Keeps the Tail after "-" of the old name and puts the current tag in
                            // front of it. For example, an old name "OLD-uid" with tag "NEW"
                            // becomes "NEW-uid".
                            string uid = attachment.DiskStorageFileName.Tail("-");
                            string newPath = $"{inventory.Tag}-{uid}";

                            if (attachment.DiskStorageFileName != newPath)
                            {
                                attachment.DiskStorageFileName = newPath;

                                // The file is renamed by these lookups. The new name does not
                                // exist on disk yet, so each lookup moves the single file that
                                // ends with "-" plus the kept part to the new name. Two or more
                                // matches throw.
                                string oldFile = GetExternalStorageDataPath(attachment, project);
                                string oldThumb = GetExternalStorageThumbnailPath(attachment, project);
                            }
                        }
                    }

                    // Saves the new DiskStorageFileName values only after every file has been
                    // moved, so a throw part way leaves files renamed but the names unsaved.
                    await repo.SaveAsync();
                }
            }
        }

        /// <summary>
        /// Copies an attachment's data and thumbnail from another storage, which may be of either
        /// type, into this one. In Internal mode it expects the target's Data and Thumbnail objects
        /// to already exist.
        /// </summary>
        public void ImportData(Attachment sourceAttachment, MultimediaStorage sourceStorage, Project sourceProject, 
            Attachment targetAttachment, Project targetProject, string targetPrefix)
        {
            byte[] data = sourceStorage.GetData(sourceAttachment, sourceProject);
            byte[] thumbnail = sourceStorage.GetThumbnail(sourceAttachment, sourceProject);

            if (StorageType == StorageTypes.Internal)
            {
                targetAttachment.Data.Data = data;
                targetAttachment.Thumbnail.Thumbnail = thumbnail;
                targetAttachment.DiskStorageFileName = null;
            }
            else if (StorageType == StorageTypes.External && Exists)
            {
                // The destination name is chosen in this order: the target's existing file name,
                // then the source's external file name, then a newly generated name with
                // targetPrefix. An existing file is overwritten in the first two cases.
                string dstAssetPath;
                if (!string.IsNullOrEmpty(targetAttachment.DiskStorageFileName))
                {
                    // attachment has been already imported in different size
                    // try using same file name
                    string dstFile = targetAttachment.DiskStorageFileName;
                    string projectDir = GetProjectDir(targetProject);
                    dstAssetPath = System.IO.Path.Combine(Path, projectDir, dstFile);
                }
                else if (!string.IsNullOrEmpty(sourceAttachment.DiskStorageFileName))
                {
                    // check if we are copying from external storage - keep same file name
                    string dstFile = sourceAttachment.DiskStorageFileName;
                    string projectDir = GetProjectDir(targetProject);
                    dstAssetPath = System.IO.Path.Combine(Path, projectDir, dstFile);
                }
                else
                {
                    dstAssetPath = CreateExternalStoragePath(targetAttachment, targetProject, targetPrefix);
                }

                targetAttachment.DiskStorageFileName = System.IO.Path.GetFileName(dstAssetPath);
                FileInfo fi = new FileInfo(dstAssetPath);
                fi.Directory.Create();
                // When the source has no data, only the folder is created and the file name is
                // still recorded.
                if (data != null)
                {
                    File.WriteAllBytes(dstAssetPath, data);
                }
                if (thumbnail != null)
                {
                    string dir = System.IO.Path.GetDirectoryName(dstAssetPath);
                    string thumbName = System.IO.Path.GetFileNameWithoutExtension(dstAssetPath) + "_thumb" + ".jpg";
                    File.WriteAllBytes(System.IO.Path.Combine(dir, thumbName), thumbnail);
                }
            }
            else
            {
                throw new InvalidOperationException("Storage is not accessible");
            }
        }

        /// <summary>
        /// Moves a data file and its thumbnail from one project folder to another under the same
        /// name. The target folder is created even when there is nothing to move, and File.Move
        /// throws if the destination file already exists.
        /// </summary>
        public void MoveData(string attachmentDiskStorageFileName, Project sourceProject, Project targetProject)
        {
            if (StorageType == StorageTypes.External && Exists)
            {
                if (string.IsNullOrEmpty(attachmentDiskStorageFileName))
                    return;

                string sourcePath = GetExternalStorageDataPath(attachmentDiskStorageFileName, sourceProject);
                string dstDir = System.IO.Path.Combine(Path, GetProjectDir(targetProject));
                Directory.CreateDirectory(dstDir);

                if (File.Exists(sourcePath))
                {
                    var dstPath = System.IO.Path.Combine(dstDir, System.IO.Path.GetFileName(sourcePath));
                    File.Move(sourcePath, dstPath);
                }

                // The thumbnail name comes from the resolved source path, so it follows any rename
                // done by the lookup above.
                string sourceThumbName = System.IO.Path.GetFileNameWithoutExtension(sourcePath) + "_thumb" + ".jpg";
                string sourceThumbPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(sourcePath), sourceThumbName);
                
                if (File.Exists(sourceThumbPath))
                {
                    var dstPath = System.IO.Path.Combine(dstDir, System.IO.Path.GetFileName(sourceThumbPath));
                    File.Move(sourceThumbPath, dstPath);
                }
            }
        }

        /// <summary>
        /// Public so callers can show or compare the pixel limit. Returns null for a quality not
        /// listed in _imageLimits.
        /// </summary>
        public static int? GetImageSizeLimit(ImageQuality imageQuality)
        {
            if (_imageLimits.ContainsKey(imageQuality))
            {
                return _imageLimits[imageQuality];
            }
            return null;
        }

        /// <summary>
        /// Builds a random file name, such as "prefix-&lt;32 hex digits&gt;.jpg", from the GUID
        /// without dashes and the attachment's extension. It tries up to five times to find a name
        /// not yet on disk and throws after that. It only returns a path and never creates the
        /// file.
        /// </summary>
        private string CreateExternalStoragePath(Attachment attachment, Project project, string prefix = null)
        {
            const int ATTEMPT_LIMIT = 5;

            for (int i = 0; i < ATTEMPT_LIMIT; ++i)
            {
                string fileName = Guid.NewGuid().ToString("N") + "." + attachment.Extension;
                if(!string.IsNullOrWhiteSpace(prefix))
                    fileName = prefix + "-" + fileName;

                var projectDir = GetProjectDir(project);
                var assetPath = System.IO.Path.Combine(Path, projectDir, fileName);

                if (!File.Exists(assetPath))
                {
                    return assetPath;
                }
            }

            throw new InvalidOperationException("Couldn't create a file in external storage.");
        }

        /// <summary>
        /// Resolves the attachment's stored file name. Returns null when the storage is not
        /// External or the name is empty.
        /// </summary>
        private string GetExternalStorageDataPath(Attachment attachment, Project project)
        {
            return GetExternalStorageDataPath(attachment.DiskStorageFileName, project);
        }

        private string GetExternalStorageDataPath(string attachmentDiskStorageFileName, Project project)
        {
            if (StorageType == StorageTypes.External && !string.IsNullOrEmpty(attachmentDiskStorageFileName))
            {
                string attachmentFile = attachmentDiskStorageFileName;
                var projectDir = GetProjectDir(project);
                string projectDirPath = System.IO.Path.Combine(Path, projectDir);
                string path = System.IO.Path.Combine(projectDirPath, attachmentFile);
                // When the exact file is missing, it looks for a single file in the project folder
                // that ends with "-" plus the Tail of the stored name. It moves that file to the
                // expected name, which follows prefix changes. No match leaves the path pointing
                // to a missing file, and several matches throw.
                if (!File.Exists(path))
                {
                    if (attachmentFile.Contains("-") && Directory.Exists(projectDirPath))
                    {
                        // first check with uuid version
                        string uuid = attachmentFile.Tail("-");
                        var uuidMatches = Directory.GetFiles(projectDirPath, $"*-{uuid}").ToList();
                        if (uuidMatches.Count == 1)
                        {
                            File.Move(uuidMatches.First(), path);
                        }
                        else
                        {
                            if (uuidMatches.Count > 1)
                            {
                                throw new InvalidOperationException("Multiple matching files.");
                            }
                        }
                    }
                }

                return path;
            }

            return null;
        }

        /// <summary>
        /// Resolves the thumbnail path for images only, by the same rename-on-miss rule as the data
        /// path. The Tail is taken from the thumbnail name, so the search pattern includes
        /// "_thumb.jpg".
        /// </summary>
        private string GetExternalStorageThumbnailPath(Attachment attachment, Project project)
        {
            if (StorageType == StorageTypes.External && !string.IsNullOrEmpty(attachment.DiskStorageFileName) && attachment.DataType == Attachment.AttachmentDataTypes.Image)
            {
                string assetFile = attachment.DiskStorageFileName;
                var projectDir = GetProjectDir(project);
                string projectDirPath = System.IO.Path.Combine(Path, projectDir);
                string thumbName = System.IO.Path.GetFileNameWithoutExtension(assetFile) + "_thumb" + ".jpg";
                string path = System.IO.Path.Combine(projectDirPath, thumbName);
                if (!File.Exists(path))
                {
                    if (assetFile.Contains("-") && Directory.Exists(projectDirPath))
                    {
                        // first check with uuid version
                        string uuid = thumbName.Tail("-");
                        var uuidMatches = Directory.GetFiles(projectDirPath, $"*-{uuid}").ToList();
                        if (uuidMatches.Count == 1)
                        {
                            File.Move(uuidMatches.First(), path);
                        }
                        else
                        {
                            if (uuidMatches.Count > 1)
                            {
                                throw new InvalidOperationException("Multiple matching files.");
                            }
                        }
                    }
                }

                return path;
            }
            return null;
        }

        /// <summary>
        /// Encodes the image in the given format, fitted to the quality's square box when there is
        /// a limit. Min mode scales until the shorter side reaches the limit, and Upscale false
        /// leaves smaller images unchanged. For example, a 4000×3000 photo at Medium (2500) becomes
        /// about 3333×2500.
        /// </summary>
        private byte[] ResizeImage(ImageFactory imgFactory, ImageQuality imageQuality, ISupportedImageFormat format)
        {
            var limit = GetImageSizeLimit(imageQuality);
            if (limit != null)
            {
                // The resize changes the factory's current image, so later steps in PrepareImage
                // work on the reduced image.
                var resizeLayer = new ResizeLayer(new Size(limit.Value, limit.Value))
                {
                    ResizeMode = ResizeMode.Min,
                    Upscale = false
                };

                return imgFactory.Resize(resizeLayer).ToByteArray(format);
            }

            return imgFactory.ToByteArray(format);
        }

        /// <summary>
        /// Returns the relative folder name "Name-guid" and requires a project with a non-blank
        /// name. When that folder is missing, a single folder ending with "-guid" is renamed to it,
        /// so a renamed project's folder follows on the next lookup. Two or more matches throw. It
        /// needs Path to exist, which callers ensure by checking Exists first.
        /// </summary>
        private string GetProjectDir(Project project)
        {
            if (project == null || string.IsNullOrWhiteSpace(project.Name))
                throw new InvalidOperationException("Project name can't be empty.");

            string projectDir = project.Guid.ToString("N");
            string path = project.Name + "-" + projectDir;

            // fix name
            var projectDirPath = System.IO.Path.Combine(Path, path);
            if (!Directory.Exists(projectDirPath))
            {
                var matches = Directory.GetDirectories(Path, $"*-{projectDir}").ToList();
                if (matches.Count == 1)
                {
                    Directory.Move(matches.First(), projectDirPath);
                }
                else if (matches.Count > 1)
                {
                    throw new InvalidOperationException("Multiple matching project directories.");
                }
            }

            return path;
        }

        /// <summary>
        /// Produces the stored bytes and the thumbnail from one loaded image. The order matters:
        /// the pixels are rotated first, then that EXIF entry is removed, and the main image is
        /// encoded with the rest of the EXIF data kept.
        /// </summary>
        private void PrepareImage(ImageFactory imageFactory, ImageQuality imageQuality, Attachment attachment, out byte[] data, out byte[] thumbnail)
        {
            // do not rely on EXIF orientation !!!
            imageFactory.AutoRotate();

            imageFactory.PreserveExifData = true;
            if (imageFactory.ExifPropertyItems.ContainsKey(274))
            {
                PropertyItem propertyItem;
                imageFactory.ExifPropertyItems.TryRemove(274, out propertyItem);
            } // orientation
            // The encoder is chosen from the attachment's name and extension, so the stored file
            // keeps its original image format.
            var format = (attachment.Name + "." + attachment.Extension).GetImageFormat(90);
            data = ResizeImage(imageFactory, imageQuality, format);

            // The thumbnail drops all EXIF data and is built from the already resized image,
            // fitted to 200 on the shorter side with no upscaling at 96 DPI. For example,
            // 3333×2500 becomes about 267×200.
            imageFactory.PreserveExifData = false;
            thumbnail = imageFactory.Resize(new ResizeLayer(new Size(THUMB_SIZE, THUMB_SIZE)) { ResizeMode = ResizeMode.Min, Upscale = false })
                .Resolution(96, 96, ImageProcessor.Imaging.MetaData.PropertyTagResolutionUnit.Inch)
                .ToByteArray(_thumbFormat);
        }
    }
}
