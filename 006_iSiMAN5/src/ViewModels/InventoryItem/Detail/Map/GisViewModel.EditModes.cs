/*
 * Works out legend colours and label columns for tree markers and work tags, opens details when a
 * map feature is clicked, runs the map's edit and draw modes, and writes moved positions, group
 * shapes and work tags back to the database. Both colour methods turn an item into a string key
 * and look it up in a settings dictionary of colours, returning null when nothing matches. A
 * change of mode goes through EditModeChanged: the two remove modes act at once and then return to
 * Off through SetEditMode, while the other modes clear the edit history and go on to
 * UpdateEditMode. UpdateEditMode maps the mode to an EditManager mode through GetManagerEditMode
 * and hands it the selected features. The two SaveEditedLocation overloads load the matching
 * entities by Guid on a background task, copy the new location data from the DTOs and save once,
 * with Parent's loading indicator shown for the whole call.
 */
using Caliburn.Micro;
using iSiMAN5.App;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Interfaces;
using iSiMAN5.ViewModels.InventoryItem.Create;
using log4net;
using Mapsui;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows.Media;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using iSiMAN5.App.ExportImport;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Icons;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Drawing;
using iSiMAN5.App.Controls.Map.Features;
using iSiMAN5.App.Controls.Map.Editing;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Data.Repositories;
using Mapsui.Providers;
using ColumnTypes = iSiMAN5.App.Controls.TableColumn.ColumnTypes;
using Tables = iSiMAN5.App.Controls.TableColumn.Tables;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    internal partial class GisViewModel : MapControlBase, IViewAware
    {
        /// <summary>
        /// The colour is keyed by the string form of the item's value in the legend column. A level
        /// column is keyed by the level's Guid, and other non-dropdown columns by their display
        /// text. Returns null when the legend column, the colour dictionary or the item is missing,
        /// or when no key has a colour.
        /// </summary>
        private Color? GetTreeLegendColor(DataItem legendItem, InventoryItemTableDto inventoryItem)
        {
            if (legendItem != null
                && App.Program.Settings.MapTreeMarkersLegendColors != null
                && inventoryItem != null)
            {
                string key = null;

                if (legendItem.ColumnType == ColumnTypes.DropDown)
                {
                    object value = DataExport.GetValue(legendItem, inventoryItem, true);

                    // A multi-valued dropdown gives a List<object> here; a single value goes to
                    // the else branch and is keyed by its own ToString.
                    if (value is List<object> values)
                    {
                        if (values.Count > 0)
                        {
                            if (legendItem.DatabaseTable == Tables.TreeWork)
                            {
                                // For tree work values the list order is kept, so the first value
                                // that has a colour wins. For example, with values [7, 3] where
                                // both have colours, the key is "7".
                                key = values.Select(x => (x == null) ? null : x.ToString())
                                    .Where(x => (x != null) && App.Program.Settings.MapTreeMarkersLegendColors.ContainsKey(x))
                                    .FirstOrDefault();
                            }
                            else
                            {
                                // For other tables every value that has a colour is sorted by its
                                // display text using _comparer. The first one is taken, so the
                                // chosen colour does not depend on the order the values were
                                // stored in.
                                key = values.Select(x => new { Key = (x == null) ? null : x.ToString(), Display = DataExport.GetDisplayValue(legendItem, x) })
                                    .Where(x => (x.Key != null) && App.Program.Settings.MapTreeMarkersLegendColors.ContainsKey(x.Key))
                                    .OrderBy(x => x.Display, _comparer)
                                    .Select(x => x.Key)
                                    .FirstOrDefault();
                            }
                        }
                    }
                    else
                    {
                        key = (value == null) ? null : value.ToString();
                    }
                }
                else if (legendItem.DatabaseTable == Tables.Level)
                {
                    // The level key comes from the column Id through Tail("_") and indexes
                    // inventoryItem.Levels. If the item has no entry for that level, key stays
                    // null and no colour is returned.
                    string levelKey = legendItem.Id.Tail("_");

                    if (inventoryItem.Levels.ContainsKey(levelKey))
                    {
                        key = inventoryItem.Levels[levelKey].Guid.ToString();
                    }
                }
                else
                {
                    key = DataExport.GetDisplayValue(legendItem, inventoryItem, true);
                }

                // An empty key is treated like a missing one, so items without a value get no
                // legend colour.
                if (!string.IsNullOrEmpty(key) && App.Program.Settings.MapTreeMarkersLegendColors.ContainsKey(key))
                {
                    return App.Program.Settings.MapTreeMarkersLegendColors[key];
                }
            }

            return null;
        }

        /// <summary>
        /// Works like GetTreeLegendColor but reads the tag colour dictionary. It has no special
        /// tree-work or level branches: list values are always sorted by display text. The flag
        /// passed to DataExport is false here, where the tree version passes true.
        /// </summary>
        private Color? GetTagLegendColor(DataItem legendItem, WorkTableDto work)
        {
            if (legendItem != null
                && App.Program.Settings.MapTreeWorkTagLegendColors != null
                && work != null)
            {
                string key = null;

                // DataExport reads values from an InventoryItemTableDto, so the work is wrapped in
                // an otherwise empty one; only the work's fields can give a value.
                var inventoryItem = new InventoryItemTableDto
                {
                    Work = work
                };

                if (legendItem.ColumnType == ColumnTypes.DropDown)
                {
                    object value = DataExport.GetValue(legendItem, inventoryItem, false);

                    if (value is List<object> values)
                    {
                        if (values.Count > 0)
                        {
                            key = values.Select(x => new { Key = (x == null) ? null : x.ToString(), Display = DataExport.GetDisplayValue(legendItem, x) })
                                .Where(x => (x.Key != null) && App.Program.Settings.MapTreeWorkTagLegendColors.ContainsKey(x.Key))
                                .OrderBy(x => x.Display, _comparer)
                                .Select(x => x.Key)
                                .FirstOrDefault();
                        }
                    }
                    else
                    {
                        key = (value == null) ? null : value.ToString();
                    }
                }
                else
                {
                    key = DataExport.GetDisplayValue(legendItem, inventoryItem, false);
                }

                if (!string.IsNullOrEmpty(key) && App.Program.Settings.MapTreeWorkTagLegendColors.ContainsKey(key))
                {
                    return App.Program.Settings.MapTreeWorkTagLegendColors[key];
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up the label's column by Id and returns null for an unknown Id. For a dropdown it
        /// returns a new DataItem built from the one Parent returned, with its display path chosen
        /// by the label's format; any format other than Code or Description uses DisplayText. The
        /// DataItem that Parent returned is not given the new path.
        /// </summary>
        private DataItem GetLabelDataItem(MarkerLabelItem item)
        {
            DataItem dataItem = Parent.GetDataItem(item.Id);

            if (dataItem != null)
            {
                if (dataItem.ColumnType == ColumnTypes.DropDown)
                {
                    dataItem = new DataItem(dataItem)
                    {
                        DropDownDisplayMemberPath = item.LookuptableFormat switch
                        {
                            LookuptableFormat.Code => "CodeText",
                            LookuptableFormat.Description => "DescriptionText",
                            _ => "DisplayText",
                        }
                    };
                }

                return dataItem;
            }

            return null;
        }

        /// <summary>
        /// A tree marker opens the tooltip dialog for that item with the project's current levels,
        /// and a work tag opens the work through ShowWork. Any other feature, or one without its
        /// item, does nothing. Errors are logged and shown in a dialog, not rethrown.
        /// </summary>
        private async Task OpenTooltip(IFeature feature)
        {
            try
            {
                if (feature is TreeFeature treeFeature && treeFeature.InventoryItem != null)
                {
                    TooltipVM.LoadData(treeFeature.InventoryItem.Guid, Parent.ProjectDetail.LevelsControl.Levels.ToList());
                    await ParentWindow.ShowDialog(TooltipVM);
                }
                else if (feature is TagFeature tagFeature && tagFeature.Work != null)
                {
                    await Parent.Parent.Parent.ShowWork(tagFeature.Work.Guid);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// The order of this list is the order of the modes, and Off comes first because it is
        /// selected at the end. The IsEnabled flags are worked out once, when this runs: adding a
        /// tree needs CanNew, removing needs at least one selected item, and removing tags needs at
        /// least one selected tag.
        /// </summary>
        private void InitEditModes()
        {
            EditModes = new List<EditMode>()
            {
                new EditMode(MapEditMode.Off, "EditModeOff", ISiIconKind.PencilOff),
                new EditMode(MapEditMode.AddTree, "EditModeAddTree", ISiIconKind.TreeAdd)
                {
                    IsEnabled = Parent.Parent.Parent.InventoryItemListControl.CanNew
                },
                new EditMode(MapEditMode.Add, "EditModeAdd", ISiIconKind.MarkerAdd),
                new EditMode(MapEditMode.Edit, "EditModeEdit", ISiIconKind.MarkerMove),
                new EditMode(MapEditMode.Remove, "EditModeRemove", ISiIconKind.MarkerRemove)
                {
                    IsEnabled = Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItemsCount > 0
                },
                new EditMode(MapEditMode.AddWorkTag, "EditModeAddWorkTag", ISiIconKind.WorkAdd)
                {
                    IsEnabled = IsAddWorkTagButtonEnabled()
                },
                new EditMode(MapEditMode.EditWorkTag, "EditModeEditWorkTag", ISiIconKind.WorkEdit),
                new EditMode(MapEditMode.RemoveWorkTag, "EditModeRemoveWorkTag", ISiIconKind.WorkRemove)
                {
                    IsEnabled = _selectedTags.Count > 0
                }
            };

            SelectedEditMode = EditModes.First();
        }

        /// <summary>
        /// Every change clears _addTagWorkGuid and hides the drawing tools, whatever the new mode
        /// is.
        /// </summary>
        private async Task EditModeChanged()
        {
            DrawingToolsVisible = false;

            _addTagWorkGuid = null;

            // The remove modes do not start an edit session: they delete the current selection at
            // once and then switch back to Off.
            if (EditMode == MapEditMode.Remove)
            {
                await RemoveGeometries();

                SetEditMode(MapEditMode.Off);
            }
            else if (EditMode == MapEditMode.RemoveWorkTag)
            {
                await RemoveTags();

                SetEditMode(MapEditMode.Off);
            }
            else
            {
                // The edit history is cleared whenever a new session starts, so undo never reaches
                // into the edits of an earlier mode.
                _editHistory.Clear();

                UpdateEditMode();
            }
        }

        /// <summary>
        /// Drawing and editing are not active together: turning draw mode on switches tooltip mode
        /// off and the edit mode to Off, then opens the tools panel on its draw section. If there
        /// is no DrawManager, draw mode is forced back to false.
        /// </summary>
        private void DrawModeChanged()
        {
            if (DrawManager != null)
            {
                if (DrawMode)
                {
                    TooltipMode = false;
                    SetEditMode(MapEditMode.Off);

                    Parent.ToolsOpened = true;

                    Tools.LayersExpanded = false;
                    Tools.GisToolsExpanded = false;
                    Tools.DrawExpanded = true;

                    DrawManager.Start(Tools.DrawMode);
                    // The mode is read back from DrawManager after Start, so the tools panel shows
                    // the mode the manager actually started in.
                    Tools.DrawMode = DrawManager.DrawMode;

                    ShowDrawingTools();
                }
                else
                {
                    DrawManager.Stop();

                    DrawingToolsVisible = false;

                    // Resetting the tools panel to Disabled keeps it in step with the stopped
                    // manager.
                    Tools.DrawMode = DrawManager.DrawModes.Disabled;
                }
            }
            else
            {
                DrawMode = false;
            }
        }

        private void UpdateEditMode()
        {
            if (EditManager != null)
            {
                switch (EditMode)
                {
                    case MapEditMode.Off:
                        // When an add session ends, the add form's level, type and the last
                        // created number and tag are reset, so the next add starts from defaults.
                        if (EditManager.EditMode == EditManager.EditModes.Add)
                        {
                            InventoryItemAddViewModel.SetLevel(null);
                            InventoryItemAddViewModel.SelectedType = InventoryItemAddViewModel?.Types?.First();

                            Parent.Parent.Parent.LastCreatedNumber = null;
                            Parent.Parent.Parent.LastCreatedTag = null;
                        }

                        EditManager.StopEdit();
                        break;
                    case MapEditMode.AddTree:
                    case MapEditMode.Add:
                    case MapEditMode.Edit:
                    case MapEditMode.AddWorkTag:
                    case MapEditMode.EditWorkTag:
                        // All editing modes need the tree markers on the map, so a hidden marker
                        // layer is turned on.
                        if (!Tools.TreeMarkersVisible)
                        {
                            Tools.TreeMarkersVisible = true;
                        }

                        DrawingToolsVisible = false;

                        // Tag modes need the tags on the map, so a Hidden tag setting is changed
                        // to All. The tree modes leave the setting as it is.
                        if (App.Program.Settings.MapTreeWorkTagVisibility == TagVisibilityMode.Hide)
                        {
                            if (EditMode == MapEditMode.AddWorkTag || EditMode == MapEditMode.EditWorkTag)
                            {
                                App.Program.Settings.MapTreeWorkTagVisibility = TagVisibilityMode.Show;
                            }
                        }

                        EditManager.EditModes mode = GetManagerEditMode(EditMode);
                        List<(object Item, IFeature Feature)> features = null;

                        // Only the Edit and Set sessions get the current selection; the Add
                        // sessions start with null features.
                        if (mode == EditManager.EditModes.Edit || mode == EditManager.EditModes.Set)
                        {
                            if (EditMode == MapEditMode.EditWorkTag)
                            {
                                features = _selectedTags.Select(x => ((object)x.Work, (IFeature)x)).ToList();
                            }
                            else
                            {
                                // The features keep the order of the selection: OrderBy uses each
                                // item's index in _selectedInventoryItems. For example, with a
                                // selection of [B, A] the features are B then A, and loaded items
                                // that are not selected are left out.
                                features = _loadedInventoryItems
                                    .Where(x => _selectedInventoryItems.Contains(x.Key))
                                    .OrderBy(x => _selectedInventoryItems.IndexOf(x.Key))
                                    .Select(x => ((object)x.Key, (IFeature)x.Value)).ToList();

                                // A single selected group with no feature yet has no shape to
                                // move, so the drawing tools are shown for drawing one.
                                if (features.Count == 1 && features.First().Item is InventoryItemTableDto item
                                    && item.IsGroup && features.First().Feature == null)
                                {
                                    ShowDrawingTools();
                                }
                            }
                        }

                        EditManager.StartEdit(mode, features);
                        break;
                }
            }
        }

        /// <summary>
        /// MapEditMode.Add maps to Set, so it works on the selected items, while AddTree and
        /// AddWorkTag map to Add. Off and the two remove modes map to Off.
        /// </summary>
        private EditManager.EditModes GetManagerEditMode(MapEditMode mode)
        {
            return mode switch
            {
                MapEditMode.AddTree => EditManager.EditModes.Add,
                MapEditMode.AddWorkTag => EditManager.EditModes.Add,
                MapEditMode.Edit => EditManager.EditModes.Edit,
                MapEditMode.EditWorkTag => EditManager.EditModes.Edit,
                MapEditMode.Add => EditManager.EditModes.Set,
                _ => EditManager.EditModes.Off,
            };
        }

        /// <summary>
        /// First throws if the mode is not in EditModes, so InitEditModes must have run before this
        /// is called.
        /// </summary>
        private void SetEditMode(MapEditMode mode)
        {
            SelectedEditMode = EditModes.Where(x => x.Mode == mode).First();
        }

        /// <summary>
        /// Only items whose feature has a geometry are saved; the feature decides whether an item
        /// is saved, and the values are copied from the DTO. All matching entities are loaded in
        /// one query and saved in one call. The loading indicator is stopped in finally, even when
        /// the save fails.
        /// </summary>
        private async Task SaveEditedLocation(List<(InventoryItemTableDto Item, TreeFeature Feature)> items)
        {
            try
            {
                Parent.StartLoading();

                await Task.Run(async () =>
                {
                    var editedItems = items.Where(x => x.Feature?.Geometry != null).ToList();
                    List<Guid> guids = editedItems.Select(x => x.Item.Guid).ToList();

                    if (guids.Count > 0)
                    {
                        using var repo = Database.GetRepository();
                        var itemsToSave = await repo.GetQueryable<iSiMAN5.Data.Models.InventoryItem>().Where(x => guids.Contains(x.Guid)).ToListAsync();

                        foreach ((InventoryItemTableDto item, TreeFeature feature) in editedItems)
                        {
                            // An item whose entity is no longer in the database is skipped and its
                            // edit is not saved.
                            iSiMAN5.Data.Models.InventoryItem inventoryItem = itemsToSave.Where(x => x.Guid == item.Guid).FirstOrDefault();

                            if (inventoryItem != null)
                            {
                                // A single tree stores its GPS longitude and latitude, while a
                                // group stores its whole GroupGeometry. An entity of any other
                                // kind is not changed, but the list is still refreshed.
                                if (inventoryItem is IInventoryItemSingle single)
                                {
                                    single.GpsLongitude = item.GpsLongitude;
                                    single.GpsLatitude = item.GpsLatitude;
                                }
                                else if (inventoryItem is IInventoryItemGroup group)
                                {
                                    group.GroupGeometry = item.GroupGeometry;
                                }

                                Parent.Parent.Parent.InventoryItemListControl.UpdateLocationData(inventoryItem);
                            }
                        }

                        // The save runs only when at least one guid was collected, so an edit with
                        // no geometry never opens a repository.
                        await repo.SaveAsync();
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
            finally
            {
                Parent.StopLoading();
            }
        }

        /// <summary>
        /// Works the same way as the tree overload, but only the work's GeoTags are copied from the
        /// DTO. Works that are no longer in the database are skipped.
        /// </summary>
        private async Task SaveEditedLocation(List<(WorkTableDto Item, TagFeature Feature)> items)
        {
            try
            {
                Parent.StartLoading();

                await Task.Run(async () =>
                {
                    var editedItems = items.Where(x => x.Feature?.Geometry != null).ToList();
                    List<Guid> guids = editedItems.Select(x => x.Item.Guid).ToList();

                    if (guids.Count > 0)
                    {
                        using var repo = Database.GetRepository();
                        var itemsToSave = await repo.GetQueryable<Work>().Where(x => guids.Contains(x.Guid)).ToListAsync();

                        foreach ((WorkTableDto item, TagFeature feature) in editedItems)
                        {
                            Work work = itemsToSave.Where(x => x.Guid == item.Guid).FirstOrDefault();

                            if (work != null)
                            {
                                work.GeoTags = item.GeoTags;
                            }
                        }

                        await repo.SaveAsync();
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
            finally
            {
                Parent.StopLoading();
            }
        }
    }
}
