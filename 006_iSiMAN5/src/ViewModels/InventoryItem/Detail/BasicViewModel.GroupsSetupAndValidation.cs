/*
 * Partial view-model code that arranges the basic detail view's field groups and validates record
 * fields. Saved group settings are applied in one of two ways. The user variant reorders
 * configurable items into groups and reorders the groups. The standard variant only switches
 * groups on or off. Project user-defined fields are appended to a group per record type, and the
 * tag and number checks query the repository for other records already using the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.ViewModels.Global;
using iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using System.ComponentModel.DataAnnotations;
using NaturalSort.Extension;
using CalroNia.Wpf.Extensions;
using WorkDto = iSiMAN5.App.Model.Dto.WorkDto;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    internal partial class BasicViewModel : InventoryItemViewBase, IViewAware
    {
        #region Private methods

        /// <summary>
        /// Takes the highest rating, counting a hidden rating as 1 so it cannot raise the total.
        /// For example, visible 2 and hidden 4 give 2, while visible 3 and visible 2 give 3.
        /// </summary>
        private void UpdateTotalResult(IRatingVM totalResult, params IRatingVM[] fields)
        {
            totalResult.Value = fields.Select(x => x.IsVisible ? x.Value : 1).Max();
        }

        /// <summary>
        /// Culture-aware comparer that orders embedded digits by numeric value, so "Tree 2" sorts
        /// before "Tree 10".
        /// </summary>
        private static readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();

        /// <summary>
        /// Returns the groups unchanged when no setup is stored. Otherwise configurable items are
        /// pooled from all groups, so a setup may place an item in another group. Each set-up group
        /// gets its listed items after its fixed items, in setup order, and entries with an unknown
        /// group or item id are skipped. Groups named in the setup come first in setup order, and
        /// the rest follow in their original order.
        /// </summary>
        private List<InventoryItemBasicViewGroup> LoadUserGroupsSetup(List<InventoryItemBasicViewGroup> groups, List<ViewGroupSettings> setup)
        {
            if (setup == null)
                return groups;

            var ret = new List<InventoryItemBasicViewGroup>();
            var g = groups.ToList();
            var items = g.SelectMany(x => x.Items.Where(y => y.IsConfigurable)).ToList();
            foreach (var groupSetup in setup)
            {
                var group = g.FirstOrDefault(x => x.Id == groupSetup.Id);
                if (group != null)
                {
                    // Configured items start after the fixed, non-configurable items. With 2 fixed
                    // items, the first listed item goes to position 2 and the next to 3.
                    var index = group.Items.Count(x => !x.IsConfigurable);

                    foreach (var itemSetup in groupSetup.Items)
                    {
                        var item = items.FirstOrDefault(x => x.Id == itemSetup.Id);
                        if (item != null)
                        {
                            item.IsEnabled = itemSetup.IsEnabled;
                            group.AddItem(item, index);


                            index++;
                        }
                    }

                    group.IsEnabled = groupSetup.IsEnabled;

                    ret.Add(group);
                    g.Remove(group);
                }
            }
            g.ForEach(x => ret.Add(x));

            return ret;
        }

        /// <summary>
        /// Keeps the given order and items and only copies each stored group's enabled flag. The
        /// same list instance is returned.
        /// </summary>
        private List<InventoryItemBasicViewGroup> LoadStandardGroupsSetup(List<InventoryItemBasicViewGroup> groups, List<ViewGroupSettings> setup)
        {
            if (setup != null)
            {
                foreach (var groupSetup in setup)
                {
                    var group = groups.FirstOrDefault(x => x.Id == groupSetup.Id);
                    if (group != null)
                    {
                        group.IsEnabled = groupSetup.IsEnabled;
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Adds one item per project user-defined field flagged for the record type T, in name
        /// order. The type test is an exact match, so a field appears only for the DTO types whose
        /// flag is set.
        /// </summary>
        private void InitUdf<T>(InventoryItemBasicViewGroup group) where T : InventoryItemDto
        {
            foreach (var p in Parent.Parent.Project.UdfSettings.OrderBy(x => x.Name))
            {
                if ((p.ForTree && typeof(T) == typeof(TreeDto)) ||
                    (p.ForTreeGroup && typeof(T) == typeof(TreeGroupDto)) ||
                    (p.ForShrub && typeof(T) == typeof(ShrubDto)) ||
                    (p.ForShrubGroup && typeof(T) == typeof(ShrubGroupDto)))
                    group.AddItem(new UdfItemViewModel<T>(this, p));
            }
        }

        private void UpdateInspectionDateName()
        {
            // Does nothing before the active groups exist.
            if (ActiveGroups != null)
            {
                foreach (var g in ActiveGroups)
                {
                    foreach (var item in g.Items)
                    {
                        switch (item.Id)
                        {
                            case "InspectionDate":
                            case "Inspector":
                                item.RefreshValue();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty or null tag always passes. Otherwise, another record of the same project with
        /// the same tag (the record itself excluded by Guid) gives a warning when the project
        /// allows duplicate tags and an error when it does not. Both results are attached to the
        /// Text member.
        /// </summary>
        private ValidationResult ValidateTag(InventoryItemDto inventoryItem, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                using (var r = GetRepository())
                {
                    if (r.GetQueryable<Data.Models.InventoryItem>().Where(x => x.Guid != inventoryItem.Guid && x.Tag == value && x.ProjectGuid == inventoryItem.ProjectGuid).Count() > 0)
                    {
                        if (Parent.Parent.Project.ModelObject.ProjectSettings.DuplicateTags)
                            return new WarningValidationResult(LocalizationHelper.GetLocalized("Messages.TagUnique", true), new List<string> { "Text" });

                        return new System.ComponentModel.DataAnnotations.ValidationResult(LocalizationHelper.GetLocalized("Messages.TagUnique", true), new List<string> { "Text" });
                    }
                }
            }

            return System.ComponentModel.DataAnnotations.ValidationResult.Success;
        }

        /// <summary>
        /// Every value is checked, zero included. A match among other records of the same level
        /// yields an error that names the level and is attached to ValueString.
        /// </summary>
        private ValidationResult ValidateNumber(InventoryItemDto inventoryItem, int value)
        {
            using (var r = GetRepository())
            {
                if (r.GetQueryable<Data.Models.InventoryItem>().Where(x => x.Guid != inventoryItem.Guid && x.LevelGuid == inventoryItem.ModelObject.LevelGuid && x.Number == value).Count() > 0)
                {
                    var level = r.GetQueryable<Data.Models.Level>().Where(x => x.Guid == inventoryItem.LevelGuid).Select(x => x.Name).FirstOrDefault();
                    return new System.ComponentModel.DataAnnotations.ValidationResult(LocalizationHelper.GetLocalized("Messages.NumberUnique", level), new List<string> { "ValueString" });
                }
            }

            return System.ComponentModel.DataAnnotations.ValidationResult.Success;
        }

        #endregion
    }
}
