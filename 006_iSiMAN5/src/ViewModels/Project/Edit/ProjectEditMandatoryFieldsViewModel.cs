/*
 * Builds four checkbox lists of candidate mandatory fields, one each for trees, tree groups,
 * shrubs and shrub groups, and writes the checked values back to the parent's project DTO on Save.
 * Each list combines fixed field keys from a comma-separated constant with the project's udf
 * settings flagged for that item type. Each item starts checked when the DTO's existing mandatory
 * list contains its value. Every item's PropertyChanged is hooked so that checking or unchecking
 * an item recomputes the four count captions, and SetCheckState checks or clears a whole list at
 * once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Project.Edit
{
    /// <summary>
    /// Defines mandatory fields for each of inventory items.
    /// </summary>
    internal class ProjectEditMandatoryFieldsViewModel : ViewModelBase, IChild<ProjectEditViewModel>
    {
        #region Private fields

        /// <summary>
        /// Each entry is both the value that Save stores and the source of its localization key.
        /// StemDiam and CrownDiam entries may carry a numeric suffix, which GetListBoxItems splits
        /// off for the label.
        /// </summary>
        private const string TREE_ITEMS = "Tag,Height,StemDiam1,StemDiam2,StemDiam3,CrownBase,CrownDiam,CrownDiam1,CrownDiam2,CrownDiam3,CrownDiam4,AgeClass,InspectionCycle,Age,Bark,BarkThickness,CrownLevel,CrownSector,CrownShape,EcoValue,FellingDate,Owner,PlantingYear,ProtectionStatus,RootSystem,SafetyExpectation,StemHeight,TrafficFrequency,Compaction,SurfaceSealing,TreeSite,MoneyValue,StemCount,Branches,BudQuantity,Location,SecondaryCrownGrowth,Codominants,CodominantsDescription,Deadwood,ReducedStability,Vitality,DamageDegree,TotalResult,Longevity,Vigor,StemFlux,StemGrowth,StemSprecles,AbioticDamage,AmenityValue,BioticDamage,Defoliation,Habitat,HabitatValue,HealthHazard,HistoricalValue,Neighborhood,ShootGrowth,ShootLength,ShootPattern,TreeAssociate";
        private const string TREEGROUP_ITEMS = "Tag,Height,InspectionCycle,Age,EcoValue,FellingDate,GroupCanopyCoverage,GroupLength,GroupWidth,GroupType,Location,PlantingYear,SafetyExpectation,TotalResult,MoneyValue,Vigor,AmenityValue,Habitat,HabitatValue";
        private const string SHRUB_ITEMS = "Tag,Height,Age,EcoValue,FellingDate,GroupCanopyCoverage,InspectionCycle,PlantingYear,ShrubHeightClass,ShrubType,Vigor,TotalResult,MoneyValue,AmenityValue,Habitat,HabitatValue,ShrubDamage";
        private const string SHRUBGROUP_ITEMS = "Tag,Height,Age,EcoValue,FellingDate,GroupCanopyCoverage,GroupLength,GroupWidth,GroupType,InspectionCycle,Location,PlantingYear,TotalResult,MoneyValue,Vigor,AmenityValue,Habitat,HabitatValue";

        private ProjectEditViewModel _Parent;
        /// <summary>
        /// These start as empty lists, so SetCounts and Save never meet null, even though InitItems
        /// replaces them in the constructor.
        /// </summary>
        private List<ListBoxTextItem<string>> _TreeItems = new List<ListBoxTextItem<string>>();
        private List<ListBoxTextItem<string>> _TreeGroupItems = new List<ListBoxTextItem<string>>();
        private List<ListBoxTextItem<string>> _ShrubItems = new List<ListBoxTextItem<string>>();
        private List<ListBoxTextItem<string>> _ShrubGroupItems = new List<ListBoxTextItem<string>>();
        /// <summary>
        /// These hold the count captions: null when nothing is checked, otherwise the count in
        /// parentheses.
        /// </summary>
        private string _TreeCount;
        private string _TreeGroupCount;
        private string _ShrubCount;
        private string _ShrubGroupCount;

        #endregion

        #region Constructor

        public ProjectEditMandatoryFieldsViewModel(ProjectEditViewModel parent, IDatabase database) : base(database)
        {
            Parent = parent;
            // InitItems reads Parent.ProjectDto, so Parent must be set first.
            InitItems();

        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets project edit view model, which is the parent of this view model.
        /// </summary>
        public ProjectEditViewModel Parent
        {
            get { return _Parent; }
            private set
            {
                if (Equals(_Parent, value))
                    return;

                _Parent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }

        /// <summary>
        /// Gets or sets mandatory items for tree.
        /// </summary>
        public List<ListBoxTextItem<string>> TreeItems
        {
            get { return _TreeItems; }
            // This setter raises change notification but does not hook the new items to
            // ItemPropertyChanged, so counts only follow items built by GetListBoxItems. The same
            // holds for the other three lists.
            set
            {
                if (Equals(TreeItems, value))
                    return;

                _TreeItems = value;
                OnPropertyChanged(nameof(TreeItems));
            }
        }

        /// <summary>
        /// Gets or sets mandatory items for tree group.
        /// </summary>
        public List<ListBoxTextItem<string>> TreeGroupItems
        {
            get { return _TreeGroupItems; }
            set
            {
                if (Equals(TreeGroupItems, value))
                    return;

                _TreeGroupItems = value;
                OnPropertyChanged(nameof(TreeGroupItems));
            }
        }

        /// <summary>
        /// Gets or sets mandatory items for shrub.
        /// </summary>
        public List<ListBoxTextItem<string>> ShrubItems
        {
            get { return _ShrubItems; }
            set
            {
                if (Equals(ShrubItems, value))
                    return;

                _ShrubItems = value;
                OnPropertyChanged(nameof(ShrubItems));
            }
        }

        /// <summary>
        /// Gets or sets mandatory items for shrub group.
        /// </summary>
        public List<ListBoxTextItem<string>> ShrubGroupItems
        {
            get { return _ShrubGroupItems; }
            set
            {
                if (Equals(ShrubGroupItems, value))
                    return;

                _ShrubGroupItems = value;
                OnPropertyChanged(nameof(ShrubGroupItems));
            }
        }

        /// <summary>
        /// Gets or sets number of mandatory items for tree.
        /// </summary>
        public string TreeCount
        {
            get { return _TreeCount; }
            set
            {
                if (string.Equals(_TreeCount, value, StringComparison.Ordinal))
                    return;

                _TreeCount = value;
                OnPropertyChanged(nameof(TreeCount));
            }
        }

        /// <summary>
        /// Gets or sets number of mandatory items for tree group.
        /// </summary>
        public string TreeGroupCount
        {
            get { return _TreeGroupCount; }
            set
            {
                if (string.Equals(_TreeGroupCount, value, StringComparison.Ordinal))
                    return;

                _TreeGroupCount = value;
                OnPropertyChanged(nameof(TreeGroupCount));
            }
        }

        /// <summary>
        /// Gets or sets number of mandatory items for shrub.
        /// </summary>
        public string ShrubCount
        {
            get { return _ShrubCount; }
            set
            {
                if (string.Equals(_ShrubCount, value, StringComparison.Ordinal))
                    return;

                _ShrubCount = value;
                OnPropertyChanged(nameof(ShrubCount));
            }
        }

        /// <summary>
        /// Gets or sets number of mandatory items for shrub group.
        /// </summary>
        public string ShrubGroupCount
        {
            get { return _ShrubGroupCount; }
            set
            {
                if (string.Equals(_ShrubGroupCount, value, StringComparison.Ordinal))
                    return;

                _ShrubGroupCount = value;
                OnPropertyChanged(nameof(ShrubGroupCount));
            }
        }

        #endregion

        #region Methods

        public void Save()
        {
            // Only checked items are kept, in display order (sorted by Text). Each is stored as
            // its Value key, such as "StemDiam2" or "UDF" followed by a Guid.
            Parent.ProjectDto.TreeMandatoryItems = TreeItems
                .Where(x => x.IsChecked)
                .Select(x => x.Value)
                .ToList();

            Parent.ProjectDto.TreeGroupMandatoryItems = TreeGroupItems
                .Where(x => x.IsChecked)
                .Select(x => x.Value)
                .ToList();

            Parent.ProjectDto.ShrubMandatoryItems = ShrubItems
                .Where(x => x.IsChecked)
                .Select(x => x.Value)
                .ToList();

            Parent.ProjectDto.ShrubGroupMandatoryItems = ShrubGroupItems
                .Where(x => x.IsChecked)
                .Select(x => x.Value)
                .ToList();
        }

        /// <summary>
        /// The type picks the list to change. Any other enum value leaves toCheck null, and nothing
        /// happens.
        /// </summary>
        public void SetCheckState(InventoryItemTypes type, bool state)
        {
            List<ListBoxTextItem<string>> toCheck = null;
            switch (type)
            {
                case InventoryItemTypes.Tree:
                    toCheck = TreeItems;
                    break;
                case InventoryItemTypes.TreeGroup:
                    toCheck = TreeGroupItems;
                    break;
                case InventoryItemTypes.Shrub:
                    toCheck = ShrubItems;
                    break;
                case InventoryItemTypes.ShrubGroup:
                    toCheck = ShrubGroupItems;
                    break;
            }

            if (toCheck != null)
            {
                // Items from GetListBoxItems are hooked to ItemPropertyChanged, so each IsChecked
                // change that raises PropertyChanged runs a full SetCounts, up to once per item.
                toCheck.ForEach(x => x.IsChecked = state);
            }
        }

        private void InitItems()
        {
            // Udf settings are filtered by their ForTree, ForTreeGroup, ForShrub or ForShrubGroup
            // flag. The two group lists pass isGroup true so that their Height entry uses the
            // AvgHeight label key.
            TreeItems = GetListBoxItems(TREE_ITEMS,
                                        Parent.ProjectDto.ModelObject.ProjectSettings.UdfSettings.Where(x => x.ForTree)
                                            .ToList(), Parent.ProjectDto.TreeMandatoryItems);
            TreeGroupItems = GetListBoxItems(TREEGROUP_ITEMS,
                                             Parent.ProjectDto.ModelObject.ProjectSettings.UdfSettings
                                                 .Where(x => x.ForTreeGroup)
                                                 .ToList(), Parent.ProjectDto.TreeGroupMandatoryItems, true);
            ShrubItems = GetListBoxItems(SHRUB_ITEMS,
                                         Parent.ProjectDto.ModelObject.ProjectSettings.UdfSettings.Where(x => x.ForShrub)
                                             .ToList(), Parent.ProjectDto.ShrubMandatoryItems);
            ShrubGroupItems = GetListBoxItems(SHRUBGROUP_ITEMS,
                                              Parent.ProjectDto.ModelObject.ProjectSettings.UdfSettings
                                                  .Where(x => x.ForShrubGroup)
                                                  .ToList(), Parent.ProjectDto.ShrubGroupMandatoryItems, true);
            // Counts must be computed here once. Initial check states are set in the item
            // initializers before the handler is attached, so no change event fires for them.
            SetCounts();
        }

        /// <summary>
        /// Builds items from the fixed keys followed by the udfs, then sorts them all by display
        /// text, so udf entries end up mixed among the basic fields.
        /// </summary>
        private List<ListBoxTextItem<string>> GetListBoxItems(string items, List<ProjectUdfSettings> udfs, List<string> selectedItems, bool isGroup = false)
        {
            List<ListBoxTextItem<string>> ret = new List<ListBoxTextItem<string>>();

            // Localized basic items
            foreach (string item in items.Split(','))
            {
                string key = item;
                string numberSuffix = string.Empty;
                // For "StemDiam2", numberSuffix becomes "2" and key becomes "StemDiamOrCirc",
                // while Value stays "StemDiam2".
                if (key.StartsWith("StemDiam"))
                {
                    numberSuffix = key.Replace("StemDiam", "");
                    key = "StemDiamOrCirc";
                }
                else if (key.StartsWith("CrownDiam"))
                {
                    // A plain "CrownDiam" gives an empty suffix and "CrownDiam3" gives "3"; both
                    // use the CrownDiam key.
                    numberSuffix = key.Replace("CrownDiam", "");
                    key = "CrownDiam";
                }
                else if (key == "Height" && isGroup)
                {
                    // Group lists label height with the AvgHeight key, but the stored value stays
                    // "Height", so it matches saved mandatory lists.
                    key = "AvgHeight";
                }
                ret.Add(new ListBoxTextItem<string>
                            {
                                Value = item,
                                Text =  LocalizationHelper.GetLocalized(key, numberSuffix),
                                IsChecked = selectedItems.Contains(item)
                            });
            }

            // Defined udfs
            foreach (var udf in udfs)
            {
                // A udf's value is "UDF" followed by its Guid's default string form. This same
                // string is matched against the saved mandatory list, so its format must not
                // change.
                string item = "UDF" + udf.Guid;
                ret.Add(new ListBoxTextItem<string>()
                            {
                                Value = item,
                                Text = "UDF - " + udf.Name,
                                IsChecked = selectedItems.Contains(item)
                            });
            }

            // Handlers are attached before sorting. OrderBy keeps the same item objects, so the
            // returned items are the hooked ones.
            ret.ForEach(x => x.PropertyChanged += ItemPropertyChanged);
            // OrderBy on strings uses the default comparer, which compares by the current culture.
            return ret.OrderBy(x => x.Text).ToList();
        }

        private void SetCounts()
        {
            // For example, 3 checked tree items give "(3)", and zero checked items give null
            // rather than "(0)".
            int treeCount = TreeItems.Where(x => x.IsChecked).Count();
            TreeCount = treeCount > 0 ? "(" + treeCount + ")" : null;

            int treeGroupCount = TreeGroupItems.Where(x => x.IsChecked).Count();
            TreeGroupCount = treeGroupCount > 0 ? "(" + treeGroupCount + ")" : null;

            int shrubCount = ShrubItems.Where(x => x.IsChecked).Count();
            ShrubCount = shrubCount > 0 ? "(" + shrubCount + ")" : null;

            int shrubGroupCount = ShrubGroupItems.Where(x => x.IsChecked).Count();
            ShrubGroupCount = shrubGroupCount > 0 ? "(" + shrubGroupCount + ")" : null;
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsChecked changes trigger a recount; any other property change is ignored.
            if (e.PropertyName == nameof(ListBoxTextItem<string>.IsChecked))
            {
                SetCounts();
            }
        }

        #endregion
    }
}
