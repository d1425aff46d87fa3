/*
 * Shows a PDF file in the PDF viewer of the attached view. A load is triggered both when PdfPath
 * changes and when a view attaches, so setting the path before or after the view exists ends with
 * the file shown. Every load is queued on the viewer's dispatcher at Background priority and reads
 * PdfPath only when it runs; a null or empty path unloads the viewer instead. SaveChanges does
 * nothing, and Dispose unloads the viewer and releases its skin resources.
 */
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.Views.InventoryItem.Detail.Multimedia.Preview;
using System.Threading.Tasks;
using System.Windows.Threading;
using Caliburn.Micro;
using Syncfusion.SfSkinManager;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia.Preview
{
    /// <summary>
    /// PDF preview.
    /// </summary>
    class PdfPreviewViewModel : ViewModelBase, IAttachmentPreview, IViewAware
    {
        #region Fields

        /// <summary>
        /// This is null until a PdfPreviewView is attached; GetView returns it as it is.
        /// </summary>
        protected PdfPreviewView _view;
        private string mvPdfPath;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfPreviewViewModel"/> class.
        /// </summary>
        public PdfPreviewViewModel()
        {
            PropertyChanged += (o, e) =>
                {
                    switch (e.PropertyName)
                    {
                        case nameof(PdfPath):
                            // A path set before any view is attached is ignored here, because
                            // LoadFile returns early and AttachView loads the file later.
                            LoadFile();
                            break;
                    }
                };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets path to PDF file.
        /// </summary>
        public string PdfPath
        {
            get
            {
                return mvPdfPath;
            }

            set
            {
                if (string.Equals(mvPdfPath, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                mvPdfPath = value;
                OnPropertyChanged(nameof(PdfPath));
            }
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
            // A view of any other type leaves _view null, so nothing is loaded and ViewAttached is
            // not raised.
            _view = view as PdfPreviewView;

            if (_view != null)
            {
                // The file is loaded before ViewAttached is raised, so a path set earlier is shown
                // as soon as the view arrives.
                LoadFile();
                ViewAttached?.Invoke(this, new ViewAttachedEventArgs
                {
                    Context = context,
                    View = view
                });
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

        #endregion

        #region Private methods

        /// <summary>
        /// Load the PDF file.
        /// </summary>
        private void LoadFile()
        {
            if (_view == null)
            {
                return;
            }

            // The load is queued rather than run directly, and PdfPath is read when the queued
            // action runs. If the path changes several times in a row, every queued action loads
            // the latest path.
            _view.PdfViewer.Dispatcher.BeginInvoke(
                DispatcherPriority.Background, 
                (System.Action)(() =>
                {
                    if (string.IsNullOrEmpty(PdfPath))
                    {
                        _view.PdfViewer.Unload(true);
                    }
                    else
                    {
                        _view.PdfViewer.Load(PdfPath);
                    }
                }));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The cleanup runs only if a view was attached; the PDF is unloaded before the
            // viewer's skin resources are released.
            if (disposing && _view != null)
            {
                _view.PdfViewer.Unload(true);
                SfSkinManager.Dispose(_view.PdfViewer);
            }
        }

        #endregion
    }
}
