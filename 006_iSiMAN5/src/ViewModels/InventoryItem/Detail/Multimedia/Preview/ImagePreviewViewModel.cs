/*
 * Shows an item's attached photo in an image editor and writes the user's edits back over the
 * original file. AttachView stores the view, and SaveChanges does nothing until a matching view is
 * attached and ImagePath is set. A save asks the editor to write a temporary JPEG next to the
 * original. It then waits on a semaphore that ImageSaved releases, and only after that copies the
 * temporary file over the original. Dispose clears the image references on both the view model and
 * the editor.
 */
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.Views.InventoryItem.Detail.Multimedia.Preview;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using Syncfusion.UI.Xaml.ImageEditor;
using ViewAttachedEventArgs = Caliburn.Micro.ViewAttachedEventArgs;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia.Preview
{
    internal class ImagePreviewViewModel : ViewModelBase, IAttachmentPreview
    {
        /// <summary>
        /// Created fresh for each save with count 0 and maximum 1, so SaveChanges blocks until
        /// ImageSaved releases it; null means no save is pending.
        /// </summary>
        private SemaphoreSlim _savedSignal;
        private string _imagePath;
        private bool _showSaveButton = true;
        private BitmapImage _imageSource;

        /// <summary>
        /// Set only by AttachView; stays null when the attached view is another type, which turns
        /// SaveChanges and the editor cleanup in Dispose into no-ops.
        /// </summary>
        protected ImagePreviewView _view;

        public ImagePreviewViewModel()
        {
        }
        
        #region Properties

        public string ImagePath
        {
            get => _imagePath;
            set
            {
                if (string.Equals(_imagePath, value, StringComparison.Ordinal))
                {
                    return;
                }

                _imagePath = value;
                OnPropertyChanged();
            }
        }

        public bool ShowSaveButton
        {
            get => _showSaveButton;
            set
            {
                if (_showSaveButton == value)
                {
                    return;
                }

                _showSaveButton = value;
                OnPropertyChanged();
            }
        }

        public BitmapImage ImageSource
        {
            get => _imageSource;
            set
            {
                if (Equals(_imageSource, value))
                {
                    return;
                }

                _imageSource = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region IViewAware interface

        public void AttachView(object view, object context = null)
        {
            // The as-cast yields null for any other view type, and ViewAttached is then not
            // raised.
            _view = view as ImagePreviewView;
            if (_view != null)
            {
                ViewAttached?.Invoke(this, new ViewAttachedEventArgs
                {
                    Context = context,
                    View = view
                });
            }
        }

        public object GetView(object context = null)
        {
            return _view;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        #endregion
                
        #region ImageEditor events

        public event EventHandler<ImageSavingEventArgs> Saving;

        private void OnSaving(ImageSavingEventArgs args)
        {
            Saving?.Invoke(this, args);
        }

        /// <summary>
        /// Forwards the editor's saving arguments unchanged to Saving subscribers.
        /// </summary>
        public void ImageSaving(ImageSavingEventArgs args)
        {
            OnSaving(args);
        }

        /// <summary>
        /// Completes a pending SaveChanges: it releases the waiter, then disposes and clears the
        /// semaphore, so a later call with no save pending does nothing.
        /// </summary>
        public void ImageSaved()
        {
            if (_savedSignal != null)
            {
                _savedSignal.Release();
                _savedSignal.Dispose();
                _savedSignal = null;
            }
        }

        #endregion

        #region Functions

        public async Task SaveChanges()
        {
            if (_view != null && !string.IsNullOrEmpty(ImagePath))
            {
                // A bitmap rotation counts as a change even when the editor reports no edits.
                if (_view.ImageEditor.IsImageEdited || ImageSource.Rotation != Rotation.Rotate0)
                {
                    _savedSignal = new SemaphoreSlim(0, 1);
                    // For example "C:\photos\a.jpg" becomes "C:\photos\a.jpg.tmp".
                    string tmpPath = ImagePath + ".tmp";
                    _view.ImageEditor.Save("jpg", default(Size), tmpPath);
                    // The copy must not start before the editor has written the temporary file, so
                    // this waits for ImageSaved; if ImageSaved is never called, SaveChanges never
                    // completes.
                    await _savedSignal.WaitAsync();
                    // The true argument overwrites the existing original file.
                    System.IO.File.Copy(tmpPath, ImagePath, true);
                    System.IO.File.Delete(tmpPath);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                ImageSource = null;
                if (_view != null)
                {
                    _view.ImageEditor.ImageSource = null;
                    _view.ImageEditor.Image = null;
                    _view.ImageEditor.Dispose();
                }
            }
        }

        #endregion
    }
}
