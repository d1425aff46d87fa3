/*
 * Shows a spreadsheet file in the spreadsheet control of the attached view. Open can be called
 * before any view exists, in which case it only stores the path, and AttachView opens that path
 * once the view arrives. The file is read fully into memory on the thread pool, then passed to the
 * spreadsheet control, and the stream is disposed afterwards. SaveChanges does nothing, and
 * Dispose releases the control.
 */
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using System.IO;
using System.Threading.Tasks;
using Caliburn.Micro;
using iSiMAN5.Views.InventoryItem.Detail.Multimedia.Preview;
using Syncfusion.SfSkinManager;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia.Preview
{
    /// <summary>
    /// Excel preview.
    /// </summary>
    class ExcelPreviewViewModel : ViewModelBase, IAttachmentPreview, IViewAware
    {
        #region Fields

        protected ExcelPreviewView _view;
        /// <summary>
        /// Holds a pending path: it is non-null only between an Open call made without a view and
        /// the moment that file is opened.
        /// </summary>
        private string _filePath;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelPreviewViewModel"/> class.
        /// </summary>
        public ExcelPreviewViewModel()
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Handle view attached.
        /// </summary>
        /// <param name="view">Attached view.</param>
        /// <param name="context">View context.</param>
        public void AttachView(object view, object context = null)
        {
            _view = view as ExcelPreviewView;

            if (_view != null)
            {
                ViewAttached?.Invoke(this, new ViewAttachedEventArgs
                {
                    Context = context,
                    View = view
                });

                // Open is started here without being awaited, so AttachView returns before the
                // spreadsheet has loaded.
                if (_filePath != null)
                {
                    Open(_filePath).ContinueWith(
                        t => Log.Error(t.Exception),
                        TaskContinuationOptions.OnlyOnFaulted);
                }
            }
        }

        /// <summary>
        /// Get view.
        /// </summary>
        /// <param name="context">View context.</param>
        /// <returns>View.</returns>
        public object GetView(object context = null)
        {
            return _view;
        }

        /// <summary>
        /// Occurs when attached view is attached.
        /// </summary>
        public event System.EventHandler<ViewAttachedEventArgs> ViewAttached;

        /// <summary>
        /// Save preview changes.
        /// </summary>
        public Task SaveChanges()
        {
            // Save do not do anything
            return Task.CompletedTask;
        }

        /// <summary>
        /// Open the spreadsheet (or remember its path until a view is attached).
        /// </summary>
        public async Task Open(string path)
        {
            if (_view == null)
            {
                // A later call overwrites an earlier pending path, so only the last path is
                // opened.
                _filePath = path;
                return;
            }
            
            // The pending path is cleared first, so a later AttachView does not open the same file
            // again.
            _filePath = null;
            Stream ms = null;
            await Task.Run(() =>
                {
                    // The whole file is read on the thread pool, and the control gets a memory
                    // copy, so no file handle stays open while the spreadsheet is shown.
                    ms = new MemoryStream(File.ReadAllBytes(path));
                });

            if (ms != null)
            {
                _view.SfSpreadsheet.Open(ms);
                ms.Dispose();
            }
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Dispose the ViewModel.
        /// </summary>
        /// <param name="disposing">Whether managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing && _view != null)
            {
                SfSkinManager.Dispose(_view.SfSpreadsheet);
                _view.SfSpreadsheet.Dispose();
                // Clearing the view makes GetView return null and makes a second Dispose skip this
                // block.
                _view = null;
            }
        }

        #endregion
    }
}
