/*
 * Holds a DocIO WordDocument for preview and owns it: replacing or clearing the document disposes
 * the one held before. There is no view handling, and SaveChanges does nothing.
 */
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using System.Threading.Tasks;
using Syncfusion.DocIO.DLS;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia.Preview
{
    /// <summary>
    /// Word preview.
    /// </summary>
    class WordPreviewViewModel : ViewModelBase, IAttachmentPreview
    {
        #region Fields

        private WordDocument _wordDocument;

        #endregion

        #region Constructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="WordPreviewViewModel"/> class.
        /// </summary>
        public WordPreviewViewModel()
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the Word document.
        /// </summary>
        public WordDocument WordDocument
        {
            get
            {
                return _wordDocument;
            }

            set
            {
                if (Equals(_wordDocument, value))
                {
                    return;
                }

                // The previous document is disposed when it is replaced, so code that handed it in
                // must not keep using it. Assigning the same instance again returns early above
                // and does not dispose it.
                if (_wordDocument != null)
                {
                    _wordDocument.Dispose();
                }

                _wordDocument = value;
                OnPropertyChanged(nameof(WordDocument));
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Save preview changes.
        /// </summary>
        public Task SaveChanges()
        {
            // Save do not do anything
            return Task.CompletedTask;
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

            if (disposing)
            {
                // Assigning null goes through the setter, which disposes the current document.
                WordDocument = null;
            }
        }

        #endregion
    }
}
