/*
 * Builds the main grid's columns and the work, pathogen and group plant species sub-grid columns
 * from column definitions, and decides which database tables take part in the query. Keeps view
 * presets in step with program settings, using a flag so that its own writes are not reloaded.
 * Reloads or refreshes when filters, levels or settings change. Collects the Guids of selected or
 * filtered rows, keyed by entity name. Sub-entity Guids are collected only for tables the query
 * includes.
 */
using log4net;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Project.Detail;
using iSiMAN5.App.Controls;
using CalroNia.Wpf.Collections;
using System.Windows.Input;
using Syncfusion.UI.Xaml.ScrollAxis;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Settings;
using Caliburn.Micro;

namespace iSiMAN5.ViewModels.InventoryItem.Detail;

partial class TableViewModel : InventoryItemViewBase, IViewAware
{
  #region Methods

  private void SetGridColumns()
  {
    // The checkbox selector and the alert icon column always come first, ahead of the configurable
    // columns.
    var columns = new Columns
    {
      new GridCheckBoxSelectorColumn
      {
        MappingName = "SelectorColumn",
        Width = 32,
        AllowResizing = false
      },
      new GridTemplateColumn
      {
        MappingName = "TotalResultAlert",
        HeaderText = "",
        Width = 24,
        AllowResizing = false,
        AllowFiltering = false,
        FilterRowEditorType = "None",
        FilterRowOptionsVisibility = Visibility.Hidden,
        CellTemplate = Application.Current.FindResource("TotalResultAlertCellTemplate") as DataTemplate,
      }
    };

    // SetDisplayType runs on every column, even disabled ones, but only enabled columns are added
    // to the grid.
    GetInventoryItemColumns().ForEach(x =>
    {
      x.SetDisplayType(DisplayType);
      if (x.IsEnabled) columns.Add(x.GridColumn);
    });

    InventoryItemColumns = columns;

    // The sub-grid columns are rebuilt each time the main columns are rebuilt, so both follow the
    // same DisplayType.
    SetDetailGridColumns();
  }

  private void SetDetailGridColumns()
  {
    // A sub-grid may still be null. When one exists, its columns are always cleared, so in Grid
    // mode the sub-grids end up with no columns.
    if (WorkGrid != null)
    {
      WorkGrid.Columns.Clear();
      GetWorkColumns().ForEach(x =>
      {
        x.SetDisplayType(DisplayType);
        if (DisplayType == DisplayTypes.Subtables && x.IsEnabled) WorkGrid.Columns.Add(x.GridColumn);
      });
    }
    if (PathogenGrid != null)
    {
      PathogenGrid.Columns.Clear();
      GetPathogenColumns().ForEach(x =>
      {
        x.SetDisplayType(DisplayType);
        if (DisplayType == DisplayTypes.Subtables && x.IsEnabled) PathogenGrid.Columns.Add(x.GridColumn);
      });
    }
    if (GroupPlantSpeciesGrid != null)
    {
      GroupPlantSpeciesGrid.Columns.Clear();
      GetGroupPlantSpeciesColumns().ForEach(x =>
      {
        x.SetDisplayType(DisplayType);
        if (DisplayType == DisplayTypes.Subtables && x.IsEnabled) GroupPlantSpeciesGrid.Columns.Add(x.GridColumn);
      });
    }
  }

  private IList<TableColumn> GetQueryColumns()
  {
    // Query columns belonging to Tables.None are never removed.
    var result = GetAllColumns().Where(x => x.IsQueryColumn).ToList();
    foreach (var group in result.Where(x => x.DatabaseTable != TableColumn.Tables.None).GroupBy(x => x.DatabaseTable))
    {
      // A table is dropped only when every one of its query columns is both always-in-result and
      // disabled. For example, two such disabled Pathogen columns remove Pathogen, but enabling
      // either keeps the table.
      if (group.All(x => x.IsAlwaysInResult && !x.IsEnabled)) result.RemoveAll(x => x.DatabaseTable == group.Key);
    }
    return result;
  }

