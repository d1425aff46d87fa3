/*
 * Drives the inventory table: it loads rows for the displayed levels under the active filter,
 * restores the selection and checks edited cells. LoadInventoryItems runs its queries on a
 * background task inside _loadAggregator, then assigns InventoryItems on the UI thread and
 * reselects rows once the grid has processed them. Column layout flows from GetColumnGroups
 * through LoadViewSetup into ColumnGroups. Setup changes restart _setupTimer, and SaveViewSetup
 * persists the layout, rebuilds the grid columns and reloads the rows. ValidateCell applies a
 * column's required flag and its ValidationFunction, such as ValidateNumber or ValidateTag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Caliburn.Micro;
using iSiMAN5.App;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Project.Detail;
using iSiMAN5.Views.InventoryItem;
using iSiMAN5.Views.InventoryItem.Detail;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
	internal partial class TableViewModel : Base.InventoryItemViewBase
	{
		#region Methods

		/// <summary>
		/// Steps backwards through SearchedColumns, wrapping to the last match. With three matches
		/// and index 1 last searched, it picks index 0. From index 0, or when the last column is
		/// not in the list (IndexOf gives -1), it keeps the last match.
		/// </summary>
		public void ColumnSearchPrevious()
		{
			if (!string.IsNullOrEmpty(ColumnSearch) && SearchedColumns != null && SearchedColumns.Count > 0)
			{
				var column = SearchedColumns.Last();
				if (_lastSearchedColumn != null)
				{
					var lastIndex = SearchedColumns.IndexOf(_lastSearchedColumn);
					var index = lastIndex - 1;
                    if (index >= 0)
                    {
                        column = SearchedColumns[index];
                    }
				}
				
				// If no realized list item shows this column, nothing is selected and
				// _lastSearchedColumn stays unchanged, so the next call starts from the same
				// place.
				var listboxItem = _view.SetupItems.FindVisualChildren<ListBoxItem>().FirstOrDefault(x => x.DataContext == column);
				if (listboxItem != null)
				{
					ListBox listbox = listboxItem.FindParent<ListBox>();
					if (listbox != null)
					{
						// Clears the selection first so that only the found column stays selected
						// in the setup list.
						listbox.SelectedItems.Clear();
						listboxItem.IsSelected = true;
						listboxItem.BringIntoView();
						_lastSearchedColumn = column;
					}
				}
			}
		}

		/// <summary>
		/// Captures the selected guids before clearing the rows and writes them back afterwards, so
		/// LoadInventoryItems can reselect them even if clearing the rows changed the selection.
		/// </summary>
		public override async void Refresh()
		{
			var selectedGuids = ProjectDetail.SelectedInventoryItems;
			InventoryItems = null;
			ProjectDetail.SelectedInventoryItems = selectedGuids;
			Execute.OnUIThread(() => InitColumnsSetup());
			await LoadInventoryItems();
		}

		/// <summary>
		/// Ignores its arguments and reloads the whole table, unless loading is suspended on
		/// Parent.Parent.
		/// </summary>
		public override async Task LoadInventoryItem(InventoryItemDto firstSelectedInventoryItem, List<InventoryItemDto> allSelectedInventoryItems, int index, int count)
		{
			if (Parent.Parent.InventoryItemLoadingSuspended)
			{
				return;
			}

			await Execute.OnUIThreadAsync(async () => { await LoadInventoryItems(); });
		}
		/// <summary>
		/// Commits a pending cell edit before CheckSaving runs, so the edited value is not lost
		/// when work ends.
		/// </summary>
		public override async Task FinalizeWork()
		{
			if (InventoryItemTableView.IsEditingItem)
			{
				_view.InventoryItemGrid.SelectionController.CurrentCellManager.EndEdit();
				await CheckSaving();
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Detaches from Program.Settings, ProjectDetail and FilterSetup, because their events
		/// would otherwise keep this view model reachable.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				Program.Settings.PropertyChanged -= Settings_PropertyChanged;
				ProjectDetail.PropertyChanged -= ProjectDetail_PropertyChanged;
				ProjectDetail.FilterSetup.FilterChanged -= FilterSetup_FilterChanged;
				_setupTimer.Dispose();
				Parent = null;
				_view?.WorkGrid?.Dispose();
				_view?.PathogenGrid?.Dispose();
				_view?.GroupPlantSpeciesGrid?.Dispose();
				_view?.InventoryItemGrid?.Dispose();
			}
		}

		#endregion


		#region Private

		/// <summary>
		/// Returns at once while loading is suspended or the view is inactive. Any exception is
		/// logged and Loading is reset in the finally block.
		/// </summary>
		private async Task LoadInventoryItems()
		{
			if (ProjectDetail.InventoryItemLoadingSuspended || !IsActive)
			{
				return;
			}
			await _loadAggregator.Run(async () =>
			{
				try
				{
					Loading = true;
					var selectedGuids = ProjectDetail.SelectedInventoryItems;
					var columns = GetQueryColumns();
					var data = new ObservableCollection<InventoryItemTableDto>();
					// With no levels to display, the empty collection is still assigned, which
					// clears the grid.
					if (LevelsToDisplay.Count > 0)
					{
						await Task.Run(async () =>
						{
							var levelGuids = LevelsToDisplay.Select(y => y.Guid).ToList();
							// Restricts items to the displayed levels and then applies the project
							// filter. The work filter is passed separately so the query can
							// combine both.
							var levelFilterGuids = Repository.GetQueryable<Data.Models.InventoryItem>().Where(x => levelGuids.Contains(x.LevelGuid));
							var itemGuids = ProjectDetail.FilterSetup.ApplyFilter(levelFilterGuids).Select(x => x.Guid);
							var workFilterGuids = Repository.GetQueryable<Work>();
							var itemGuidsWork = ProjectDetail.FilterSetup.ApplyWorkFilter(workFilterGuids).Select(x => x.Guid);
							using var dataSet = await Database.Queries.GetInventoryItemTableData(itemGuids, itemGuidsWork, ProjectDetail.FilterSetup.GetQueryFilter(), columns.Select(x => x.GetQueryOptions()).Distinct().ToList());
							// The last argument tells the DTO builder whether all columns go into
							// one table (Single) rather than subtables.
							data = InventoryItemTableDto.FromDataSet(dataSet, columns.Cast<IDataItem>().ToList(), Project, ProjectDetail.LevelsControl.Levels.ToList(), DisplayType == DisplayTypes.Single).ToObservableCollection();
						});
					}
					Execute.OnUIThread(() =>
						{
							InventoryItems = data;
							if (_view != null)
							{
								// Runs at Background priority so the grid has built its records
								// for the new InventoryItems before the selection is restored.
								_view.InventoryItemGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
									new System.Action(() =>
									{
										if (InventoryItems == null || selectedGuids == null)
										{
											return;
										}
										if (selectedGuids.Count > 0)
										{
											// Keeps the selected items in the order of the saved
											// guid list.
											var items = InventoryItems.Where(x => selectedGuids.Contains(x.Guid)).OrderBy(x => selectedGuids.IndexOf(x.Guid)).ToList();
											if (InventoryItemTableView != null && InventoryItemTableView.Records != null)
											{
												// When the grid shows fewer records than there are
												// items (a grid filter hides rows), hidden items are
												// dropped so that only visible rows get selected.
												if (InventoryItemTableView.Records.Count != InventoryItems.Count)
												{
													items.Remove(x => InventoryItemTableView.Records.IndexOfRecord(x) < 0);
												}
											}
											SelectedInventoryItems.AddRange(items);
										}
										// Falls back to the first row when nothing could be
										// reselected.
										if (SelectedInventoryItems.Count == 0 && InventoryItems.Count > 0)
										{
											SelectedIndex = 0;
										}
										if (InventoryItems.Count == 0)
										{
											OnPropertyChanged(nameof(SelectedIndex));
										}
									}));
							}
						}
					);
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
				finally
				{
					Loading = false;
				}
			});
		}

		/// <summary>
		/// The required check short-circuits, so a null or empty value never reaches
		/// ValidationFunction. Records that are not InventoryItemTableDto skip that function and
		/// count as valid.
		/// </summary>
		private (bool isValid, string message) ValidateCell(TableColumn column, object record, object newValue)
		{
			bool isValid = true;
			string message = null;
			if (column.IsRequired)
			{
				if (newValue == null || string.IsNullOrEmpty(newValue.ToString()))
				{
					isValid = false;
					message = LocalizationHelper.GetLocalized("Messages.Required");
					return (isValid, message);
				}
			}

			if (column.ValidationFunction != null)
			{
				if (record is InventoryItemTableDto item && item != null)
				{
					(isValid, message) = column.ValidationFunction(item, newValue);
				}
			}
			return (isValid, message);
		}

		/// <summary>
		/// Values that do not convert to a number pass. A number must be unique within the item's
		/// level, with the item itself excluded. For example, 12 fails if another item on the same
		/// level already has 12, and the message names that level.
		/// </summary>
		private (bool isValid, string message) ValidateNumber(InventoryItemTableDto inventoryItem, object newValue)
		{
			var number = newValue.Convert<int?>();
			if (number != null)
			{
				// Uses its own repository, disposed after the check.
				using (var repo = GetRepository())
				{
					if (repo.GetQueryable<Data.Models.InventoryItem>().Where(x => x.Guid != inventoryItem.Guid && x.LevelGuid == inventoryItem.LevelGuid && x.Number == number.Value).Count() > 0)
					{
						var levelName = repo.GetQueryable<Data.Models.Level>().Where(x => x.Guid == inventoryItem.LevelGuid).Select(x => x.Name).FirstOrDefault();
						return (false, LocalizationHelper.GetLocalized("Messages.NumberUnique", levelName));
					}
				}
			}
			return (true, null);
		}

		/// <summary>
		/// Non-string or empty tags pass. A tag must be unique within the project, unless the
		/// project settings allow duplicate tags.
		/// </summary>
		private (bool isValid, string message) ValidateTag(InventoryItemTableDto inventoryItem, object newValue)
		{
			if (newValue is string tag && !string.IsNullOrEmpty(tag))
			{
				using (var repo = GetRepository())
				{
					if (repo.GetQueryable<Data.Models.InventoryItem>().Where(x => x.Guid != inventoryItem.Guid && x.Tag == tag && x.ProjectGuid == inventoryItem.Project.Guid).Count() > 0)
					{
						if (!Project.ModelObject.ProjectSettings.DuplicateTags)
						{
							return (false, LocalizationHelper.GetLocalized("Messages.TagUnique"));
						}
					}
				}
			}
			return (true, null);
		}

		/// <summary>
		/// Counts the records the grid view shows after its own filtering, not InventoryItems.
		/// </summary>
		private void SetDisplayedRowsCount()
		{
			if (InventoryItemTableView != null && InventoryItemTableView.Records != null)
			{
				DisplayedRowsCount = InventoryItemTableView.Records.Count;
			}
			else
			{
				DisplayedRowsCount = 0;
			}
		}

		private void InitColumnsSetup()
		{
			IList<TableColumnGroup> groups = GetColumnGroups(Project, this);
			groups = LoadViewSetup(groups, Program.Settings.TableViewColumnsSettings);
			foreach (var item in groups)
			{
				item.SetupChanged += GroupSetupChanged;
			}
			// Marks the InventoryItem column named "TotalResult" as always included in the result.
			var distanceToParent = groups.SelectMany(x => x.Items).FirstOrDefault(x => x.DatabaseTable == TableColumn.Tables.InventoryItem && x.DatabaseColumnName == "TotalResult");
			if (distanceToParent != null)
			{
				distanceToParent.IsAlwaysInResult = true;
			}
			// Builds the new collection and then hooks its CollectionChanged handler through
			// ColumnGroups.
			_columnGroups = groups.ToObservableCollection();
			ColumnGroups.CollectionChanged += GroupCollectionChanged;
			SetGridColumns();
		}

		private async Task SaveViewSetup()
		{
			// The semaphore serializes saves, so overlapping timer ticks or reloads cannot rebuild
			// columns concurrently.
			await _setupSemaphore.WaitAsync();
			try
			{
				Program.Settings.TableViewColumnsSettings = GetColumnSettings();
				var selectedGuids = ProjectDetail.SelectedInventoryItems;
				InventoryItems = null;
				SetGridColumns();
				// Restores the captured selection after clearing the rows so the reload can
				// reselect it.
				ProjectDetail.SelectedInventoryItems = selectedGuids;
				await LoadInventoryItems();
				if (InventoryItemTableView != null)
				{
					if (InventoryItemTableView.GroupDescriptions.Count > 0)
					{
						// Removes grid grouping on columns that are now disabled. The list is
						// copied with ToList because groups are removed while iterating.
						var unavailibleCols = GetInventoryItemColumns().Where(x => !x.IsEnabled).Select(x => x.ValueName).ToList();
						foreach (var group in InventoryItemTableView.GroupDescriptions.ToList())
						{
							if (group is ColumnGroupDescription cGroup && unavailibleCols.Contains(cGroup.PropertyName))
							{
								InventoryItemTableView.GroupDescriptions.Remove(group);
							}
						}
					}
				}
			}
			finally
			{
				_setupSemaphore.Release();
			}
		}

		/// <summary>
		/// Restarting the timer on every change means a burst of edits waits for one quiet
		/// interval.
		/// </summary>
		private void ViewSetupChanged()
		{
			_setupTimer.Stop();
			_setupTimer.Start();
		}

		/// <summary>
		/// Returns the groups unchanged when no settings exist. Saved groups come first in saved
		/// order, and unsaved groups follow in their original order.
		/// </summary>
		private IList<TableColumnGroup> LoadViewSetup(IList<TableColumnGroup> groups, List<ViewGroupSettings> settings)
		{
			if (settings == null)
			{
				return groups;
			}
			var ret = new List<TableColumnGroup>();
			var groupList = groups.ToList();
			// Columns are looked up across all groups by Id, so a saved setup can move a column
			// into another group.
			var configurableColumns = groupList.SelectMany(x => x.Items.Where(y => y.IsConfigurable)).ToList();
			foreach (var groupSetup in settings)
			{
				var group = groupList.FirstOrDefault(x => x.Id == groupSetup.Id);
				if (group != null)
				{
					// Configurable columns are inserted after the group's non-configurable ones,
					// in saved order.
					var index = group.Items.Count(x => !x.IsConfigurable);
					foreach (var itemSetup in groupSetup.Items)
					{
						var column = configurableColumns.FirstOrDefault(x => x.Id == itemSetup.Id);
						// A saved Id containing "$" is matched by level depth: the depth is read
						// after "$", the level column with that depth supplies its Guid, and the
						// Id is rebuilt from its Head before "_" plus that Guid.
						if (column == null && itemSetup.Id.Contains("$"))
						{
							var depth = itemSetup.Id.Tail("$").Convert<int>();
							var guid = configurableColumns.Where(x => x.DatabaseTable == TableColumn.Tables.Level && x.LevelSettings != null && x.LevelSettings.Depth == depth).Select(x => x.LevelSettings.Guid).FirstOrDefault();
							column = configurableColumns.FirstOrDefault(x => x.Id == itemSetup.Id.Head("_") + "_" + guid.ToString());
						}
						if (column != null)
						{
							column.IsEnabled = itemSetup.IsEnabled;
							group.AddItem(column, index);
							index++;
						}
					}
					ret.Add(group);
					groupList.Remove(group);
				}
			}
			groupList.ForEach(x => ret.Add(x));
			return ret;
		}

		/// <summary>
		/// Detaches SetupChanged from the current groups before reapplying, so no group is
		/// subscribed twice. The new layout is then saved and the rows are reloaded.
		/// </summary>
		private async Task ReloadViewSetup(List<ViewGroupSettings> settings)
		{
			IList<TableColumnGroup> groups = ColumnGroups;
			foreach (var item in groups)
			{
				item.SetupChanged -= GroupSetupChanged;
			}
			groups = LoadViewSetup(groups, settings);
			foreach (var item in groups)
			{
				item.SetupChanged += GroupSetupChanged;
			}
			_columnGroups = groups.ToObservableCollection();
			ColumnGroups.CollectionChanged += GroupCollectionChanged;
			await SaveViewSetup();
		}

		/// <summary>
		/// In Single mode every column belongs to the main grid. Otherwise only InventoryItem,
		/// Level, Project and Udf columns do.
		/// </summary>
		private IEnumerable<TableColumn> GetInventoryItemColumns() => GetAllColumns().Where(x => DisplayType == DisplayTypes.Single || x.DatabaseTable == TableColumn.Tables.InventoryItem || x.DatabaseTable == TableColumn.Tables.Level || x.DatabaseTable == TableColumn.Tables.Project || x.DatabaseTable == TableColumn.Tables.Udf);

		/// <summary>
		/// Work, pathogen and species columns get their own grids only in Subtables mode. Otherwise
		/// these getters yield nothing.
		/// </summary>
		private IEnumerable<TableColumn> GetWorkColumns() => GetAllColumns().Where(x => x.DatabaseTable == TableColumn.Tables.TreeWork && DisplayType == DisplayTypes.Subtables);

		private IEnumerable<TableColumn> GetPathogenColumns() => GetAllColumns().Where(x => x.DatabaseTable == TableColumn.Tables.Pathogen && DisplayType == DisplayTypes.Subtables);

		private IEnumerable<TableColumn> GetGroupPlantSpeciesColumns() => GetAllColumns().Where(x => x.DatabaseTable == TableColumn.Tables.GroupPlantSpecies && DisplayType == DisplayTypes.Subtables);

		private IEnumerable<TableColumn> GetAllColumns()
		{
			return ColumnGroups.SelectMany(x => x.Items);
		}

		#endregion
	}
}
