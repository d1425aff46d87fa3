/*
 * Shows a captured snapshot or recording in a dialog, lets the user change its output name, and on
 * save writes the file under that name next to the source before closing the dialog with an Ok
 * result. The constructor derives FileName and Extension from the path, and the lowercased
 * extension decides which preview view model is built: jpg gets an image preview with the given
 * rotation, wmv and mp3 get a player, and any other extension gets no preview. Save first awaits
 * the preview's own SaveChanges, then copies the file if the name changed, and finally points
 * FilePath at the saved file. CanSave mirrors the validation state, and a change of IsValid is
 * re-raised as a change of CanSave so the bound command refreshes.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia.Preview;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia
{
    /// <summary>
    /// Dialog for taking individual snapshots.
    /// </summary>
    class CapturePreviewViewModel : DialogViewModelBase
    {
        #region Fields

        /// <summary>
        /// Read only by InitPreviewControl for the jpg case; it is fixed for the dialog's lifetime,
        /// so changing the rotation means creating a new dialog.
        /// </summary>
        private readonly Rotation _imageRotation;
        private IAttachmentPreview mvPreviewControl;
        private string mvFilePath;
        private string mvFileName;
        private string mvExtension;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CapturePreviewViewModel"/> class.
        /// </summary>
        /// <param name="filePath">Path to a file.</param>
        /// <param name="rotation">Rotation of snapshot image.</param>
        public CapturePreviewViewModel(string filePath, Rotation rotation = Rotation.Rotate0)
        {
            Title = App.Localization.LocalizationHelper.GetLocalized("CapturePreview");
            FilePath = filePath;
            _imageRotation = rotation;
            FileName = Path.GetFileNameWithoutExtension(FilePath);
            // The extension is lowercased so that the switch in InitPreviewControl treats "JPG"
            // and "jpg" the same.
            Extension = Path.GetExtension(FilePath).Tail(".").ToLower();
            // Must run after FilePath, Extension and _imageRotation are set, because
            // InitPreviewControl reads all three.
            InitPreviewControl();

            // CanSave is a computed property with no setter, so a bound view only re-reads it when
            // this handler forwards the IsValid notification.
            PropertyChanged += (o, args) =>
                {
                    if (args.PropertyName == nameof(IsValid))
                    {
                        OnPropertyChanged(nameof(CanSave));
                    }
                };
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the preview control.
        /// </summary>
        public IAttachmentPreview PreviewControl
        {
            get
            {
                return mvPreviewControl;
            }
            set
            {
                if (Equals(mvPreviewControl, value))
                {
                    return;
                }

                mvPreviewControl = value;
                OnPropertyChanged(nameof(PreviewControl));
            }
        }

        /// <summary>
        /// Gets the original file path.
        /// </summary>
        public string FilePath
        {
            get
            {
                return mvFilePath;
            }

            private set
            {
                if (string.Equals(mvFilePath, value, StringComparison.Ordinal))
                {
                    return;
                }

                mvFilePath = value;
                OnPropertyChanged(nameof(FilePath));
            }
        }

        /// <summary>
        /// Gets or sets the output file name (without extension).
        /// </summary>
        [RequiredLocalized]
        public string FileName
        {
            get
            {
                return mvFileName;
            }

            set
            {
                if (string.Equals(mvFileName, value, StringComparison.Ordinal))
                {
                    return;
                }

                mvFileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }

        /// <summary>
        /// Gets the output file extension.
        /// </summary>
        public string Extension
        {
            get
            {
                return mvExtension;
            }

            private set
            {
                if (string.Equals(mvExtension, value, StringComparison.Ordinal))
                {
                    return;
                }

                mvExtension = value;
                OnPropertyChanged(nameof(Extension));
            }
        }

        #endregion

        #region Command methods

        /// <summary>
        /// Save the preview changes.
        /// </summary>
        public async void Save()
        {
            if (!CanSave)
            {
                return;
            }

            // The preview's save is awaited before the copy below, so the copy starts only after
            // the preview has finished saving.
            if (PreviewControl != null)
            {
                // Save changes if available
                await PreviewControl.SaveChanges();
            }

            string oldPath = FilePath;
            // Keeps the source directory and extension and swaps only the name: a source of
            // D:\cap\img.jpg with FileName "front" gives D:\cap\front.jpg.
            string newPath;
            try
            {
                newPath = Path.Combine(Path.GetDirectoryName(oldPath), FileName + Path.GetExtension(oldPath));

                // Save changes to a new file
                if (oldPath != newPath)
                {
                    // The copy is made only when the name differs, and the source file stays in place.
                    // File.Copy without the overwrite flag throws if newPath already exists, and the
                    // dialog then stays open because the close below is never reached.
                    File.Copy(oldPath, newPath);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
                return;
            }

            // After this, FilePath names the saved file, which is the unchanged source path when
            // the name was kept.
            FilePath = newPath;

            // The dialog closes with Ok only after the preview save and the copy have both
            // completed.
            Controller.CloseDialog(new DialogResult {Type = DialogResultType.Ok});
        }

        /// <summary>
        /// Determine whether changes can be saved.
        /// </summary>
        /// <returns>True if changes can be saved, otherwise false.</returns>
        public bool CanSave => IsValid;

        #endregion

        #region Overriden methods

        /// <summary>
        /// Dispose the ViewModel.
        /// </summary>
        /// <param name="disposing">Whether managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // The preview is created and owned by this dialog, so it is disposed together with
                // it; when no preview was built, this does nothing.
                PreviewControl?.Dispose();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Initialize the preview control.
        /// </summary>
        private void InitPreviewControl()
        {
            // Any extension not listed leaves PreviewControl null, which Save and Dispose both
            // allow for.
            switch (Extension)
            {
                case "jpg":
                    // The image is loaded with the rotation passed to the constructor, and the
                    // image preview's own save button is hidden, so saving goes only through this
                    // dialog's Save.
                    PreviewControl = new ImagePreviewViewModel
                    {
                        ImagePath = FilePath,
                        ImageSource = FilePath.ToBitmapImage(_imageRotation),
                        ShowSaveButton = false
                    };
                    break;
                case "wmv":
                case "mp3":
                    PreviewControl = new MultimediaPlayerViewModel
                    {
                        MultimediaPath = FilePath
                    };
                    break;
            }
        }

        #endregion
    }
}