  /// <summary>
  /// Rebuilds the query column list on every call.
  /// </summary>
  private bool IsTableInQuery(TableColumn.Tables table) => GetQueryColumns().Any(x => x.DatabaseTable == table);

  private void LoadPresets()
  {
    Presets.Clear();
    // A null settings list means there are no presets.
    if (App.Program.Settings.TableViewPresets != null) Presets.AddRange(App.Program.Settings.TableViewPresets);
  }

  private void SavePresets()
  {
    // The flag makes Settings_PropertyChanged skip the notification this write raises. An empty
    // list is stored as null, which LoadPresets treats as no presets.
    _presetsSaving = true;
    if (Presets.Count > 0)
      App.Program.Settings.TableViewPresets = [.. Presets];
    else
      App.Program.Settings.TableViewPresets = null;
    _presetsSaving = false;
  }

  private TableColumn GetTableColumn(GridColumn gridColumn, TableColumn.Tables? table = null)
  {
    // Looks for a match by grid column instance first. Only when a table is given does it fall
    // back to matching DisplayName against MappingName within that table.
    var result = GetAllColumns().FirstOrDefault(x => x.GridColumnCreated && x.GridColumn == gridColumn);
    if (result == null && table != null) result = GetAllColumns().FirstOrDefault(x => x.DatabaseTable == table && x.DisplayName == gridColumn.MappingName);
    return result;
  }

  private async Task CheckSaving()
  {
    // Polls every 50 ms up to 100 times, so it waits at most about 5 seconds, then returns even if
    // _saving is still set.
    for (int cnt = 0; _saving && cnt < 100; cnt++)
    {
      await Task.Delay(50);
    }
  }
  private object GetGridRecord(SfDataGrid grid, RowColumnIndex rowColumnIndex)
  {
    if (grid != null)
    {
      // When rows are grouped, the resolved index points into DisplayElements. An element that is
      // not a RecordEntry, such as a group header, gives null.
      var index = GridIndexResolver.ResolveToRecordIndex(grid, rowColumnIndex.RowIndex);
      if (grid.View.TopLevelGroup != null && index < grid.View.TopLevelGroup.DisplayElements.Count)
        return (grid.View.TopLevelGroup.DisplayElements[index] as RecordEntry)?.Data;
      else return grid.View.GetRecordAt(index)?.Data;
    }
    return null;
  }

  #endregion

  #region Events

