/*
 * Saves, clears and selects map locations for inventory items and their work tags.
 * UpdateDtoGeometry copies edited map geometries into DTOs, converting them with
 * Program.Transformation.SmToWgs and storing group polygons and tag sets as hex text of the
 * geometry's binary form. SaveEditedLocation then writes those DTO values into the database.
 * RemoveGeometries and RemoveTags ask for confirmation, change the database on a background task
 * and show the loading indicator meanwhile. _loadedTags, _selectedTags, _loadedInventoryItems and
 * the inventory item layer are shared: the removal and selection paths end with DataHasChanged on
 * the layer so the map redraws.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using iSiMAN5.App;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map.Features;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.ViewModels.Base;
using Mapsui.Geometries;
using Mapsui.Providers;
using CalroNia.Wpf.Extensions;
using Visibility = System.Windows.Visibility;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    internal partial class GisViewModel : MapControlBase, IViewAware
    {
        /// <summary>
        /// Loads only the entities whose Guid appears in the given DTO lists and makes one
        /// SaveAsync call at the end for all changes. Any exception is logged and shown in an error
        /// dialog, and the finally block always stops the loading indicator.
        /// </summary>
        private async Task SaveEditedLocation(List<InventoryItemTableDto> inventoryItems, List<WorkTableDto> works)
        {
            try
            {
                Parent.StartLoading();

                // Task.Run keeps the repository work off the calling thread; the outer await
                // resumes only after SaveAsync has finished.
                await Task.Run(async () =>
                {
                    using (var repo = Database.GetRepository())
                    {
                        var inventoryItemGuids = inventoryItems.Select(x => x.Guid).ToList();
                        foreach (var entity in repo.GetQueryable<Data.Models.InventoryItem>().Where(x => inventoryItemGuids.Contains(x.Guid)))
                        {
                            // Each entity is matched back to its DTO by Guid; if the list holds
                            // the same Guid twice, the first DTO wins.
                            var item = inventoryItems.Where(x => x.Guid == entity.Guid).FirstOrDefault();
                            if (item != null)
                            {
                                // Single items keep a point as two coordinates and groups keep a
                                // geometry string. An entity of neither kind keeps its data, but
                                // it is still passed to UpdateLocationData below.
                                if (entity is Data.Models.Interfaces.IInventoryItemSingle single)
                                {
                                    single.GpsLongitude = item.GpsLongitude;
                                    single.GpsLatitude = item.GpsLatitude;
                                }
                                else if (entity is Data.Models.Interfaces.IInventoryItemGroup group)
                                {
                                    group.GroupGeometry = item.GroupGeometry;
                                }

                                Parent.Parent.Parent.InventoryItemListControl.UpdateLocationData(entity);
                            }
                        }

                        var workGuids = works.Select(x => x.Guid).ToList();
                        foreach (var entity in repo.GetQueryable<Data.Models.Work>().Where(x => workGuids.Contains(x.Guid)))
                        {
                            var work = works.Where(x => x.Guid == entity.Guid).FirstOrDefault();
                            if (work != null)
                            {
                                // Only GeoTags are copied for works; Quantity is left as stored,
                                // unlike in RemoveTags.
                                entity.GeoTags = work.GeoTags;
                            }
                        }

                        await repo.SaveAsync();
                    }
                });
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ParentWindow.ShowErrorDialog(e.Message);
            }
            finally
            {
                Parent.StopLoading();
            }
        }

        /// <summary>
        /// Works on the items selected in the list control, not on the map. With nothing selected
        /// no dialog appears, but the finally block still calls StopLoading.
        /// </summary>
        private async Task RemoveGeometries()
        {
            try
            {
                // Cast throws if a selected entry is not an InventoryItemDto; the catch below logs
                // the error and shows it.
                var inventoryItemGuids = Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Cast<InventoryItemDto>().Select(x => x.Guid).ToList();
                if (inventoryItemGuids.Count > 0)
                {
                    var result = await ParentWindow.ShowConfirmDialog(
                        LocalizationHelper.GetLocalized("Messages.RemoveGeometriesTitle", true),
                        LocalizationHelper.GetLocalized("Messages.RemoveGeometries", inventoryItemGuids.Count.ToString())
                    );
                    if (result.Type == DialogResultType.Yes)
                    {
                        // The loading indicator starts only after the user confirms. The finally
                        // block stops it on every path, including a declined dialog.
                        Parent.StartLoading();

                        await Task.Run(async () =>
                        {
                            using (var repo = Database.GetRepository())
                            {
                                foreach (var entity in await repo.GetQueryable<Data.Models.InventoryItem>().Where(x => inventoryItemGuids.Contains(x.Guid)).ToListAsync())
                                {
                                    // Looks up the DTO the map has loaded for this entity. If it
                                    // is null, only the database row is cleared, and neither the
                                    // list control nor the map feature is refreshed.
                                    InventoryItemTableDto inventoryItem = null;
                                    Execute.OnUIThread(() => inventoryItem = _loadedInventoryItems
                                        .Where(x => x.Key.Guid == entity.Guid)
                                        .Select(x => x.Key)
                                        .FirstOrDefault());

                                    // A point counts as present if either coordinate is set.
                                    // Entities that already have no location are skipped entirely
                                    // and are not reported to the list control.
                                    if (entity is Data.Models.Interfaces.IInventoryItemSingle single && (single.GpsLongitude != null || single.GpsLatitude != null))
                                    {
                                        single.GpsLongitude = null;
                                        single.GpsLatitude = null;

                                        if (inventoryItem != null)
                                        {
                                            // Copies the now-null values into the loaded DTO so
                                            // UpdateInventoryItemFeature redraws the item without
                                            // a location.
                                            Execute.OnUIThread(() =>
                                            {
                                                inventoryItem.GpsLongitude = single.GpsLongitude;
                                                inventoryItem.GpsLatitude = single.GpsLatitude;

                                                Parent.Parent.Parent.InventoryItemListControl.UpdateLocationData(entity);
                                                UpdateInventoryItemFeature(inventoryItem);
                                            });
                                        }
                                    }
                                    else if (entity is Data.Models.Interfaces.IInventoryItemGroup group && group.GroupGeometry != null)
                                    {
                                        group.GroupGeometry = null;

                                        if (inventoryItem != null)
                                        {
                                            Execute.OnUIThread(() =>
                                            {
                                                inventoryItem.GroupGeometry = group.GroupGeometry;

                                                Parent.Parent.Parent.InventoryItemListControl.UpdateLocationData(entity);
                                                UpdateInventoryItemFeature(inventoryItem);
                                            });
                                        }
                                    }
                                }

                                await repo.SaveAsync();
                            }
                        });

                        // One layer refresh after the background task has finished covers all the
                        // feature updates made inside it.
                        _inventoryItemLayer.DataHasChanged();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ParentWindow.ShowErrorDialog(e.Message);
            }
            finally
            {
                Parent.StopLoading();
            }
        }

        /// <summary>
        /// Driven by the tag selection. Several selected tags can belong to one work, so the count
        /// shown in the dialog is the number of selected tags, not the number of distinct works.
        /// </summary>
        private async Task RemoveTags()
        {
            try
            {
                var workGuids = _selectedTags.Select(x => x.Work.Guid).ToList();
                if (workGuids.Count > 0)
                {
                    var result = await ParentWindow.ShowConfirmDialog(
                        LocalizationHelper.GetLocalized("Messages.RemoveTagTitle", true),
                        LocalizationHelper.GetLocalized("Messages.RemoveTags", workGuids.Count.ToString())
                    );
                    if (result.Type == DialogResultType.Yes)
                    {
                        Parent.StartLoading();

                        await Task.Run(async () =>
                        {
                            // A work left with no tags falls back to a quantity of 1.
                            var defaultQuantity = 1;

                            #region Remove tags from map

                            {
                                // Removes the tags from the map and from the tree features before
                                // the database is touched. The feature list is edited as a copy
                                // and put back with one ReplaceFeatures call; these removals stay
                                // in place even if saving later fails.
                                var provider = (MemoryProvider)_inventoryItemLayer.DataSource;
                                var features = provider.Features.ToList();
                                _selectedTags.ForEach(x =>
                                {
                                    features.Remove(x);
                                    _loadedTags.Remove(x);
                                    // Removing the tag from its tree feature's list means the
                                    // recount below sees only the tags that remain.
                                    x.TreeFeature.Tags.Remove(x);
                                });
                                provider.ReplaceFeatures(features);
                            }

                            #endregion

                            using (var repo = Database.GetRepository())
                            {
                                // Distinct makes each work be handled once, even when several of
                                // its tags were selected.
                                workGuids = workGuids.Distinct().ToList();
                                foreach (var entity in await repo.GetQueryable<Data.Models.Work>().Where(x => workGuids.Contains(x.Guid)).ToListAsync())
                                {
                                    // The Work DTO of any selected tag for this entity is enough
                                    // here: the next query compares Work references, so all tags
                                    // sharing that DTO are found.
                                    var dto = _selectedTags
                                        .Where(x => x.Work.Guid == entity.Guid)
                                        .Select(x => x.Work)
                                        .FirstOrDefault();
                                    // Recounts the tags that remain on the work's inventory item.
                                    // Example: a work with three tags where one is removed keeps
                                    // two points, so Quantity becomes 2; if all three are removed,
                                    // GeoTags becomes null and Quantity becomes 1.
                                    var tags = _loadedInventoryItems[dto.InventoryItem].Tags
                                        .Where(x => x.Work == dto)
                                        .ToList();
                                    var multiPoint = new MultiPoint()
                                    {
                                        Points = tags
                                            .Select(x => x.Geometry as Point)
                                            .Where(x => x != null)
                                            .ToList()
                                    };
                                    if (multiPoint.Points.Count > 0)
                                    {
                                        // The remaining points are converted with SmToWgs and
                                        // stored as hex text. The same values are copied to the
                                        // DTO so the loaded data matches the database.
                                        entity.GeoTags = Program.Transformation.SmToWgs(multiPoint).AsBinary().ToHexString();
                                        entity.Quantity = multiPoint.Points.Count;

                                        dto.GeoTags = entity.GeoTags;
                                        dto.Quantity = entity.Quantity;
                                    }
                                    else
                                    {
                                        entity.GeoTags = null;
                                        entity.Quantity = defaultQuantity;

                                        dto.GeoTags = null;
                                        dto.Quantity = defaultQuantity;
                                    }
                                }

                                await repo.SaveAsync();
                            }
                        });

                        // Runs only after a confirmed removal. It clears the selection, refreshes
                        // the layer and raises SelectedTagsChanged.
                        SelectTags(null);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ParentWindow.ShowErrorDialog(e.Message);
            }
            finally
            {
                Parent.StopLoading();
            }
        }

        /// <summary>
        /// Returns how many DTOs received a new geometry. Entries whose feature or geometry is null
        /// are skipped, and so are geometry types that do not fit the item kind. For a work, one
        /// tag feature rewrites the work's whole tag set from its tree feature, and editedWorks
        /// keeps later tags of the same work from counting again. Example: a single item with a
        /// point, a group with a point and two tags of one work give 2.
        /// </summary>
        private int UpdateDtoGeometry(List<(object dto, IFeature feature)> editedItems)
        {
            var c = 0;

            var editedWorks = new List<WorkTableDto>();
            foreach (var t in editedItems.Where(x => x.feature?.Geometry != null))
            {
                if (t.dto is InventoryItemTableDto inventoryItem)
                {
                    if (inventoryItem.IsSingle)
                    {
                        // Only a Point updates a single item; its converted X becomes longitude
                        // and its Y becomes latitude.
                        if (t.feature.Geometry is Point point)
                        {
                            var p = Program.Transformation.SmToWgs(point);
                            inventoryItem.GpsLongitude = (decimal)p.X;
                            inventoryItem.GpsLatitude = (decimal)p.Y;

                            c++;
                        }
                    }
                    else if (inventoryItem.IsGroup)
                    {
                        if (t.feature.Geometry is Polygon polygon)
                        {
                            inventoryItem.GroupGeometry = Program.Transformation.SmToWgs(polygon).AsBinary().ToHexString();

                            c++;
                        }
                    }
                }
                else if (t.dto is WorkTableDto work)
                {
                    if (!editedWorks.Contains(work))
                    {
                        if (t.feature is TagFeature feature)
                        {
                            if (feature.TreeFeature?.Tags != null)
                            {
                                var tags = feature.TreeFeature.Tags
                                    .Where(x => x.Work == work)
                                    .ToList();
                                var multiPoint = new MultiPoint()
                                {
                                    Points = tags
                                        .Select(x => x.Geometry as Point)
                                        .Where(x => x != null)
                                        .ToList()
                                };
                                // Quantity is not changed here. The tag set is rebuilt even when
                                // no point remains.
                                work.GeoTags = Program.Transformation.SmToWgs(multiPoint).AsBinary().ToHexString();

                                c++;

                                editedWorks.Add(work);
                            }
                        }
                    }
                }
            }

            return c;
        }

        /// <summary>
        /// _forwardLog is a stack, so the most recently pushed position and scale comes out first.
        /// </summary>
        private void AddForwardLog((Point point, double scale) entry) => _forwardLog.Push(entry);

        /// <summary>
        /// A position logged by a new move (clearForwardLog) drops the forward entries, which no
        /// longer follow it; the Forward button keeps them.
        /// </summary>
        private void AddBackLog((Point point, double scale) entry, bool clearForwardLog)
        {
            _backLog.Push(entry);
            if (clearForwardLog)
                _forwardLog.Clear();
        }

        /// <summary>
        /// Home shows all inventory items, or the whole map while there are none.
        /// </summary>
        private void OnMapHome(Mapsui.INavigator navigator)
        {
            var envelope = _inventoryItemLayer.Envelope;
            if (envelope != null)
                navigator.NavigateTo(envelope);
            else
                navigator.NavigateToFullEnvelope();
        }

        /// <summary>
        /// Without add, or with null tags, the selection is replaced. With add, the call toggles:
        /// tags already selected are deselected and removed from the caller's list, which this
        /// mutates, and the rest are added. Example: with {A,B} selected, adding [B,C] leaves {A,C}
        /// and the caller's list becomes [C].
        /// </summary>
        private void SelectTags(List<TagFeature> tags, bool add = false)
        {
            if (!add || tags == null)
            {
                _selectedTags.ForEach(x => x.IsSelected = false);
                _selectedTags.Clear();
            }
            else
            {
                _selectedTags
                    .Where(x => tags.Contains(x))
                    .ToList()
                    .ForEach(x =>
                    {
                        x.IsSelected = false;
                        _selectedTags.Remove(x);
                        tags.Remove(x);
                    });
            }

            // A null list only clears the selection.
            if (tags != null)
            {
                // Only tags present in _loadedTags can become selected. The steps above guarantee
                // _selectedTags gets no duplicates.
                _loadedTags
                    .Where(x => tags.Contains(x))
                    .ForEach(x =>
                    {
                        x.IsSelected = true;
                        _selectedTags.Add(x);
                    });
            }

            // Redraws the layer so the IsSelected changes show, then notifies listeners.
            _inventoryItemLayer.DataHasChanged();
            SelectedTagsChanged();
        }

        /// <summary>
        /// Handles a pending request in Parent._selectTagWorkGuid. If the work has tags, they are
        /// selected and the map zooms to them. If it has none and exactly one group item is
        /// selected, the user is warned when the group has no geometry, or is offered to start
        /// adding a tag. The request is cleared at the end on every path, so it is handled only
        /// once.
        /// </summary>
        private async Task CheckTagSelection()
        {
            if (Parent._selectTagWorkGuid is Guid workGuid)
            {
                var tags = _loadedTags.Where(x => x.Work.Guid == workGuid).ToList();
                if (tags.Count > 0)
                {
                    SelectTags(tags);
                    // Zooms to one bounding box that spans the boxes of all the work's tags.
                    NavigateTo(new BoundingBox(tags.Select(x => x.Geometry.BoundingBox)));
                }
                else if (_selectedInventoryItems.Count == 1 && _selectedInventoryItems[0].IsGroup)
                {
                    // A null value here means the selected group has no map geometry to place a
                    // tag in; a group filtered out of the map is not loaded and has none either.
                    _loadedInventoryItems.TryGetValue(_selectedInventoryItems[0], out var groupFeature);
                    if (groupFeature == null)
                    {
                        await ParentWindow.ShowWarningDialog(LocalizationHelper.GetLocalized("Messages.NoGroupGeometry", true));
                    }
                    else
                    {
                        var result = await ParentWindow.ShowConfirmDialog(
                            LocalizationHelper.GetLocalized("Messages.NoTag", true),
                            LocalizationHelper.GetLocalized("Messages.CreateTag", true)
                        );
                        if (result.Type == DialogResultType.Yes)
                        {
                            SetEditMode(MapEditMode.AddWorkTag);
                            // Records which work the new tag will belong to. It must be read
                            // before Parent._selectTagWorkGuid is cleared below.
                            _addTagWorkGuid = Parent._selectTagWorkGuid;
                        }
                    }
                }

                Parent._selectTagWorkGuid = null;
            }
        }

        /// <summary>
        /// Shows the GPS button only while GPS is on and an edit is waiting for a position. The
        /// update is marshalled to the UI thread because it changes a WPF control's visibility, so
        /// the method can be called from any thread.
        /// </summary>
        private void UpdateGpsLocationButtonVisibility()
        {
            Execute.OnUIThread(() =>
            {
                if (GpsManager.Status == GpsStatus.On && EditManager != null && EditManager.IsWaitingForLocation)
                {
                    _gpsLocationButton.Visibility = Visibility.Visible;
                }
                else
                {
                    _gpsLocationButton.Visibility = Visibility.Collapsed;
                }
            });
        }
    }
}
