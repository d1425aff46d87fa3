/*
 * Wraps an Attachment record for binding and pulls its file content through MultimediaStorage on
 * demand. Init fills in existence, size and thumbnail, and LoadData fetches the bytes once,
 * decoding them on the UI thread when they are an image. LoadDataToTemp and GetReport build on
 * LoadData to expose a read-only temporary copy and a printable report. AttachmentData,
 * AttachmentDataTempPath and the images act as caches shared by these methods, and UpdateData
 * clears the byte cache before reloading so that fresh content is fetched. FromFile creates an
 * unsaved attachment from a file path and takes its type from the extension.
 */
namespace iSiMAN5.App.Model.Dto
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using Base;
    using global::Caliburn.Micro;
    using Data.Databases;
    using Data.Models;
    using Data.Models.Base;
    using CalroNia.Wpf.Extensions;
    using FastReport;
    using Localization;
    using Exceptions;
    public class AttachmentDto : BaseModelDto<Attachment>
    {
        private string _name;
        private string _extension;
        private string _diskStorageFileName;
        private string _comments;
        private Attachment.AttachmentDataTypes _dataType;

        private BitmapImage _thumbnailImage;
        private byte[] _attachmentData;
        private string _attachmentDataTempPath;
        private BitmapImage _attachmentImage;

        private bool _dataExists;
        private string _imageResolution;
        private long? _fileSize;

        public AttachmentDto(Attachment attachment) : base(attachment)
        {
            MapFromModelObject();
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                // FullName is derived from Name, so bindings to it are notified as well.
                OnPropertyChanged(nameof(FullName));
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Extension
        {
            get => _extension;
            set
            {
                if (string.Equals(_extension, value, StringComparison.Ordinal))
                {
                    return;
                }

                _extension = value;
                // Extension also feeds FullName, so that binding is refreshed too.
                OnPropertyChanged(nameof(FullName));
                OnPropertyChanged(nameof(Extension));
            }
        }

        public string DiskStorageFileName
        {
            get => _diskStorageFileName;
            set
            {
                if (string.Equals(_diskStorageFileName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _diskStorageFileName = value;
                OnPropertyChanged(nameof(DiskStorageFileName));
            }
        }

        public string Comments
        {
            get => _comments;
            set
            {
                if (string.Equals(_comments, value, StringComparison.Ordinal))
                {
                    return;
                }

                _comments = value;
                OnPropertyChanged(nameof(Comments));
            }
        }

        public Attachment.AttachmentDataTypes DataType
        {
            get => _dataType;
            set
            {
                if (_dataType == value)
                {
                    return;
                }

                _dataType = value;
                OnPropertyChanged(nameof(DataType));
            }
        }

        /// <summary>
        /// Joins the two parts with a dot, so Name "oak" and Extension "jpg" give "oak.jpg". This
        /// is the file name of the temporary copy and the name passed to the report.
        /// </summary>
        public string FullName => $"{Name}.{Extension}";

        public BitmapImage ThumbnailImage
        {
            get => _thumbnailImage;
            private set
            {
                if (Equals(_thumbnailImage, value))
                {
                    return;
                }

                _thumbnailImage = value;
                OnPropertyChanged(nameof(ThumbnailImage));
            }
        }

        public byte[] AttachmentData
        {
            get => _attachmentData;
            private set
            {
                // Equals compares array references here, so assigning a different array with the
                // same bytes still raises a change notification.
                if (Equals(AttachmentData, value))
                {
                    return;
                }

                _attachmentData = value;
                OnPropertyChanged(nameof(AttachmentData));
            }
        }

        public string AttachmentDataTempPath
        {
            get => _attachmentDataTempPath;
            private set
            {
                if (string.Equals(_attachmentDataTempPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                _attachmentDataTempPath = value;
                OnPropertyChanged(nameof(AttachmentDataTempPath));
            }
        }

        public BitmapImage AttachmentImage
        {
            get => _attachmentImage;
            private set
            {
                if (Equals(_attachmentImage, value))
                {
                    return;
                }

                _attachmentImage = value;
                OnPropertyChanged(nameof(AttachmentImage));
            }
        }

        public bool DataExists
        {
            get => _dataExists;
            private set
            {
                if (_dataExists == value)
                {
                    return;
                }

                _dataExists = value;
                OnPropertyChanged(nameof(DataExists));
            }
        }

        public string ImageResolution
        {
            get => _imageResolution;
            private set
            {
                if (string.Equals(_imageResolution, value, StringComparison.Ordinal))
                {
                    return;
                }

                _imageResolution = value;
                OnPropertyChanged(nameof(ImageResolution));
            }
        }

        public long? FileSize
        {
            get => _fileSize;
            set
            {
                if (Nullable.Equals(FileSize, value))
                {
                    return;
                }

                _fileSize = value;
                OnPropertyChanged(nameof(FileSize));
            }
        }

        /// <summary>
        /// Returns the cached bytes when they are already loaded. Otherwise it fetches them from
        /// storage, and while AttachmentData stays non-null, later calls never reach storage again.
        /// </summary>
        public byte[] LoadData(MultimediaStorage storage, Project project)
        {
            if (AttachmentData == null)
            {
                // The resolution is cleared first so that a value from an earlier image is not
                // shown for the new data.
                ImageResolution = null;

                AttachmentData = storage.GetData(ModelObject, project);
                if (DataType == Attachment.AttachmentDataTypes.Image && AttachmentData != null)
                {
                    // The image is decoded on the UI thread because a WPF BitmapImage belongs to
                    // the thread that creates it unless it is frozen.
                    Execute.OnUIThread(() =>
                    {
                        AttachmentImage = AttachmentData.ToBitmapImage();

                        if (AttachmentImage != null)
                        {
                            // For example, a 4000 by 3000 pixel photo gives "4000 x 3000".
                            ImageResolution = AttachmentImage.PixelWidth + " x " + AttachmentImage.PixelHeight;
                        }
                    });
                }
                else
                {
                    // Non-image data, or no data at all, leaves no decoded image and keeps
                    // ImageResolution null.
                    AttachmentImage = null;
                }
            }

            return AttachmentData;
        }

        /// <summary>
        /// Returns the cached temporary path when there is one. Otherwise it writes the content
        /// into a new temporary folder and caches the path only if the file really appeared, so a
        /// failed write is tried again on the next call.
        /// </summary>
        public string LoadDataToTemp(MultimediaStorage storage, Project project)
        {
            if (string.IsNullOrEmpty(AttachmentDataTempPath))
            {
                var tempPath = GetTempPath();
                SaveData(tempPath, storage, project);

                if (File.Exists(tempPath))
                {
                    // The copy is marked read-only. UpdateData clears AttachmentDataTempPath, so a
                    // new copy is made after the content changes.
                    File.SetAttributes(tempPath, FileAttributes.ReadOnly);

                    AttachmentDataTempPath = tempPath;
                }
            }

            return AttachmentDataTempPath;
        }

        /// <summary>
        /// Refreshes only metadata from storage: whether data exists, the size (awaited) and the
        /// thumbnail. It does not load the full data.
        /// </summary>
        public async Task Init(MultimediaStorage storage, Project project)
        {
            DataExists = storage.HasAttachmentData(ModelObject, project);
            FileSize = await storage.GetSize(ModelObject, project);

            var thumbnailData = storage.GetThumbnail(ModelObject, project);
            if (thumbnailData == null)
            {
                ThumbnailImage = null;
            }
            else
            {
                // The same thread rule as in LoadData applies: the thumbnail BitmapImage is built
                // on the UI thread.
                Execute.OnUIThread(() =>
                {
                    ThumbnailImage = thumbnailData.ToBitmapImage();
                });
            }
        }

        /// <summary>
        /// Writes the new bytes to storage, then drops the cached array. Without that, the LoadData
        /// call below would return the old bytes instead of fetching the new content after Init has
        /// refreshed size and thumbnail.
        /// </summary>
        public async Task UpdateData(MultimediaStorage storage, byte[] data, Project project)
        {
            storage.UpdateData(ModelObject, data, project);

            AttachmentData = null;
            AttachmentDataTempPath = null;
            await Init(storage, project);
            LoadData(storage, project);
        }

        /// <summary>
        /// Writes the already loaded bytes when they are present, avoiding another storage read.
        /// Otherwise storage exports the content straight to the path.
        /// </summary>
        public void SaveData(string path, MultimediaStorage storage, Project project)
        {
            if (AttachmentData == null)
            {
                storage.ExportData(path, ModelObject, project);
            }
            else
            {
                File.WriteAllBytes(path, AttachmentData);
            }
        }

        /// <summary>
        /// The cached data and images are cleared and the record is marked Deleted before storage
        /// is asked to delete. The object therefore shows as deleted even if that call throws.
        /// </summary>
        public void Delete(MultimediaStorage storage, Project project)
        {
            ThumbnailImage = null;
            AttachmentData = null;
            AttachmentImage = null;
            DataExists = false;
            ModelObject.RecordState = RecordStates.Deleted;

            storage.Delete(ModelObject, project);
        }

        /// <summary>
        /// Only image attachments produce a report. Non-images, or a temporary copy that could not
        /// be written, give null.
        /// </summary>
        public Report GetReport(MultimediaStorage storage, Project project)
        {
            if (DataType == Attachment.AttachmentDataTypes.Image)
            {
                string path = LoadDataToTemp(storage, project);
                if (File.Exists(path))
                {
                    var report = new Report();

                    string reportFileName = @"pack://application:,,,/iSiMAN5;component/Resources/Reports/attachment.frx";
                    // The report template is read from an application resource through a pack URI.
                    using (var stream = System.Windows.Application.GetResourceStream(new Uri(reportFileName)).Stream)
                    {
                        report.Load(stream);
                    }

                    // These parameter names must match the ones the attachment.frx template uses.
                    // The image is handed over by its temporary file path, not as bytes.
                    report.SetParameterValue("Path", path);
                    report.SetParameterValue("Name", FullName);
                    report.SetParameterValue("Comments", Comments);

                    return report;
                }
            }

            return null;
        }

        //////////
        /// Static

        public static AttachmentDto FromFile(string path)
        {
            // Returns null for a missing file. Otherwise it builds a DTO with no underlying
            // Attachment model, filled only from the path.
            if (File.Exists(path))
            {
                var extension = Path.GetExtension(path).Tail(".").ToLower();
                // bmp, tiff and tif are recorded with a jpg extension. A file whose extension
                // comes out as "tif" therefore gets Extension "jpg" and, through GetDataType, the
                // Image type.
                if (extension == "bmp" || extension == "tiff" || extension == "tif")
                {
                    extension = "jpg";
                }

                return new AttachmentDto(null)
                {
                    Name = Path.GetFileNameWithoutExtension(path),
                    Extension = extension,
                    DataType = GetDataType(extension)
                };
            }

            return null;
        }

        /// <summary>
        /// Maps lowercase extensions to a data type. Matching is case-sensitive, so "JPG" falls to
        /// Other, as does any extension not listed.
        /// </summary>
        private static Attachment.AttachmentDataTypes GetDataType(string extension)
        {
            switch (extension)
            {
                case "jpg":
                case "jpeg":
                case "png":
                case "bmp":
                case "tiff":
                case "tif":
                case "gif":
                    return Attachment.AttachmentDataTypes.Image;
                case "mp4":
                case "avi":
                case "wmv":
                    return Attachment.AttachmentDataTypes.Video;
                case "mp3":
                case "wav":
                    return Attachment.AttachmentDataTypes.Audio;
                case "doc":
                case "docx":
                    return Attachment.AttachmentDataTypes.Word;
                case "xls":
                case "xlsx":
                case "csv":
                    return Attachment.AttachmentDataTypes.Excel;
                case "pptx":
                    return Attachment.AttachmentDataTypes.PowerPoint;
                case "pdf":
                    return Attachment.AttachmentDataTypes.Pdf;
                default:
                    return Attachment.AttachmentDataTypes.Other;
            }
        }

        /// <summary>
        /// Builds a DTO from an existing model; the constructor already maps from the model as
        /// well.
        /// </summary>
        public static AttachmentDto FromModel(Attachment model)
        {
            var dto = new AttachmentDto(model);
            dto.MapFromModelObject();
            return dto;
        }

        //////////
        /// Private

        private string GetTempPath()
        {
            // The file is placed under its FullName inside a folder that CreateTempFolder creates
            // in Program.TempDir.
            return Path.Combine(CalroNia.Wpf.Tools.Io.CreateTempFolder(Program.TempDir), FullName);
        }
    }
}
