/*
 * A dialog that lists search hits from a DataTable and lets the user pick one row. Ok, also
 * reached by double-clicking the grid, closes the dialog with an Ok result only when a row is
 * selected, and the caller then reads SelectedRow.
 */
using System.Data;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Project
{
    internal class SearchResultsViewModel : DialogViewModelBase
    {
        private DataTable _data;
        private DataRowView _selectedRow;

        public SearchResultsViewModel(DataTable data)
        {
            Title = LocalizationHelper.GetLocalized("SearchResults", true);
            Data = data;
        }

        public DataTable Data
        {
            get => _data;
            set
            {
                if (Equals(_data, value)) return;
                _data = value;
                OnPropertyChanged();
            }
        }

        public DataRowView SelectedRow
        {
            get => _selectedRow;
            set
            {
                if (Equals(_selectedRow, value)) return;
                _selectedRow = value;

                // CanOk depends only on the selection, so it is raised again for the Ok action to
                // update.
                OnPropertyChanged(nameof(CanOk));
                OnPropertyChanged();
            }
        }

        #region DialogOk

        public void Ok()
        {
            if (CanOk)
            {
                // The result carries no data, so the chosen row is read from SelectedRow after the
                // dialog closes.
                Controller.CloseDialog(new DialogResult{Type = DialogResultType.Ok});
            }
        }

        public bool CanOk => SelectedRow != null;

        public void GridDoubleClick()
        {
            Ok();
        }

        #endregion
    }
}
