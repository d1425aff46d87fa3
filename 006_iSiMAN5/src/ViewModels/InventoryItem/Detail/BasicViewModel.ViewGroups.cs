/*
 * Decides whether another record may load and builds the field groups for each record kind.
 * CheckLoading returns true when loading may go on. If the loaded record is changed and invalid,
 * it asks a yes/no question; on anything but Yes it switches back to that record, reselects it
 * through the parent chain, focuses the first invalid field and returns false.
 * _loadingCheckInProgress blocks re-entry while this runs, and _suspendLoading is raised during
 * the reselection. GetViewGroups picks the group builder and the user or standard saved settings
 * by DTO type, then hooks handlers onto every group and onto the collection.
 */
using AutoMapper;
using Caliburn.Micro;
using iSiMAN5.App;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.ViewModels;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.ViewModels.InventoryItem;
using Mapsui.UI.Wpf;
using NTS=NetTopologySuite.Geometries;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Mapsui.UI.Wpf.Extensions;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Media;
using Mapsui;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    /// <summary>
    /// Contains basic detail object
    /// </summary>
    internal partial class BasicViewModel : InventoryItemViewBase, IViewAware
    {
        #region Methods


        /// <summary>
        /// Checks if there was any unsaved invalid data
        /// </summary>
        private async Task<bool> CheckLoading()
        {
            // Re-entry guard: a nested call made while the dialog or reselection is still running
            // returns true at once, without asking again.
            if (!_loadingCheckInProgress)
            {
                // Only an existing record that is both changed and invalid triggers the prompt. No
                // record, no changes or valid data all fall through to true.
                if (_loadedInventoryItem != null && HasChanges && !IsValid)
                {
                    try
                    {
                        _loadingCheckInProgress = true;

                        // Any result other than Yes, including a dismissed dialog, counts as
                        // staying on the current record.
                        if ((await ShowMessageDialog(
                            LocalizationHelper.GetLocalized("Messages.DataInvalidTitle", true),
                            LocalizationHelper.GetLocalized("Messages.DataInvalid", true),
                            MessageDialogButtons.YesNo,
                            MessageDialogIcons.Warning, false))
                            .Type != DialogResultType.Yes)
                        {
                            try
                            {
                                // Raised while the view switches back and reselects the record,
                                // and cleared in the finally even if selection throws.
                                _suspendLoading = true;

                                ContentType = BasicViewContentTypes.InventoryItem;

                                Parent.ActiveView = this;

                                // Reselects the loaded record by its Guid through the parent's
                                // parent, so the same record is shown again.
                                await Parent.Parent.SelectInventoryItem(_loadedInventoryItem.Guid);
                                if (_view != null)
                                {
                                    // Takes user controls whose data context is a
                                    // BasicViewItemBase with IsValid false, then their focusable
                                    // descendants in visual-tree order. The first one wins, and
                                    // the result is null when there is none.
                                    Control firstInvalid = _view
                                        .FindVisualChildren<UserControl>()
                                        .Where(x => (x.DataContext as BasicViewItemBase) != null && (x.DataContext as BasicViewItemBase).IsValid == false)
                                        .SelectMany(x => x.FindVisualChildren<Control>().Where(y => y.Focusable))
                                        .FirstOrDefault();

                                    if (firstInvalid != null)
                                    {
                                        firstInvalid.Focus();
                                    }
                                }
                            }
                            finally
                            {
                                _suspendLoading = false;
                            }

                            // False tells the caller not to load the other record.
                            return false;
                        }
                        else
                        {
                            // On Yes the loaded record is forgotten, so later checks skip the
                            // prompt until another record is loaded.
                            _loadedInventoryItem = null;
                        }
                    }
                    finally
                    {
                        // Reset in the finally so a failing dialog or selection does not leave
                        // every later check bypassed by the guard.
                        _loadingCheckInProgress = false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// T must be exactly TreeDto, TreeGroupDto, ShrubDto or ShrubGroupDto. The checks compare
        /// types exactly, so a subclass of these matches no branch.
        /// </summary>
        private ObservableCollection<InventoryItemBasicViewGroup> GetViewGroups<T>() where T : InventoryItemDto
        {
            ObservableCollection<InventoryItemBasicViewGroup> result = null;

            if (typeof(T) == typeof(TreeDto))
            {
                List<InventoryItemBasicViewGroup> groups = GetTreeViewGroups();

                // The same built group list is arranged either by the user-view tree settings when
                // SetupEnabled is set, or by the standard tree settings otherwise.
                result = (SetupEnabled ? LoadUserGroupsSetup(groups, Program.Settings.UserViewTreeSettings) : LoadStandardGroupsSetup(groups, Program.Settings.StandardViewTreeSettings)).ToObservableCollection();
            }
            else if (typeof(T) == typeof(TreeGroupDto))
            {
                List<InventoryItemBasicViewGroup> groups = GetTreeGroupViewGroups();

                result = (SetupEnabled ? LoadUserGroupsSetup(groups, Program.Settings.UserViewTreeGroupSettings) : LoadStandardGroupsSetup(groups, Program.Settings.StandardViewTreeGroupSettings)).ToObservableCollection();
            }
            else if (typeof(T) == typeof(ShrubDto))
            {
                List<InventoryItemBasicViewGroup> groups = GetShrubViewGroups();

                result = (SetupEnabled ? LoadUserGroupsSetup(groups, Program.Settings.UserViewShrubSettings) : LoadStandardGroupsSetup(groups, Program.Settings.StandardViewShrubSettings)).ToObservableCollection();
            }
            else if (typeof(T) == typeof(ShrubGroupDto))
            {
                List<InventoryItemBasicViewGroup> groups = GetShrubGroupViewGroups();

                result = (SetupEnabled ? LoadUserGroupsSetup(groups, Program.Settings.UserViewShrubGroupSettings) : LoadStandardGroupsSetup(groups, Program.Settings.StandardViewShrubGroupSettings)).ToObservableCollection();
            }

            // Each call builds new group objects, so handlers are attached fresh to each of them
            // for setup changes, property changes and edit end.
            foreach (InventoryItemBasicViewGroup group in result)
            {
                group.SetupChanged += GroupSetupChanged;
                group.PropertyChanged += GroupPropertyChanged;
                group.EditEnd += GroupEditEnd;
            }

            // The collection handler sees groups being added, removed or moved after the
            // collection is returned.
            result.CollectionChanged += GroupCollectionChanged;

            return result;
        }
        #endregion
    }
}