  private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    if (e.PropertyName == nameof(App.Program.Settings.BotanicalNames))
    {
      // The refresh runs off the UI thread.
      Task.Run(Refresh);
    }
    else if (e.PropertyName == nameof(App.Program.Settings.TableViewPresets) && !_presetsSaving)
    {
      // Only preset changes made elsewhere reach this reload.
      LoadPresets();
    }
  }

  private void ProjectDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    if (e.PropertyName == nameof(ProjectDetail.LevelsToDisplay))
    {
      LevelsToDisplay = ProjectDetail.LevelsToDisplay;
      // The load is marshalled to the UI thread after LevelsToDisplay is copied.
      Execute.OnUIThread(async () => await LoadInventoryItems());
    }
    else if (e.PropertyName == nameof(ProjectDetail.AutoInspectionDate))
    {
      OnPropertyChanged(nameof(CanInspectionDate));
    }
  }

  private async void FilterSetup_FilterChanged(object sender, EventArgs e)
  {
    await LoadInventoryItems();
  }

  private void GroupCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
  {
    // Only additions trigger a view update. Removals and moves are ignored.
    if (e.Action == NotifyCollectionChangedAction.Add) ViewSetupChanged();
  }

  /// <summary>
  /// The reordered flag does not affect the result.
  /// </summary>
  private void GroupSetupChanged(bool reordered)
  {
    ViewSetupChanged();
  }
  #endregion

  internal List<ViewGroupSettings> GetColumnSettings()
  {
    var result = new List<ViewGroupSettings>();

    foreach (var group in ColumnGroups)
    {
      // Every group is saved, even one that has no configurable columns.
      var g = new ViewGroupSettings { Id = group.Id };

      foreach (var column in group.Items)
      {
        if (column.IsConfigurable)
        {
          // Level columns get their depth appended after "$". For example, Id "A" at depth 2
          // becomes "A$2", so each depth keeps its own enabled state.
          if (column.DatabaseTable == TableColumn.Tables.Level && column.LevelSettings != null)
            g.Items.Add(new EditorSettings { Id = column.Id + "$" + column.LevelSettings.Depth, IsEnabled = column.IsEnabled });
          else
            g.Items.Add(new EditorSettings { Id = column.Id, IsEnabled = column.IsEnabled });
        }

      }

      result.Add(g);
    }

    return result;
  }

  internal Dictionary<string, List<Guid>> GetSelectedData()
  {
    Dictionary<string, List<Guid>> result = [];
    if (SelectedInventoryItems.Count > 0)
    {
      // Distinct is needed because the same item Guid can repeat across rows.
      result.Add("InventoryItem", SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).Distinct().ToList());

      // Only in Single mode does each row carry a single Work, Pathogen and GroupPlantSpecies. In
      // Subtables mode only item Guids are returned.
      if (DisplayType == DisplayTypes.Single)
      {
        // Works
        if (IsTableInQuery(TableColumn.Tables.TreeWork))
        {
          // Rows without a work are skipped. Guids are not de-duplicated here.
          result.Add("Work", SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Work).Where(x => x != null).Select(x => x.Guid).ToList());
        }

        // Pathogens
        if (IsTableInQuery(TableColumn.Tables.Pathogen))
        {
          result.Add("TreePathogen", SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Pathogen).Where(x => x != null).Select(x => x.Guid).ToList());
        }

        // Group plant species
        if (IsTableInQuery(TableColumn.Tables.GroupPlantSpecies))
        {
          result.Add("InventoryItemGroupSpecies", SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).GroupPlantSpecies).Where(x => x != null).Select(x => x.Guid).ToList());
        }
      }

    }

    return result;
  }

  internal Dictionary<string, List<Guid>> GetFilteredData()
  {
    Dictionary<string, List<Guid>> result = [];
    // When the view holds as many records as InventoryItems, the data counts as unfiltered and the
    // result is an empty dictionary.
    if (InventoryItemTableView.Records.Count != InventoryItems.Count)
    {
      // Reads the DTO from each view record's Data. The keys and Single-mode rules match
      // GetSelectedData.
      result.Add("InventoryItem", InventoryItemTableView.Records.Select(x => ((InventoryItemTableDto)x.Data).Guid).Distinct().ToList());

      if (DisplayType == DisplayTypes.Single)
      {
        // Works
        if (IsTableInQuery(TableColumn.Tables.TreeWork))
        {
          result.Add("Work", InventoryItemTableView.Records.Select(x => ((InventoryItemTableDto)x.Data).Work).Where(x => x != null).Select(x => x.Guid).ToList());
        }

        // Pathogens
        if (IsTableInQuery(TableColumn.Tables.Pathogen))
        {
          result.Add("TreePathogen", InventoryItemTableView.Records.Select(x => ((InventoryItemTableDto)x.Data).Pathogen).Where(x => x != null).Select(x => x.Guid).ToList());
        }

        // Group plant species
        if (IsTableInQuery(TableColumn.Tables.GroupPlantSpecies))
        {
          result.Add("InventoryItemGroupSpecies", InventoryItemTableView.Records.Select(x => ((InventoryItemTableDto)x.Data).GroupPlantSpecies).Where(x => x != null).Select(x => x.Guid).ToList());
        }
      }

    }

    // The result is empty when nothing is filtered out, and it holds only item Guids outside Grid
    // mode.
    return result;
  }

}
