/*
 * Handles the end of map interactions in the GIS view: finished geometry edits, clicks that place
 * new trees or work geo-tags, feature selections, and changes on the inventory list that turn edit
 * modes on or off. Edit results are written into the table DTOs by UpdateDtoGeometry, and pre-edit
 * clones are pushed onto _editHistory before saving. New trees and work tags are saved on worker
 * threads, after which the inventory list is refreshed. Long steps are bracketed by
 * Parent.StartLoading and Parent.StopLoading. The list's PropertyChanged notifications drive which
 * EditModes entries are enabled, falling back to MapEditMode.Off when the active one gets
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Input;
using Caliburn.Micro;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Extensions;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Interfaces;
using iSiMAN5.Data.Repositories;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Editing;
using iSiMAN5.App.Controls.Map.Features;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Converters;
using iSiMAN5.ViewModels.Base;
using static iSiMAN5.Data.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    partial class GisViewModel : MapControlBase, IViewAware
    {
        /// <summary>
        /// Updates InventoryItemTableDto and Feature (if InventoryItem is present in view) when inventory item edit is finished.
        /// </summary>
        private async void EditManagerEditFinished(List<(object dataItem, IFeature feature)> editingItems, bool drawingPolygon)
        {
            // A null or empty edit list ends the handler with no history entry and no save.
            if (editingItems == null || editingItems.Count == 0)
            {
                return;
            }

            // Only Add, Edit and EditWorkTag are handled; in any other mode the finished edit is
            // ignored.
            if (EditMode == MapEditMode.Add)
            {
                // Keeps only entries that have a geometry and pair an InventoryItemTableDto with a
                // TreeFeature, so tags and drawings in the same edit are left out here.
                var inventoryItems = editingItems
                    .Where(x => x.feature?.Geometry != null && x.dataItem is InventoryItemTableDto && x.feature is TreeFeature)
                    .Select(x => ((InventoryItemTableDto)x.dataItem, (TreeFeature)x.feature))
                    .ToList();

                // In Add mode a location is committed only when exactly one tree is being placed;
                // with zero or several trees nothing is saved.
                if (inventoryItems.Count == 1)
                {
                    // The clones are taken before UpdateDtoGeometry writes the new geometry into
                    // the DTOs, so the history entry holds the positions from before the edit.
                    var oldInventoryItems = inventoryItems.Select(x => (object)x.Item1.Clone()).ToList();

                    // The return value is compared with 1, so history and save happen only when
                    // exactly one DTO took the new geometry.
                    if (UpdateDtoGeometry(editingItems) == 1)
                    {
                        _editHistory.Push(oldInventoryItems);

                        // This save is awaited, so the feature updates below run after the
                        // location has been stored.
                        _editSave = SaveEditedLocation(inventoryItems);
                        await _editSave;

                        foreach (var item in inventoryItems)
                        {
                            // Only items that are tracked in _loadedInventoryItems but have no
                            // feature yet are rebuilt, and the edit manager then gets the feature
                            // the dictionary holds for that item afterwards.
                            if (_loadedInventoryItems.ContainsKey(item.Item1) && _loadedInventoryItems[item.Item1] == null)
                            {
                                UpdateInventoryItemFeature(item.Item1);
                                EditManager.UpdateEditingItems(new List<(object dataItem, IFeature feature)>()
                                    { (item.Item1, _loadedInventoryItems[item.Item1]) });
                            }
                        }

                        _inventoryItemLayer.DataHasChanged();

                        // While a polygon is still being drawn, the handler stays on the current
                        // item instead of moving on and reloading.
                        if (!drawingPolygon)
                        {
                            NextNotInMap();

                            // With the no-location filter on, the item just placed no longer
                            // matches it, so the whole list is reloaded.
                            if (Parent.Parent.Parent.FilterSetup.NoLocationFilter)
                            {
                                Parent.Parent.Parent.ReloadInventoryItems();
                            }
                        }
                    }
                }
            }
            else if (EditMode == MapEditMode.Edit)
            {
                var inventoryItems = editingItems
                    .Where(x => x.feature?.Geometry != null && x.dataItem is InventoryItemTableDto && x.feature is TreeFeature)
                    .Select(x => ((InventoryItemTableDto)x.dataItem, (TreeFeature)x.feature))
                    .ToList();

                // Edit mode also collects moved work tags, which pair a WorkTableDto with a
                // TagFeature.
                var tags = editingItems
                    .Where(x => x.feature?.Geometry != null && x.dataItem is WorkTableDto && x.feature is TagFeature)
                    .Select(x => ((WorkTableDto)x.dataItem, (TagFeature)x.feature))
                    .ToList();

                var oldTags = tags
                    .Select(x => (object)x.Item1.Clone())
                    .ToList();

                var oldInventoryItems = inventoryItems.Select(x => (object)x.Item1.Clone()).ToList();
                // Tree and tag snapshots go into a single history entry, so one undo step restores
                // both kinds.
                oldInventoryItems.AddRange(oldTags);

                if (UpdateDtoGeometry(editingItems) > 0)
                {
                    _editHistory.Push(oldInventoryItems);

                    // These saves are started without awaiting, so DataHasChanged runs right
                    // away with the DTOs already updated.
                    var tagSave = tags.Count > 0 ? SaveEditedLocation(tags) : Task.CompletedTask;
                    _editSave = Task.WhenAll(tagSave, SaveEditedLocation(inventoryItems));

                    _inventoryItemLayer.DataHasChanged();
                }
            }
            else if (EditMode == MapEditMode.EditWorkTag)
            {
                // Same filter as the tag list in Edit mode; trees are ignored while editing work
                // tags.
                var tags = editingItems
                    .Where(x => x.feature.Geometry != null && x.dataItem is WorkTableDto && x.feature is TagFeature)
                    .Select(x => ((WorkTableDto)x.dataItem, (TagFeature)x.feature))
                    .ToList();

                var oldTags = tags
                    .Select(x => (object)x.Item1.Clone())
                    .ToList();

                if (UpdateDtoGeometry(editingItems) > 0)
                {
                    // Only the tag snapshots are pushed here, as no tree can be changed in this
                    // mode.
                    _editHistory.Push(oldTags);

                    _editSave = SaveEditedLocation(tags);

                    _inventoryItemLayer.DataHasChanged();
                }
            }
        }

        private async void EditManagerAddFinished(Mapsui.Geometries.Point lonLat, bool rightClick)
        {
            try
            {
                // New trees are created only when exactly one level is displayed, because the
                // level for the new item must be unambiguous.
                if (EditMode == MapEditMode.AddTree && Parent.Parent.Parent.LevelsToDisplay.Count == 1)
                {
                    var level = Parent.Parent.Parent.LevelsToDisplay.FirstOrDefault();

                    if (level != null)
                    {
                        var number = await Parent.Parent.Parent.GetNextNumber(level);
                        // When no next tag is returned, the number is used as text; for example,
                        // number 42 gives the tag "42".
                        var tag = await Parent.Parent.Parent.GetNextTag(level, true) ?? number.ToString();

                        InventoryItemAddViewModel.ResetRepository();
                        InventoryItemAddViewModel.Number = number;
                        InventoryItemAddViewModel.TagString = tag;

                        // A left click reuses the previous form silently when the level is
                        // unchanged and it still validates; a right click, a different level or
                        // invalid data opens the add dialog.
                        if (rightClick || InventoryItemAddViewModel.Level != level || !InventoryItemAddViewModel.Validate())
                        {
                            InventoryItemAddViewModel.SetLevel(level);
                            InventoryItemAddViewModel.SetProject(Parent.Project);

                            if ((await ParentWindow.ShowDialog(InventoryItemAddViewModel)).Type != DialogResultType.Ok)
                            {
                                // Clearing the level on cancel makes the Level != level test true
                                // on the next click, so the dialog is shown again.
                                InventoryItemAddViewModel.SetLevel(null);
                                return;
                            }
                        }

                        var item = await InventoryItemAddViewModel.CreateInventoryItem();

                        switch (item)
                        {
                            case IInventoryItemSingle single:
                                // X is stored as longitude and Y as latitude, converted from
                                // double to decimal.
                                single.GpsLongitude = (decimal)lonLat.X;
                                single.GpsLatitude = (decimal)lonLat.Y;
                                break;
                            case IInventoryItemGroup group:
                            {
                                // A group gets a square area around the clicked point, built by
                                // CreateSquare with argument 5 and stored as hex-encoded WKB.
                                var square = lonLat.CreateSquare(5);
                                group.GroupGeometry = square.AsBinary().ToHexString();
                                break;
                            }
                        }

                        // The matching StopLoading is in the finally block, so the loading state
                        // ends on every path, including failures.
                        Parent.StartLoading();

                        // Insert and save run on a worker thread so the UI stays responsive during
                        // the database write.
                        await Task.Run(async () =>
                        {
                            InventoryItemAddViewModel.Repository.Insert(item);
                            await InventoryItemAddViewModel.Repository.SaveAsync();
                        });

                        Parent.Parent.Parent.LastCreatedNumber = item.Number;
                        Parent.Parent.Parent.LastCreatedTag = item.Tag;
                        Parent.Parent.Parent.UpdateProjectInventoryItemCount();

                        // The new item is selected before the list refresh, so the refreshed list
                        // shows it as selected.
                        Parent.Parent.Parent.SelectedInventoryItems = new List<Guid> { item.Guid };

                        await Parent.Parent.Parent.InventoryItemListControl.Refresh();
                    }

                    // In AddTree mode with a single level the handler ends here, even when the
                    // level is null and nothing was created.
                    return;
                }

                // Work tags need exactly one selected item, and IsAddWorkTagButtonEnabled must
                // still allow it at the time of the click.
                if (EditMode == MapEditMode.AddWorkTag &&
                    IsAddWorkTagButtonEnabled() &&
                    _selectedInventoryItems.Count == 1)
                {
                    var item = _selectedInventoryItems.First();

                    // Only a group item qualifies, and the click must fall inside its polygon,
                    // decoded from the hex WKB in GroupGeometry.
                    if (item is { IsGroup: true })
                    {
                        if (!string.IsNullOrEmpty(item.GroupGeometry) &&
                            Geometry.GeomFromWKB(item.GroupGeometry.ToByteArray()).Contains(lonLat))
                        {
                            // A stored work Guid means the user chose to keep adding tags, so the
                            // point is appended to that work instead of creating a new one.
                            if (_addTagWorkGuid.HasValue)
                            {
                                Parent.StartLoading();

                                var cnt = 0;

                                await Task.Run(async () =>
                                {
                                    var repo = Database.GetRepository();
                                    try
                                    {
                                        // Get work using separate repo because of multiple threads restriction in one repo
                                        var work = await repo.GetAsync<Work>(_addTagWorkGuid.Value);

                                        // If the work is gone or now belongs to another item,
                                        // nothing is saved and cnt stays 0.
                                        if (work != null && work.InventoryItemGuid == item.Guid)
                                        {
                                            // Missing GeoTags, or a geometry that is not a
                                            // MultiPoint, give null here, and a new MultiPoint is
                                            // started.
                                            var geometry = string.IsNullOrEmpty(work.GeoTags) ? null: Geometry.GeomFromWKB(work.GeoTags.ToByteArray()) as MultiPoint;

                                                if (geometry == null)
                                                {
                                                    geometry = new MultiPoint();
                                                }
                                                geometry.Points.Add(lonLat);
                                                work.GeoTags = geometry.AsBinary().ToHexString();

                                                // Quantity follows the number of points; for
                                                // example, two existing tags plus this click give 3.
                                                work.Quantity = geometry.Points.Count;

                                                cnt = await repo.SaveAsync();
                                        }
                                    }
                                    finally
                                    {
                                        repo?.Dispose();
                                    }
                                });

                                // The list is refreshed only when the save reported changed rows.
                                if (cnt > 0)
                                {
                                    // The flag is set before the refresh so that the selection
                                    // handling it triggers can see it.
                                    _doNotNavigateAfterSelection = true;

                                    await Parent.Parent.Parent.InventoryItemListControl.Refresh();
                                }
                            }
                            else
                            {
                                // With no work in progress, a dialog for a new work of the item's
                                // type is shown first.
                                var vm = new WorkEditViewModel(Parent.Project, item.Type);

                                var result = await ParentWindow.ShowDialog(vm);

                                if (result.Type == DialogResultType.Ok)
                                {
                                    Parent.StartLoading();

                                    var work = new Work();

                                    await Task.Run(async () =>
                                    {
                                        var repo = Database.GetRepository();
                                        try
                                        {
                                            // The dialog's values are copied into the model before
                                            // the item Guid and the first geo-tag are set.
                                            vm.Work.MapToModelObject(work);
                                            work.InventoryItemGuid = item.Guid;
                                            var geometry = new MultiPoint
                                            {
                                                Points = new List<Point> { lonLat }
                                            };
                                            work.GeoTags = geometry.AsBinary().ToHexString();
                                            work.Quantity = geometry.Points.Count;

                                            repo.Insert(work);
                                            await repo.SaveAsync();
                                        }
                                        finally
                                        {
                                            repo?.Dispose();
                                        }
                                    });

                                    await Parent.Parent.Parent.InventoryItemListControl.Refresh();

                                    // Loading is stopped before the confirm dialog so the question
                                    // is not shown under the loading state; the finally block
                                    // stops it again without harm.
                                    Parent.StopLoading();

                                    var res = await ParentWindow.ShowConfirmDialog(
                                        LocalizationHelper.GetLocalized("Messages.MoreTags", true),
                                        LocalizationHelper.GetLocalized("Messages.ContinueAddingTags", true));

                                    if (res.Type == DialogResultType.Yes)
                                    {
                                        // Keeping the new work's Guid sends later clicks down the
                                        // append branch above.
                                        _addTagWorkGuid = work.Guid;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while adding is logged and shown to the user, and the async void
                // handler does not throw.
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
            finally
            {
                Parent.StopLoading();
            }
        }

        private async void SelectionManagerSelectionFinished(List<IFeature> selectedFeatures, bool single, bool rightButton, bool multiple)
        {
            // In draw or edit mode a left-button selection is ignored; only a right-button
            // selection gets through.
            if ((DrawMode || IsEditModeActive) && !rightButton)
            {
                return;
            }

            var drawFeatures = selectedFeatures.OfType<DrawFeature>().ToList();

            if (drawFeatures.Count > 0)
            {
                // Drawings are removed from the caller's list in place, so the steps below deal
                // only with map item features.
                drawFeatures.ForEach(x => selectedFeatures.Remove(x));

                // With Shift held, each clicked drawing is toggled in or out of the current
                // drawing selection.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    foreach (var feature in drawFeatures)
                    {
                        // The flag is reset before each change to SelectedDrawingFeatures, inside
                        // the loop, so it is false at every collection change.
                        Tools._navigateToSelectedDrawing = false;

                        if (Tools.SelectedDrawingFeatures.Contains(feature))
                        {
                            Tools.SelectedDrawingFeatures.Remove(feature);
                        }
                        else
                        {
                            Tools.SelectedDrawingFeatures.Add(feature);
                        }
                    }
                }
                else if (!drawFeatures.ContentEquals(Tools.SelectedDrawingFeatures))
                {
                    Tools.SelectedDrawingFeatures.Clear();

                    drawFeatures.ForEach(x =>
                    {
                        Tools._navigateToSelectedDrawing = false;
                        Tools.SelectedDrawingFeatures.Add(x);
                    });
                }
            }

            if (single)
            {
                // A single click acts only when exactly one feature is left; zero or several
                // features do nothing.
                if (selectedFeatures.Count == 1)
                {
                    var feature = selectedFeatures.First();

                    // The count and the first feature are already fixed above, so the outcome is
                    // decided by multiple alone: it opens the standard detail view instead of
                    // selecting again.
                    if (multiple &&
                        selectedFeatures.Count == 1 &&
                        selectedFeatures.First() == feature)
                    {
                        await Parent.Parent.Parent.InventoryItemDetailControl.ShowView(InventoryItemViewBase.InventoryItemViewType.Standard);
                    }
                    else
                    {
                        SelectFeature(feature);

                        // The tooltip opens only outside edit modes and only when tooltip mode is
                        // on.
                        if (!IsEditModeActive && TooltipMode)
                        {
                            await OpenTooltip(feature);
                        }
                    }
                }
            }
            else
            {
                // Area selection passes the remaining features on, which may be an empty list once
                // drawings have been removed.
                SelectFeatures(selectedFeatures);
            }
        }

        /// <summary>
        /// Keeps the enabled state of the map edit modes in line with the inventory list, so a mode
        /// whose precondition is lost cannot stay active.
        /// </summary>
        private void InventoryItemListControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Parent.Parent.Parent.InventoryItemListControl.CanNew))
            {
                var editMode = EditModes?
                    .Where(x => x.Mode == MapEditMode.AddTree)
                    .FirstOrDefault();

                if (editMode != null)
                {
                    // AddTree follows the list's CanNew, so trees can be placed on the map only
                    // when the list allows new items.
                    editMode.IsEnabled = Parent.Parent.Parent.InventoryItemListControl.CanNew;

                    if (SelectedEditMode == editMode && !editMode.IsEnabled)
                    {
                        // Switching to Off is marshalled to the UI thread through
                        // Execute.OnUIThread.
                        Execute.OnUIThread(() =>
                        {
                            SetEditMode(MapEditMode.Off);
                        });
                    }
                }
            }
            else if (e.PropertyName == nameof(Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItemsCount))
            {
                var editMode = EditModes?
                    .Where(x => x.Mode == MapEditMode.Remove)
                    .FirstOrDefault();

                if (editMode != null)
                {
                    // Remove is enabled when at least one item is selected; unlike the other
                    // modes, it is not switched off when it becomes disabled.
                    editMode.IsEnabled = Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItemsCount > 0;
                }

                editMode = EditModes?
                    .Where(x => x.Mode == MapEditMode.AddWorkTag)
                    .FirstOrDefault();

                if (editMode != null)
                {
                    // AddWorkTag depends on the selection, so it is checked again whenever the
                    // selected count changes.
                    editMode.IsEnabled = IsAddWorkTagButtonEnabled();

                    if (SelectedEditMode == editMode && !editMode.IsEnabled)
                    {
                        Execute.OnUIThread(() =>
                        {
                            SetEditMode(MapEditMode.Off);
                        });
                    }
                }

                // Mode visibility is refreshed only on a change of the selected count.
                SetEditModeVisibility();
            }
            else if (e.PropertyName == nameof(Parent.Parent.Parent.InventoryItemListControl.FirstSelectedInventoryItem))
            {
                // A change of the first selected item can change whether work tags may be added,
                // even when the count stays the same.
                var editMode = EditModes?
                    .Where(x => x.Mode == MapEditMode.AddWorkTag)
                    .FirstOrDefault();

                if (editMode != null)
                {
                    editMode.IsEnabled = IsAddWorkTagButtonEnabled();

                    if (SelectedEditMode == editMode && !editMode.IsEnabled)
                    {
                        Execute.OnUIThread(() =>
                        {
                            SetEditMode(MapEditMode.Off);
                        });
                    }
                }
            }
        }
    }
}
