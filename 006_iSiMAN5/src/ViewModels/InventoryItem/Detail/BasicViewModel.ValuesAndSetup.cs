/*
 * Loads the selected inventory item from the database on a background task, maps it to a DTO held
 * in _loadedInventoryItem, and pushes that DTO into the editor groups built for its type. The
 * built groups are cached per type (TreeGroups, TreeGroupGroups, ShrubGroups, ShrubGroupGroups)
 * and reused on later loads until ResetGroups clears them. Reloads and edits work on the same DTO:
 * the Load pass copies values into the editors, and the Update pass writes editable values back.
 * Validity and change state are derived from ActiveGroups. Group layouts and presets are merged
 * into and written back to Program.Settings per item type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using iSiMAN5.App;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.InventoryItem.Detail;
using iSiMAN5.App.Model.Dto;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    /// <summary>
    ///     ViewModel for the <see cref="BasicView" />.
    /// </summary>
    partial class BasicViewModel : InventoryItemViewBase, IViewAware
    {
        #region Methods

        /// <summary>
        ///     Loads all values of a inventory item into the given view item groups.
        /// </summary>
        /// <param name="inventoryItem">The <see cref="InventoryItem" /> containing the values.</param>
        private async Task LoadInventoryItemValues(InventoryItemDto inventoryItem)
        {
            // Declared outside the Task.Run lambda so each switch case can pick the cached or
            // newly built group set, fill it and then hand it to the matching property.
            ObservableCollection<InventoryItemBasicViewGroup> groups = null;

            // load inventory item db object
            await Task.Run(async () =>
            {
                // The query and the loading of values into the editors both run off the UI thread.
                // The default case returns only from the lambda, so for an unknown type the code
                // after the await still sets InventoryItemType and reloads presets.
                switch (inventoryItem.Type)
                {
                    case InventoryItemTypes.Tree:
                        // Reuses the already built tree groups if present, otherwise builds them.
                        // The property is assigned only after every editor has been loaded from
                        // the new DTO.
                        groups = TreeGroups ?? GetViewGroups<TreeDto>();
                        using (var repo = GetRepository())
                        {
                            // Matches by Guid, and the Include calls fetch notes, custom field
                            // data, pathogens and works in the same query, before the repository
                            // is disposed at the end of the using block.
                            Tree loadedTree = await repo.GetQueryable<Tree>().Where(x => x.Guid == inventoryItem.Guid)
                                .Include(x => x.InventoryItemNotes).Include(x => x.UdfData).Include(x => x.TreePathogens)
                                .Include(x => x.Works).FirstOrDefaultAsync();

                            // The exception is thrown inside Task.Run and surfaces at the await.
                            // InventoryItemType, work selection and presets are then left
                            // unchanged.
                            if (loadedTree == null)
                            {
                                throw new ISiManException(LocalizationHelper.GetLocalized("Messages.InventoryItemNotFound"));
                            }

                            // map to dto
                            _loadedInventoryItem = InventoryItemDto.Create(loadedTree, Parent.Parent.Project, true);
                        }

                        // The cast requires InventoryItemDto.Create to return a TreeDto for a
                        // Tree; any other result throws InvalidCastException.
                        LoadInventoryItemValues((TreeDto)_loadedInventoryItem, groups);
                        TreeGroups = groups;
                        break;
                    case InventoryItemTypes.TreeGroup:
                        groups = TreeGroupGroups ?? GetViewGroups<TreeGroupDto>();
                        using (var repo = GetRepository())
                        {
                            // Group records also load InventoryItemGroupSpecies and do not load
                            // pathogens.
                            TreeGroup loadedTreeGroup = await repo.GetQueryable<TreeGroup>().Where(x => x.Guid == inventoryItem.Guid)
                                .Include(x => x.InventoryItemNotes).Include(x => x.InventoryItemGroupSpecies).Include(x => x.UdfData)
                                .Include(x => x.Works).FirstOrDefaultAsync();

                            if (loadedTreeGroup == null)
                            {
                                throw new ISiManException(LocalizationHelper.GetLocalized("Messages.InventoryItemNotFound"));
                            }

                            // map to dto
                            _loadedInventoryItem = InventoryItemDto.Create(loadedTreeGroup, Parent.Parent.Project, true);
                        }

                        LoadInventoryItemValues((TreeGroupDto)_loadedInventoryItem, groups);
                        TreeGroupGroups = groups;
                        break;
                    case InventoryItemTypes.Shrub:
                        groups = ShrubGroups ?? GetViewGroups<ShrubDto>();
                        using (var repo = GetRepository())
                        {
                            // Shrubs load neither pathogens nor group species, only notes, custom
                            // field data and works.
                            Shrub loadedShrub = await repo.GetQueryable<Shrub>().Where(x => x.Guid == inventoryItem.Guid)
                                .Include(x => x.InventoryItemNotes).Include(x => x.UdfData).Include(x => x.Works).FirstOrDefaultAsync();

                            if (loadedShrub == null)
                            {
                                throw new ISiManException(LocalizationHelper.GetLocalized("Messages.InventoryItemNotFound"));
                            }

                            // map to dto
                            _loadedInventoryItem = InventoryItemDto.Create(loadedShrub, Parent.Parent.Project, true);
                        }

                        LoadInventoryItemValues((ShrubDto)_loadedInventoryItem, groups);
                        ShrubGroups = groups;
                        break;
                    case InventoryItemTypes.ShrubGroup:
                        groups = ShrubGroupGroups ?? GetViewGroups<ShrubGroupDto>();
                        using (var repo = GetRepository())
                        {
                            ShrubGroup loadedShrubGroup = await repo.GetQueryable<ShrubGroup>().Where(x => x.Guid == inventoryItem.Guid)
                                .Include(x => x.InventoryItemNotes).Include(x => x.InventoryItemGroupSpecies).Include(x => x.UdfData)
                                .Include(x => x.Works).FirstOrDefaultAsync();

                            if (loadedShrubGroup == null)
                            {
                                throw new ISiManException(LocalizationHelper.GetLocalized("Messages.InventoryItemNotFound"));
                            }

                            // map to dto
                            _loadedInventoryItem = InventoryItemDto.Create(loadedShrubGroup, Parent.Parent.Project, true);
                        }

                        LoadInventoryItemValues((ShrubGroupDto)_loadedInventoryItem, groups);
                        ShrubGroupGroups = groups;
                        break;
                    default:
                        return;
                }
            });

            // set type member
            InventoryItemType = inventoryItem.Type;

            // select work
            if (_workToSelect.HasValue)
            {
                // Runs only after the works have been loaded into the editors. The pending value
                // is cleared so the selection applies to this one load only.
                SelectWork(_workToSelect.Value);
                _workToSelect = null;
            }

            // reload presets
            Execute.OnUIThread(LoadPresets);
        }

        /// <summary>
        ///     Reset all active groups
        /// </summary>
        private void ResetGroups()
        {
            TreeGroups = null;
            TreeGroupGroups = null;
            ShrubGroups = null;
            ShrubGroupGroups = null;
        }

        /// <summary>
        ///     Reload the currently loaded inventory item.
        /// </summary>
        /// <param name="full">Indicates a full load.</param>
        private async Task ReloadInventoryItem(bool full = false)
        {
            // Does nothing when no item has been loaded yet.
            if (_loadedInventoryItem != null)
            {
                if (full)
                {
                    // A full reload queries the database again through LoadInventoryItem, passing
                    // the stored index and count so the position within the list is kept.
                    await LoadInventoryItem(_loadedInventoryItem, null, _loadedInventoryItemIndex, _loadedInventoryItemCount);
                }
                else
                {
                    // A partial reload makes no database call. It pushes the in-memory DTO back
                    // into the editor groups, building the groups first if the cache for that type
                    // was reset.
                    switch (InventoryItemType)
                    {
                        case InventoryItemTypes.Tree:
                            ObservableCollection<InventoryItemBasicViewGroup> treeGroups = TreeGroups ?? GetViewGroups<TreeDto>();
                            LoadInventoryItemValues((TreeDto)_loadedInventoryItem, treeGroups);
                            TreeGroups = treeGroups;
                            break;
                        case InventoryItemTypes.TreeGroup:
                            ObservableCollection<InventoryItemBasicViewGroup> treeGroupGroups = TreeGroupGroups ?? GetViewGroups<TreeGroupDto>();
                            LoadInventoryItemValues((TreeGroupDto)_loadedInventoryItem, treeGroupGroups);
                            TreeGroupGroups = treeGroupGroups;
                            break;
                        case InventoryItemTypes.Shrub:
                            ObservableCollection<InventoryItemBasicViewGroup> shrubGroups = ShrubGroups ?? GetViewGroups<ShrubDto>();
                            LoadInventoryItemValues((ShrubDto)_loadedInventoryItem, shrubGroups);
                            ShrubGroups = shrubGroups;
                            break;
                        case InventoryItemTypes.ShrubGroup:
                            ObservableCollection<InventoryItemBasicViewGroup> shrubGroupGroups = ShrubGroupGroups ?? GetViewGroups<ShrubGroupDto>();
                            LoadInventoryItemValues((ShrubGroupDto)_loadedInventoryItem, shrubGroupGroups);
                            ShrubGroupGroups = shrubGroupGroups;
                            break;
                    }

                    // Validity is computed before changes, and both run only after the editors
                    // have been refilled, so they reflect the restored values.
                    CheckValidity();
                    CheckChanges();
                    // Recomputed from the DTO's TotalResult because the DTO is the source the
                    // editors were just loaded from.
                    SetTotalResultAlert(_loadedInventoryItem?.TotalResult);

                    // Navigation availability is re-announced so bound controls re-query it after
                    // the reload.
                    OnPropertyChanged(nameof(CanPrevious));
                    OnPropertyChanged(nameof(CanNext));
                }
            }
        }

        /// <summary>
        ///     Loads all values of a inventory item into the given view item groups.
        /// </summary>
        /// <typeparam name="T">The view item type.</typeparam>
        /// <param name="inventoryItem">The <see cref="InventoryItem" /> containing the values.</param>
        /// <param name="groups">The groups containing the <see cref="BasicViewItemBase{T}" />.</param>
        private void LoadInventoryItemValues<T>(T inventoryItem, ObservableCollection<InventoryItemBasicViewGroup> groups) where T : InventoryItemDto
        {
            // Every item is cast to BasicViewItemBase<T>, so the groups must have been built for
            // the same DTO type. A mismatch throws InvalidCastException. An empty group set loads
            // nothing.
            foreach (var group in groups)
            {
                foreach (var item in group.Items)
                {
                    ((BasicViewItemBase<T>)item).Load(inventoryItem);
                }
            }
        }

        /// <summary>
        ///     Update all inventory item values.
        /// </summary>
        private void UpdateInventoryItemValues()
        {
            // Expects the groups for the current type to exist, because the generic overload
            // enumerates them directly. For a type outside the four cases, nothing is written
            // back.
            switch (InventoryItemType)
            {
                case InventoryItemTypes.Tree:
                    ObservableCollection<InventoryItemBasicViewGroup> treeGroups = TreeGroups;
                    UpdateInventoryItemValues<TreeDto>(treeGroups);
                    break;
                case InventoryItemTypes.TreeGroup:
                    ObservableCollection<InventoryItemBasicViewGroup> treeGroupGroups = TreeGroupGroups;
                    UpdateInventoryItemValues<TreeGroupDto>(treeGroupGroups);
                    break;
                case InventoryItemTypes.Shrub:
                    ObservableCollection<InventoryItemBasicViewGroup> shrubGroups = ShrubGroups;
                    UpdateInventoryItemValues<ShrubDto>(shrubGroups);
                    break;
                case InventoryItemTypes.ShrubGroup:
                    ObservableCollection<InventoryItemBasicViewGroup> shrubGroupGroups = ShrubGroupGroups;
                    UpdateInventoryItemValues<ShrubGroupDto>(shrubGroupGroups);
                    break;
            }
        }

        /// <summary>
        ///     Update all inventory item values.
        /// </summary>
        /// <typeparam name="T">The view item type.</typeparam>
        /// <param name="groups">The groups containing the <see cref="BasicViewItemBase{T}" />.</param>
        private void UpdateInventoryItemValues<T>(ObservableCollection<InventoryItemBasicViewGroup> groups)
            where T : InventoryItemDto
        {
            // Writes editor values back into the loaded DTO group by group, in the same order the
            // Load pass uses.
            foreach (var group in groups)
            {
                foreach (var item in group.Items.Cast<BasicViewItemBase<T>>())
                {
                    // Read-only editors are skipped, so the values they display are never written
                    // back to the DTO.
                    if (!item.IsReadOnly)
                    {
                        item.Update();
                    }
                }
            }
        }

        /// <summary>
        ///     Checks the changes of the current inventory item.
        /// </summary>
        private void CheckChanges()
        {
            // Only inventory item content can have pending changes. ActiveGroups must be set when
            // this branch runs, because Any is called on it directly.
            if (ContentType == BasicViewContentTypes.InventoryItem)
            {
                HasChanges = ActiveGroups.Any(x => x.HasChanges);
            }
            else
            {
                HasChanges = false;
            }
        }

        /// <summary>
        ///     Checks the validity of the current inventory item.
        /// </summary>
        private void CheckValidity()
        {
            // When ActiveGroups is null, IsValid and ItemErrors keep their previous values.
            if (ActiveGroups != null)
            {
                // invalid groups = group contains at least one invalid item
                List<InventoryItemBasicViewGroup> invalidGroups = ActiveGroups.Where(x => !x.IsValid).ToList();

                // check if we have any invalid groups
                if (ContentType != BasicViewContentTypes.InventoryItem || invalidGroups == null || invalidGroups.Count == 0)
                {
                    // Content other than an inventory item always counts as valid, even when
                    // groups report errors.
                    IsValid = true;
                    ItemErrors = null;
                }
                else
                {
                    IsValid = false;
                    // The message is the localized header followed by each invalid group's Errors
                    // on its own line. For example, two invalid groups with errors "A" and "B"
                    // give header, newline, "A", newline, "B".
                    ItemErrors = LocalizationHelper.GetLocalized("InventoryItemErrors") + Environment.NewLine +
                                 string.Join(Environment.NewLine, invalidGroups.Select(x => x.Errors));
                }
            }
        }

        /// <summary>
        ///     Saves active setup
        /// </summary>
        private void SaveCurrentViewSetup()
        {
            // With setup enabled, item-level enabled states are included and stored as user
            // settings. Otherwise only group ids and enabled flags are stored as standard
            // settings. For a type outside the four cases, nothing is stored.
            List<ViewGroupSettings> settings = GetGroupsSettings(SetupEnabled);

            // save settings
            switch (InventoryItemType)
            {
                case InventoryItemTypes.Tree:
                    if (SetupEnabled)
                    {
                        Program.Settings.UserViewTreeSettings = settings;
                    }
                    else
                    {
                        Program.Settings.StandardViewTreeSettings = settings;
                    }

                    break;
                case InventoryItemTypes.TreeGroup:
                    if (SetupEnabled)
                    {
                        Program.Settings.UserViewTreeGroupSettings = settings;
                    }
                    else
                    {
                        Program.Settings.StandardViewTreeGroupSettings = settings;
                    }

                    break;
                case InventoryItemTypes.Shrub:
                    if (SetupEnabled)
                    {
                        Program.Settings.UserViewShrubSettings = settings;
                    }
                    else
                    {
                        Program.Settings.StandardViewShrubSettings = settings;
                    }

                    break;
                case InventoryItemTypes.ShrubGroup:
                    if (SetupEnabled)
                    {
                        Program.Settings.UserViewShrubGroupSettings = settings;
                    }
                    else
                    {
                        Program.Settings.StandardViewShrubGroupSettings = settings;
                    }

                    break;
            }
        }

        /// <summary>
        ///     Gets active groups settings.
        /// </summary>
        /// <param name="saveItems">if set to <c>true</c> [save items].</param>
        private List<ViewGroupSettings> GetGroupsSettings(bool saveItems = false)
        {
            // Produces one entry per active group, in the current display order, which keeps the
            // user's group ordering.
            var settings = new List<ViewGroupSettings>();

            foreach (InventoryItemBasicViewGroup activeGroup in ActiveGroups)
            {
                var viewGroupSettings = new ViewGroupSettings { Id = activeGroup.Id, IsEnabled = activeGroup.IsEnabled };
                if (saveItems)
                {
                    foreach (BasicViewItemBase item in activeGroup.Items)
                    {
                        // Only configurable items are recorded, so fixed editors never enter the
                        // saved layout.
                        if (item.IsConfigurable)
                        {
                            viewGroupSettings.Items.Add(new EditorSettings { Id = item.Id, IsEnabled = item.IsEnabled });
                        }
                    }
                }

                settings.Add(viewGroupSettings);
            }

            return settings;
        }

        /// <summary>
        ///     Gets ressurce strings with descriptions for rating items.
        /// </summary>
        /// <param name="lookuptableItems">The lookuptable items.</param>
        private Dictionary<int, string> GetDescriptionsForRatingItem<T>(IList<T> lookuptableItems)
            where T : IIntCodedLookuptableDto
        {
            // Always produces exactly the keys 1 to 5. Codes missing from the table map to null,
            // and when a code appears twice the first description wins. For example, a table with
            // codes 1, 2 and 4 gives {1: d1, 2: d2, 3: null, 4: d4, 5: null}.
            var dict = new Dictionary<int, string>();

            // resource descriptions for rating items
            for (int i = 1; i <= 5; i++)
            {
                string description = lookuptableItems.Where(x => x.Code == i).Select(x => x.Description).FirstOrDefault();
                dict.Add(i, description);
            }

            return dict;
        }

        /// <summary>
        ///     Loads the presets.
        /// </summary>
        private void LoadPresets()
        {
            // Clears first, so presets from a previously shown item type never stay listed.
            Presets.Clear();

            // A null preset list in the settings leaves the collection empty.
            if (Program.Settings.UserViewPresets != null)
            {
                Presets.AddRange(Program.Settings.UserViewPresets.Where(x => x.InventoryItemType == InventoryItemType));
            }
        }

        /// <summary>
        ///     Saves the presets.
        /// </summary>
        private void SavePresets()
        {
            // set lock to prevent reaction by property change
            _presetsSaving = true;

            // Merges the presets shown for the current type with those stored for all other types.
            // The stored entries of the current type are replaced by the shown list, and the other
            // types' presets are kept.
            List<ViewPreset> presets = Presets.ToList();
            if (Program.Settings.UserViewPresets != null)
            {
                presets.AddRange(Program.Settings.UserViewPresets.Where(x => x.InventoryItemType != InventoryItemType));
            }

            // An empty merge is stored as null, which LoadPresets treats as having no presets.
            if (presets.Count > 0)
            {
                Program.Settings.UserViewPresets = presets;
            }
            else
            {
                Program.Settings.UserViewPresets = null;
            }

            // The flag is reset only after the settings have been written, so reactions to the
            // preset change are suppressed for the whole write.
            _presetsSaving = false;
        }

        /// <summary>
        ///     Reloads the view setup.
        /// </summary>
        /// <param name="settings">The settings.</param>
        private void ReloadViewSetup(List<ViewGroupSettings> settings)
        {
            // Works on a list copy of the current groups so the handlers can be detached before
            // the groups are rebuilt.
            var viewGroups = ActiveGroups.ToList();

            // remove event handlers
            foreach (InventoryItemBasicViewGroup group in viewGroups)
            {
                // Detaching before LoadUserGroupsSetup means groups that are returned again are
                // not subscribed twice. Removing a handler that is not attached has no effect.
                group.SetupChanged -= GroupSetupChanged;
                group.EditEnd -= GroupEditEnd;
            }

            // reload groups
            viewGroups = LoadUserGroupsSetup(viewGroups, settings);

            // add event handlers
            foreach (InventoryItemBasicViewGroup group in viewGroups)
            {
                // Each group in the rebuilt list gets one subscription to setup and edit-end
                // events. The new collection is then assigned, its CollectionChanged is hooked,
                // and the resulting layout is saved.
                group.SetupChanged += GroupSetupChanged;
                group.EditEnd += GroupEditEnd;
            }

            // assign view groups
            ActiveGroups = viewGroups.ToObservableCollection();

            // register event handlers
            ActiveGroups.CollectionChanged += GroupCollectionChanged;

            // save setup
            SaveCurrentViewSetup();
        }

        /// <summary>
        ///     Updates the visibility of fields dep. on current language.
        /// </summary>
        private void UpdateDiamCircVisibility()
        {
            // Applies only to the basic view and only when tree groups have been built.
            if (ViewType == InventoryItemViewType.Standard && TreeGroups != null)
            {
                // Compares the whole culture name in lower case, so "DE" matches but "de-DE" does
                // not.
                bool isde = Program.Settings.CultureName.ToLower() == "de";

                // Takes a list snapshot of the stem diameter and circumference editors across all
                // tree groups before changing their enabled state.
                foreach (BasicViewItemBase item in TreeGroups.SelectMany(x => x.Items)
                    .Where(x => x.Id.StartsWith("StemDiam") || x.Id.StartsWith("StemCirc")).ToList())
                {
                    // Exactly one family is shown: StemCirc editors when the culture is "de",
                    // StemDiam editors otherwise.
                    if (item.Id.StartsWith("StemDiam"))
                    {
                        item.IsEnabled = !isde;
                    }
                    else
                    {
                        item.IsEnabled = isde;
                    }
                }
            }
        }

        /// <summary>
        /// Raises the alert for a TotalResult of 4 or more. For example, 4 and 5 set it, while 3 or
        /// null clear it.
        /// </summary>
        private void SetTotalResultAlert(int? value)
        {
            TotalResultAlert = value.HasValue && value.Value >= 4;
        }

        /// <summary>
        ///     check saving
        /// </summary>
        private async Task CheckSaving()
        {
            // When a save is possible but has not started yet, waits one 100 ms step to give a
            // pending save the chance to set the flag.
            if (CanSave && !_saving)
            {
                await Task.Delay(100);
            }

            // Polls the saving flag every 100 ms for at most 50 rounds, about 5 seconds, then
            // returns even if a save is still running. No exception is raised on timeout.
            for (int cnt = 0; _saving && cnt < 50; cnt++)
            {
                await Task.Delay(100);
            }
        }

        #endregion
    }
}
