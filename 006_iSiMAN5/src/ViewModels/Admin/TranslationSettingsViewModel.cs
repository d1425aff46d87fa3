/*
 * Backs the column settings dialog of the translation manager. The caller passes a list of
 * checkable text items, one per language column. This view model lets the user check or uncheck
 * them all, move the selected ones up or down in place, and toggle instant updates. The list is
 * edited directly, so the caller reads the new order, the checks and InstantUpdates from the same
 * objects after Ok closes the dialog. Each time SelectedItems is replaced, a hook is attached to
 * the new collection so CanMoveUp and CanMoveDown are re-announced whenever the selection changes.
 */
using iSiMAN5.App.Controls;
using iSiMAN5.ViewModels.Base;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using iSiMAN5.App;
using iSiMAN5.App.Localization;

namespace iSiMAN5.ViewModels.Admin
{
    class TranslationSettingsViewModel : DialogViewModelBase
    {

        private ObservableCollection<ListBoxTextItem<string>> _items;

        private ObservableCollection<object> _selectedItems;

        private bool _instantUpdates;

        public TranslationSettingsViewModel(ObservableCollection<ListBoxTextItem<string>> items)
        {
            this.Title = LocalizationHelper.GetLocalized("TranslationManagerSettings");

            // Registered before SelectedItems is first set below, so the initial collection also
            // gets its CollectionChanged hook; without it the move commands would keep their first
            // enabled state as the selection grows or shrinks.
            this.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(this.SelectedItems))
                {
                    if (this.SelectedItems != null)
                    {
                        this.SelectedItems.CollectionChanged += (a, b) =>
                        {
                            this.OnPropertyChanged(nameof(this.CanMoveUp));
                            this.OnPropertyChanged(nameof(this.CanMoveDown));
                        };
                    }
                }
            };

            this.Items = items;

            this.SelectedItems = new ObservableCollection<object>();
            // Starts from the saved setting; the dialog only changes this property, and persisting
            // it is left to whoever reads InstantUpdates after Ok.
            this.InstantUpdates = Program.Settings.TranslationManagerInstantUpdates;
        }

        public ObservableCollection<ListBoxTextItem<string>> Items
        {
            get { return this._items; }
            set
            {
                if (object.Equals(this.Items, value))
                {
                    return;
                }

                this._items = value;
                this.OnPropertyChanged(nameof(this.Items));
            }
        }

        public ObservableCollection<object> SelectedItems
        {
            get { return this._selectedItems; }
            set
            {
                if (object.Equals(this.SelectedItems, value))
                {
                    return;
                }

                this._selectedItems = value;
                this.OnPropertyChanged(nameof(this.CanMoveUp));
                this.OnPropertyChanged(nameof(this.CanMoveDown));
                this.OnPropertyChanged(nameof(this.SelectedItems));
            }
        }

        public bool InstantUpdates
        {
            get { return this._instantUpdates; }
            set
            {
                if (this._instantUpdates == value) return;

                this._instantUpdates = value;
                this.OnPropertyChanged(nameof(this.InstantUpdates));
            }
        }

        public void CheckAll()
        {
            this.Items.ForEach(x => { x.IsChecked = true; });
        }

        public void UncheckAll()
        {
            this.Items.ForEach(x => { x.IsChecked = false; });
        }

        public async void MoveUp()
        {
            if (this.CanMoveUp)
            {
                await this.DoMove(true);
            }
        }

        /// <summary>
        /// Throws if SelectedItems is null; the constructor assigns an empty collection so this
        /// holds from the start.
        /// </summary>
        public bool CanMoveUp => this.SelectedItems.Count > 0;

        public async void MoveDown()
        {
            if (this.CanMoveDown)
            {
                await this.DoMove(false);
            }
        }

        public bool CanMoveDown => this.SelectedItems.Count > 0;

        /// <summary>
        /// Closes with an Ok result; a failure to close is logged and shown instead, and Loading is
        /// cleared in every case.
        /// </summary>
        public async void Ok()
        {
            try
            {
                this.Controller.CloseDialog(new App.Controls.Dialogs.DialogResult() { Type = App.Controls.Dialogs.DialogResultType.Ok });
            }
            catch (System.Exception exc)
            {
                Log.Error(exc);
                await this.ShowErrorDialog(exc.Message);
            }
            finally
            {
                this.Loading = false;
            }
        }

        /// <summary>
        /// Moves every selected item one place, going from the top for up and from the bottom for
        /// down, so a moved item never jumps over another selected one. An item stops once the
        /// selected items ahead of it fill every position up to the edge. For example, with A,B,C,D
        /// and A and C selected, moving up leaves A at 0 and moves C from 2 to 1, giving A,C,B,D; a
        /// second move changes nothing.
        /// </summary>
        private async Task DoMove(bool up)
        {
            try
            {
                List<ListBoxTextItem<string>> sorted= this.SelectedItems.Cast<ListBoxTextItem<string>>().OrderBy(x => this.Items.IndexOf(x)).ToList();

                if (!up)
                {
                    sorted.Reverse();
                }

                foreach (ListBoxTextItem<string> item in sorted)
                {
                    int idx = this.Items.IndexOf(item);

                    int index = sorted.IndexOf(item);

                    if (up && idx > 0 && idx > index)
                    {
                        this.Items.Move(idx, idx - 1);
                    }
                    else if (!up && idx < this.Items.Count - 1 && idx < this.Items.Count - index - 1)
                    {
                        this.Items.Move(idx, idx + 1);
                    }
                }
            }
            catch (System.Exception exc)
            {
                Log.Error(exc);
                await this.ShowErrorDialog(exc.Message);
            }
        }
    }
}
