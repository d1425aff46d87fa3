/*
 * Builds, in one static pass over a project, the ordered column groups an editable inventory grid
 * shows. The groups are project fields, per-level name and comment columns, item measurements,
 * ratings and lookup drop-downs, one drop-down per user-defined field, then tree-work, pathogen
 * and group-species columns. GetColumnGroups reads lookup tables and settings from the project.
 * When a TableViewModel is passed, it first stores per-item-type species and technology lists in
 * that view model's private fields, then builds the species and technology columns whose
 * item-source selectors are handed that same view model. The method keeps no state of its own
 * between calls. Passing null for vm still yields full column definitions, but with no validation
 * functions and no stored lists.
 */
using Caliburn.Micro;
using ExtendedXmlSerializer;
using iSiMAN5.App;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Syncfusion;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    internal partial class TableViewModel : InventoryItemViewBase, IViewAware
    {
        /// <summary>
        /// Returns six groups in a fixed order: Project, Levels, InventoryItem, TreeWork, Pathogen,
        /// GroupPlantSpecies. project must not be null, because its LevelSettings, UdfSettings,
        /// lookup tables and ModelObject.ProjectSettings are all read without checks. vm may be
        /// null. In that case the private list fields are left untouched, the Number and Tag
        /// validators are null, and the selectors are constructed with null. Each call creates new
        /// column objects and new lists, so two calls never share column instances. Lookup tables
        /// are fetched again for each column that needs them, rather than cached in locals, except
        /// for species and technologies.
        /// </summary>
        public static IList<TableColumnGroup> GetColumnGroups(ProjectDto project, TableViewModel vm)
        {
            // Groups are appended in the order the blocks below run, and that order is the order
            // of the returned list. Moving a block changes the group order seen by the caller.
            var groups = new List<TableColumnGroup>();

            // project
            {
                // All project columns are read-only (AllowEditing = false). Every row shows the
                // same project's values, so an edit here would not belong to any single inventory
                // item. The group title is localized with the key GroupProject.
                var group = new TableColumnGroup("Project", setTitle: true, titleKey: "GroupProject");
                // Where a title key is given, it differs from the value name: Name is titled
                // Project, Code ProjectCode, and so on. State and County use their own names.
                _ = group.AddItem(new TableColumn(columnName: "Name", TableColumn.Tables.Project, setTitle: true, titleKey: "Project") { AllowEditing = false });
                _ = group.AddItem(new TableColumn(columnName: "Code", TableColumn.Tables.Project, setTitle: true, titleKey: "ProjectCode") { AllowEditing = false });
                _ = group.AddItem(new TableColumn(columnName: "Description", TableColumn.Tables.Project, setTitle: true, titleKey: "ProjectDescription") { AllowEditing = false });
                // Elevation is the only project column typed as Int. The other project columns set
                // no ColumnType, so they keep whatever default TableColumn gives them.
                _ = group.AddItem(new TableColumn(columnName: "Elevation", TableColumn.Tables.Project, setTitle: true) { ColumnType = TableColumn.ColumnTypes.Int, AllowEditing = false });
                _ = group.AddItem(new TableColumn(columnName: "Comments", TableColumn.Tables.Project, setTitle: true, titleKey: "ProjectComments") { AllowEditing = false });
                _ = group.AddItem(new TableColumn(columnName: "State", TableColumn.Tables.Project, setTitle: true) { AllowEditing = false });
                _ = group.AddItem(new TableColumn(columnName: "County", TableColumn.Tables.Project, setTitle: true) { AllowEditing = false });

                groups.Add(group);
            }

            // project level
            {
                // Unlike the other groups, this one has no fixed columns: it gets exactly two
                // columns per entry in project.LevelSettings. A project with no level settings
                // yields an empty Levels group, which is still added to the result.
                var group = new TableColumnGroup("Levels", setTitle: true, titleKey: "GroupLevels");

                // The foreach variable is scoped to each iteration, so every SortComparer lambda
                // below captures its own levelSettings. Each column therefore sorts by its own
                // level, not by the last one in the list.
                foreach (var levelSettings in project.LevelSettings)
                {
                    // The Name column binds through an indexer path, Levels[<guid>].Name, and
                    // sorts by the same dictionary key. Both the interpolated path and
                    // Guid.ToString() format the Guid the same way, so binding and sorting hit the
                    // same entry. The column title is the level's own name, not a localized
                    // string. It is enabled, 150 wide, read-only, keeps a reference to its
                    // LevelSettings, and sets UseBinding.
                    _ = group.AddItem(new TableColumn(columnName: $"Name_{levelSettings.Guid}", TableColumn.Tables.Level, setTitle: false)
                    {
                        IsEnabled = true,
                        Title = levelSettings.Name,
                        ValueName = $"Levels[{levelSettings.Guid}].Name",
                        SortComparer = new NaturalComparer<InventoryItemTableDto>(x => x.Levels[levelSettings.Guid.ToString()].Name),
                        Width = 150,
                        AllowEditing = false,
                        LevelSettings = levelSettings,
                        UseBinding = true,
                    });

                    // The Comments column for the same level binds to Levels[<guid>].Comments. Its
                    // title comes from Localize with the key TableLevelComments and the level name
                    // as an extra argument, so two levels get distinct titles. Like the name
                    // column, it is read-only, not configurable, and sorted with a natural
                    // comparer on the level's comment text.
                    _ = group.AddItem(new TableColumn(columnName: $"Comments_{levelSettings.Guid}", TableColumn.Tables.Level, setTitle: false)
                    {
                        ValueName = $"Levels[{levelSettings.Guid}].Comments",
                        SortComparer = new NaturalComparer<InventoryItemTableDto>(x => x.Levels[levelSettings.Guid.ToString()].Comments),
                        AllowEditing = false,
                        LevelSettings = levelSettings,
                        UseBinding = true,
                    }.Localize(vm: "TableLevelComments", "Title", levelSettings.Name));
                }

                // The group is added after the loop, so all level columns sit in one group, in
                // LevelSettings order with name before comments for each level.
                groups.Add(group);
            }

            // drop downs
            var treeTypes = new List<ListBoxTextItem<InventoryItemTypes>>();
            {
                // The item-type choices pair each InventoryItemTypes value with a localized Text.
                // The Type column below uses Text for display and Value for the stored value. Only
                // these four enum members are offered.
                treeTypes.Add(new ListBoxTextItem<InventoryItemTypes>() { Value = InventoryItemTypes.Tree }.Localize(vm: "Tree", viewModelProperty: "Text"));
                treeTypes.Add(new ListBoxTextItem<InventoryItemTypes>() { Value = InventoryItemTypes.TreeGroup }.Localize(vm: "TreeGroup", viewModelProperty: "Text"));
                treeTypes.Add(new ListBoxTextItem<InventoryItemTypes>() { Value = InventoryItemTypes.Shrub }.Localize(vm: "Shrub", viewModelProperty: "Text"));
                treeTypes.Add(new ListBoxTextItem<InventoryItemTypes>() { Value = InventoryItemTypes.ShrubGroup }.Localize(vm: "ShrubGroup", viewModelProperty: "Text"));
            }

            // The rating choices are built from the project's evaluate-button labels. Each Value
            // equals the number in its label setting's name: 0, 2, 3, 4 and 5, so the list has
            // five entries. The same list is reused, unchanged, for every damage rating column and
            // as input to every rating built with descriptions.
            var evaluateTypes = new List<ListBoxTextItem<int>>
            {
                new ListBoxTextItem<int> { Value = 0, Text = project.ModelObject.ProjectSettings.EvaluateButton0Label },
                new ListBoxTextItem<int> { Value = 2, Text = project.ModelObject.ProjectSettings.EvaluateButton2Label },
                new ListBoxTextItem<int> { Value = 3, Text = project.ModelObject.ProjectSettings.EvaluateButton3Label },
                new ListBoxTextItem<int> { Value = 4, Text = project.ModelObject.ProjectSettings.EvaluateButton4Label },
                new ListBoxTextItem<int> { Value = 5, Text = project.ModelObject.ProjectSettings.EvaluateButton5Label },
            };

            // Species are sorted once by DisplayText with the shared _comparer, and every list
            // below is filtered from this sorted list. Where keeps order, so each per-type list is
            // also sorted. A species flagged for several types appears in several lists. A species
            // with no flag set appears only in allSpecies, which is still the DropDownItems of
            // every species column.
            List<PlantSpeciesDto> allSpecies = project.GetLookuptableData<PlantSpeciesDto>().OrderBy(x => x.DisplayText, _comparer).ToList();
            List<PlantSpeciesDto> treePlantSpecies = allSpecies.Where(x => x.ForTree).ToList();
            List<PlantSpeciesDto> treeGroupPlantSpecies = allSpecies.Where(x => x.ForTreeGroup).ToList();
            List<PlantSpeciesDto> shrubPlantSpecies = allSpecies.Where(x => x.ForShrub).ToList();
            List<PlantSpeciesDto> shrubGroupPlantSpecies = allSpecies.Where(x => x.ForShrubGroup).ToList();

            // The four filtered lists replace the view model's fields by reference, so the fields
            // and the lists built here are the same objects. This assignment runs before any
            // column is created, so by the time the PlantSpeciesItemsSourceSelector instances are
            // constructed with vm, its fields already hold lists from this project's lookup data.
            if (vm != null)
            {
                vm._treeSpecies = treePlantSpecies;
                vm._treeGroupSpecies = treeGroupPlantSpecies;
                vm._shrubSpecies = shrubPlantSpecies;
                vm._shrubGroupSpecies = shrubGroupPlantSpecies;
            }

            // Technologies are not sorted, unlike species: they keep the order GetLookuptableData
            // returns. The per-type lists filter on the same four flags the species use and, like
            // them, may overlap or leave a technology out of every type list.
            var allTechnologies = project.GetLookuptableData<TechnologyDto>().ToList();
            List<TechnologyDto> treeTechnologies = allTechnologies.Where(x => x.ForTree).ToList();
            List<TechnologyDto> treeGroupTechnologies = allTechnologies.Where(x => x.ForTreeGroup).ToList();
            List<TechnologyDto> shrubTechnologies = allTechnologies.Where(x => x.ForShrub).ToList();
            List<TechnologyDto> shrubGroupTechnologies = allTechnologies.Where(x => x.ForShrubGroup).ToList();

            // As with species, the technology fields are set before the TreeWork group creates its
            // TechnologyItemsSourceSelector instances with the same vm. With a null vm, these
            // lists are built but reach nothing outside this method.
            if (vm != null)
            {
                vm._treeTechnologies = treeTechnologies;
                vm._treeGroupTechnologies = treeGroupTechnologies;
                vm._shrubTechnologies = shrubTechnologies;
                vm._shrubGroupTechnologies = shrubGroupTechnologies;
            }

            // inventory item
            {
                // This is the largest group: identity columns, measurements, dates, GPS values,
                // ratings, Boolean damage flags, lookup drop-downs and then one column per
                // user-defined field. All its fixed columns use TableColumn.Tables.InventoryItem.
                var group = new TableColumnGroup("InventoryItem", setTitle: true, titleKey: "GroupInventoryItem");
                // The Guid and LevelGuid columns are fixed (not configurable), always part of the
                // result, and read-only.
                _ = group.AddItem(new TableColumn(columnName: "Guid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: null) { IsConfigurable = false, IsAlwaysInResult = true, AllowEditing = false });
                _ = group.AddItem(new TableColumn(columnName: "LevelGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: null) { IsConfigurable = false, IsAlwaysInResult = true, AllowEditing = false });
                // Number is titled with the key Nr. It is an Int column but
                // left-aligned. It is required, in the result by default, and one of the two
                // default-sort columns. Its validator comes from vm?.ValidateNumber, so with a
                // null vm the column is still required but has no validation function.
                _ = group.AddItem(new TableColumn(columnName: "Number", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "Nr")
                {
                    IsAlwaysInResult = true,
                    IsEnabled = true,
                    DefaultSorting = true,
                    ColumnType = TableColumn.ColumnTypes.Int,
                    TextAlignment = TextAlignment.Left,
                    Width = 80,
                    IsRequired = true,
                    ValidationFunction = vm == null ? null : vm.ValidateNumber,
                });

                // Tag sorts with a natural comparer on the Tag string and is the second
                // default-sort column after Number. Its validator follows the same null rule as
                // Number: no vm means no ValidationFunction.
                _ = group.AddItem(new TableColumn(columnName: "Tag", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    IsEnabled = true,
                    SortComparer = new NaturalComparer<InventoryItemTableDto>(x => x.Tag),
                    DefaultSorting = true,
                    Width = 80,
                    ValidationFunction = vm == null ? null : vm.ValidateTag,
                });

                // The Type column shows the localized item-type names through Text and stores
                // Value. It is read-only and always in the result, so the type of an existing row
                // cannot be changed from the grid.
                _ = group.AddItem(new TableColumn(columnName: "Type", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "InventoryItemType")
                {
                    IsEnabled = true,
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = treeTypes,
                    DropDownDisplayMemberPath = "Text",
                    DropDownValueMemberPath = "Value",
                    IsAlwaysInResult = true,
                    Width = 100,
                    AllowEditing = false,
                });

                // This is the main species column: enabled, required, 200 wide, showing
                // DisplayText and storing Guid. DropDownItems is the full sorted list, while
                // DropDownItemsSourceSelector is a separate selector instance built with vm. The
                // same pattern is repeated for each species and technology column below.
                _ = group.AddItem(new TableColumn(columnName: "PlantSpeciesGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "PlantSpecies")
                {
                    IsEnabled = true,
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = allSpecies,
                    DropDownItemsSourceSelector = new PlantSpeciesItemsSourceSelector(vm),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                    Width = 200,
                    IsRequired = true,
                });
                // This column shares the value name PlantSpeciesGuid with the one above, so both
                // edit the same stored Guid. The explicit Id and the database column name
                // PlantSpeciesBotanical (title key) keep it distinct, and it shows BotanicalName. It is
                // required too, but it is not marked IsEnabled.
                _ = group.AddItem(new TableColumn(columnName: "PlantSpeciesGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "PlantSpeciesBotanical")
                {
                    Id = $"{TableColumn.Tables.InventoryItem}_PlantSpeciesGuidBotanicalName",
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = allSpecies,
                    DropDownItemsSourceSelector = new PlantSpeciesItemsSourceSelector(vm),
                    DropDownDisplayMemberPath = "BotanicalName",
                    DropDownValueMemberPath = "Guid",
                    IsRequired = true,
                });
                // This is the third view of the same PlantSpeciesGuid value, showing
                // LocalizedName. Its Id and title key PlantSpeciesLocalized separate it
                // from the other two species columns. Changing the value in any one of the three
                // changes the value shown by all three.
                _ = group.AddItem(new TableColumn(columnName: "PlantSpeciesGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "PlantSpeciesLocalized")
                {
                    Id = $"{TableColumn.Tables.InventoryItem}_PlantSpeciesGuidLocalizedName",
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = allSpecies,
                    DropDownItemsSourceSelector = new PlantSpeciesItemsSourceSelector(vm),
                    DropDownDisplayMemberPath = "LocalizedName",
                    DropDownValueMemberPath = "Guid",
                    IsRequired = true,
                });
                // Height is the only enabled measurement besides StemDiam1, both 80 wide. The
                // other Decimal measurement columns below set neither IsEnabled nor Width.
                _ = group.AddItem(new TableColumn(columnName: "Height", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    IsEnabled = true,
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                    Width = 80,
                });
                _ = group.AddItem(new TableColumn(columnName: "CrownBase", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                });

                // The three stem-diameter columns get no title from the constructor. Their titles come from the
                // StemDiam key with "1", "2" or "3" as the extra argument, so one resource string
                // yields three titles.
                _ = group.AddItem(new TableColumn(columnName: "StemDiam1", TableColumn.Tables.InventoryItem, setTitle: false)
                {
                    IsEnabled = true,
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                    Width = 80,
                }.Localize(vm: "StemDiam", viewModelProperty: "Title", "1"));

                _ = group.AddItem(new TableColumn(columnName: "StemDiam2", TableColumn.Tables.InventoryItem, setTitle: false)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                }.Localize(vm: "StemDiam", viewModelProperty: "Title", "2"));

                _ = group.AddItem(new TableColumn(columnName: "StemDiam3", TableColumn.Tables.InventoryItem, setTitle: false)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                }.Localize(vm: "StemDiam", viewModelProperty: "Title", "3"));

                // The circumference column is keyed StemCirc1, but its ValueName and
                // DatabaseColumnName both point at StemDiam1, and only DisplayName keeps
                // StemCirc1. It therefore reads and writes the same stored value as the first
                // diameter column, under a different title, and is typed Int rather than Decimal.
                // The same pairing holds for StemCirc2 and StemCirc3.
                _ = group.AddItem(new TableColumn(columnName: "StemCirc1", TableColumn.Tables.InventoryItem, setTitle: false)
                {
                    ColumnType = TableColumn.ColumnTypes.Int,
                    DatabaseColumnName = "StemDiam1",
                    ValueName = "StemDiam1",
                    DisplayName = "StemCirc1",
                }.Localize(vm: "StemCircumference", viewModelProperty: "Title", "1"));

                _ = group.AddItem(new TableColumn(columnName: "StemCirc2", TableColumn.Tables.InventoryItem, setTitle: false)
                {
                    ColumnType = TableColumn.ColumnTypes.Int,
                    DatabaseColumnName = "StemDiam2",
                    ValueName = "StemDiam2",
                    DisplayName = "StemCirc2",
                }.Localize(vm: "StemCircumference", viewModelProperty: "Title", "2"));

                _ = group.AddItem(new TableColumn(columnName: "StemCirc3", TableColumn.Tables.InventoryItem, setTitle: false)
                {
                    ColumnType = TableColumn.ColumnTypes.Int,
                    DatabaseColumnName = "StemDiam3",
                    ValueName = "StemDiam3",
                    DisplayName = "StemCirc3",
                }.Localize(vm: "StemCircumference", viewModelProperty: "Title", "3"));

                // The single CrownDiam column uses the same localization key as the numbered ones,
                // with an empty extra argument. The four numbered crown-diameter columns that
                // follow pass "1" to "4".
                _ = group.AddItem(new TableColumn(columnName: "CrownDiam", TableColumn.Tables.InventoryItem, setTitle: false)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                }.Localize(vm: "CrownDiam", viewModelProperty: "Title", ""));

                _ = group.AddItem(new TableColumn(columnName: "CrownDiam1", TableColumn.Tables.InventoryItem, setTitle: false)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                }.Localize(vm: "CrownDiam", viewModelProperty: "Title", "1"));

                _ = group.AddItem(new TableColumn(columnName: "CrownDiam2", TableColumn.Tables.InventoryItem, setTitle: false)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                }.Localize(vm: "CrownDiam", viewModelProperty: "Title", "2"));

                _ = group.AddItem(new TableColumn(columnName: "CrownDiam3", TableColumn.Tables.InventoryItem, setTitle: false)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                }.Localize(vm: "CrownDiam", viewModelProperty: "Title", "3"));

                _ = group.AddItem(new TableColumn(columnName: "CrownDiam4", TableColumn.Tables.InventoryItem, setTitle: false)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                }.Localize(vm: "CrownDiam", viewModelProperty: "Title", "4"));

                _ = group.AddItem(new TableColumn(columnName: "Age", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Int,
                });

                _ = group.AddItem(new TableColumn(columnName: "BarkThickness", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                });

                _ = group.AddItem(new TableColumn(columnName: "Cabling", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Bool,
                });

                // Comments sets no ColumnType, so it takes the TableColumn default. That makes it
                // the only plain free-text field in this group before the lookup drop-downs.
                _ = group.AddItem(new TableColumn(columnName: "Comments", TableColumn.Tables.InventoryItem, setTitle: true));

                // Both inspection dates are DateTime and read-only in the grid, as are
                // FirstInspector and the GPS values below. Only their display and sorting are
                // defined here.
                _ = group.AddItem(new TableColumn(columnName: "InspectionDate", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.DateTime,
                    AllowEditing = false,
                });

                _ = group.AddItem(new TableColumn(columnName: "FirstInspectionDate", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.DateTime,
                    AllowEditing = false,
                });

                _ = group.AddItem(new TableColumn(columnName: "PlantingYear", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Int,
                });

                // FellingDate sets no ColumnType but sorts with a natural comparer on its value.
                // It is ordered the same way as the text columns rather than as a DateTime like
                // the inspection dates.
                _ = group.AddItem(new TableColumn(columnName: "FellingDate", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    SortComparer = new NaturalComparer<InventoryItemTableDto>(x => x.FellingDate),
                });

                // Inspector is editable and naturally sorted. FirstInspector next to it sorts the
                // same way but is read-only.
                _ = group.AddItem(new TableColumn(columnName: "Inspector", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    SortComparer = new NaturalComparer<InventoryItemTableDto>(x => x.Inspector)
                });
                _ = group.AddItem(new TableColumn(columnName: "FirstInspector", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    SortComparer = new NaturalComparer<InventoryItemTableDto>(x => x.FirstInspector),
                    AllowEditing = false,
                });

                // The three GPS columns are Decimal, read-only, and shown with 6 decimal digits.
                _ = group.AddItem(new TableColumn(columnName: "GpsHeight", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                    AllowEditing = false,
                    NumberDecimalDigits = 6,
                });

                _ = group.AddItem(new TableColumn(columnName: "GpsLatitude", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                    AllowEditing = false,
                    NumberDecimalDigits = 6,
                });

                _ = group.AddItem(new TableColumn(columnName: "GpsLongitude", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                    AllowEditing = false,
                    NumberDecimalDigits = 6,
                });

                // GroupGeometry is read-only and, through the initializer, not configurable. Only
                // its visibility follows the group setting.
                _ = group.AddItem(new TableColumn(columnName: "GroupGeometry", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    AllowEditing = false,
                    IsConfigurable = false,
                });

                // These ratings get choices from GetRatingValuesWithDescription, combining the
                // evaluateTypes list with each rating's own lookup table. The last argument is the
                // update field each column is tagged with: the main ratings are tagged
                // TotalResult. Adding a rating here means picking both its lookup type and this
                // tag.
                _ = group.AddItem(GetRatingColumn("Codominants", GetRatingValuesWithDescription<CodominantsDto>(evaluateTypes, project.GetLookuptableData<CodominantsDto>()), TableColumn.RatingUpdateFields.TotalResult));
                _ = group.AddItem(GetRatingColumn("DamageDegree", GetRatingValuesWithDescription<DamageDegreeDto>(evaluateTypes, project.GetLookuptableData<DamageDegreeDto>()), TableColumn.RatingUpdateFields.TotalResult));
                _ = group.AddItem(GetRatingColumn("Deadwood", GetRatingValuesWithDescription<DeadwoodDto>(evaluateTypes, project.GetLookuptableData<DeadwoodDto>()), TableColumn.RatingUpdateFields.TotalResult));
                // EcoValue and TotalResult are the two main ratings tagged
                // RatingUpdateFields.None. TotalResult itself is the target named by the other
                // main ratings' tags.
                _ = group.AddItem(GetRatingColumn("EcoValue", GetRatingValuesWithDescription<EcoValueDto>(evaluateTypes, project.GetLookuptableData<EcoValueDto>()), TableColumn.RatingUpdateFields.None));
                _ = group.AddItem(GetRatingColumn("ReducedStability", GetRatingValuesWithDescription<ReducedStabilityDto>(evaluateTypes, project.GetLookuptableData<ReducedStabilityDto>()), TableColumn.RatingUpdateFields.TotalResult));
                _ = group.AddItem(GetRatingColumn("TotalResult", GetRatingValuesWithDescription<TotalResultDto>(evaluateTypes, project.GetLookuptableData<TotalResultDto>()), TableColumn.RatingUpdateFields.None));
                _ = group.AddItem(GetRatingColumn("Vigor", GetRatingValuesWithDescription<VigorDto>(evaluateTypes, project.GetLookuptableData<VigorDto>()), TableColumn.RatingUpdateFields.TotalResult));
                _ = group.AddItem(GetRatingColumn("Vitality", GetRatingValuesWithDescription<VitalityDto>(evaluateTypes, project.GetLookuptableData<VitalityDto>()), TableColumn.RatingUpdateFields.TotalResult));

                // The part ratings for crown, crown base, stem and root use the plain
                // evaluateTypes list without descriptions, and are all tagged DamageDegree.
                // DamageDegree is in turn tagged TotalResult, so the tags form a chain: part
                // rating, then DamageDegree, then TotalResult.
                _ = group.AddItem(GetRatingColumn("CrownBarkDamage", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("CrownCracks", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("CrownDecay", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("CrownGrowthDeficits", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("CrownWounds", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));

                // The crown-base set repeats the same five damage kinds as the crown set, with the
                // same choices and the DamageDegree tag.
                _ = group.AddItem(GetRatingColumn("CrownbaseBarkDamage", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("CrownbaseCracks", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("CrownbaseDecay", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("CrownbaseGrowthDeficits", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("CrownbaseWounds", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));

                // The stem set repeats the five damage kinds, with the same choices and the
                // DamageDegree tag.
                _ = group.AddItem(GetRatingColumn("StemBarkDamage", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("StemCracks", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("StemDecay", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("StemGrowthDeficits", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("StemWounds", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));

                // The root set repeats the five damage kinds, with the same choices and the
                // DamageDegree tag. This completes twenty part ratings in all.
                _ = group.AddItem(GetRatingColumn("RootBarkDamage", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("RootCracks", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("RootDecay", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("RootGrowthDeficits", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));
                _ = group.AddItem(GetRatingColumn("RootWounds", evaluateTypes, TableColumn.RatingUpdateFields.DamageDegree));

                // Four Boolean damage flags follow. They are plain check columns with no rating
                // tag, so they take no part in the rating chain above.
                _ = group.AddItem(new TableColumn(columnName: "DamageBranches", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Bool,
                });
                _ = group.AddItem(new TableColumn(columnName: "DamageFoliage", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Bool,
                });
                _ = group.AddItem(new TableColumn(columnName: "DamageScaffolds", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Bool,
                });
                _ = group.AddItem(new TableColumn(columnName: "DamageTwigs", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Bool,
                });

                // Canopy coverage, length and width are the Decimal measurements for groups. They
                // are configured the same way as the single-item measurements.
                _ = group.AddItem(new TableColumn(columnName: "GroupCanopyCoverage", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                });
                _ = group.AddItem(new TableColumn(columnName: "GroupLength", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                });
                _ = group.AddItem(new TableColumn(columnName: "GroupWidth", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                });

                _ = group.AddItem(new TableColumn(columnName: "MoneyValue", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                });
                _ = group.AddItem(new TableColumn(columnName: "PublicSafety", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Bool,
                });
                _ = group.AddItem(new TableColumn(columnName: "SecondaryCrownGrowth", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Bool,
                });
                _ = group.AddItem(new TableColumn(columnName: "StemCount", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Int,
                });
                _ = group.AddItem(new TableColumn(columnName: "StemHeight", TableColumn.Tables.InventoryItem, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                });

                // Each lookup drop-down follows one pattern. The value name is the stored Guid
                // field, the database column name drops the Guid suffix, the display shows
                // DisplayText and the value stores Guid. Items come straight from a new
                // GetLookuptableData call, unsorted. Unlike species, these columns have no
                // ItemsSourceSelector, so every row offers the whole table.
                _ = group.AddItem(new TableColumn(columnName: "AbioticDamageGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "AbioticDamage")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<AbioticDamageDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "AgeClassGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "AgeClass")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<AgeClassDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "AmenityValueGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "AmenityValue")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<AmenityValueDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "BarkGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "Bark")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<BarkDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "BioticDamageGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "BioticDamage")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<BioticDamageDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "BranchesGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "Branches")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<BranchesDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "BudQuantityGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "BudQuantity")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<BudQuantityDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "CodominantsDescriptionGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "CodominantsDescription")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<CodominantsDescriptionDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "CompactionGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "Compaction")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<CompactionDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "CrownLevelGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "CrownLevel")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<CrownLevelDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "CrownSectorGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "CrownSector")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<CrownSectorDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "CrownShapeGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "CrownShape")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<CrownShapeDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "DefoliationGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "Defoliation")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<DefoliationDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                // GroupType sits among the other lookups and follows the same Guid-and-DisplayText
                // pattern. It gets its own fresh copy of the lookup data.
                _ = group.AddItem(new TableColumn(columnName: "GroupTypeGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "GroupType")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<GroupTypeDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "HabitatGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "Habitat")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<HabitatDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "HabitatValueGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "HabitatValue")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<HabitatValueDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "HealthHazardGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "HealthHazard")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<HealthHazardDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "HistoricalValueGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "HistoricalValue")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<HistoricalValueDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "InspectionCycleGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "InspectionCycle")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<InspectionCycleDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "LocationGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "Location")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<LocationDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "LongevityGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "Longevity")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<LongevityDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "NeighborhoodGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "Neighborhood")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<NeighborhoodDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "OwnerGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "Owner")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<OwnerDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "ProtectionStatusGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "ProtectionStatus")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<ProtectionStatusDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "RootSystemGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "RootSystem")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<RootSystemDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "SafetyExpectationGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "SafetyExpectation")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<SafetyExpectationDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "ShootGrowthGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "ShootGrowth")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<ShootGrowthDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "ShootLengthGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "ShootLength")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<ShootLengthDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "ShootPatternGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "ShootPattern")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<ShootPatternDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "ShrubDamageGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "ShrubDamage")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<ShrubDamageDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                // The shrub-specific lookups, such as damage, height class and type, are offered
                // to every row. No selector filters them by item type.
                _ = group.AddItem(new TableColumn(columnName: "ShrubHeightClassGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "ShrubHeightClass")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<ShrubHeightClassDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "ShrubTypeGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "ShrubType")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<ShrubTypeDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "StemFluxGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "StemFlux")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<StemFluxDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "StemGrowthGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "StemGrowth")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<StemGrowthDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "StemSpreclesGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "StemSprecles")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<StemSpreclesDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "SurfaceSealingGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "SurfaceSealing")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<SurfaceSealingDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "TrafficFrequencyGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "TrafficFrequency")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<TrafficFrequencyDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "TreeAssociateGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "TreeAssociate")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<TreeAssociateDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                _ = group.AddItem(new TableColumn(columnName: "TreeSiteGuid", TableColumn.Tables.InventoryItem, setTitle: true, titleKey: "TreeSite")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<TreeSiteDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                // User-defined fields are sorted by Name with the shared _comparer before their
                // columns are created, so their order does not depend on the order of
                // project.UdfSettings. The loop variable is scoped to each iteration, so each sort
                // lambda captures its own udfSettings.
                foreach (ProjectUdfSettingsDto udfSettings in project.UdfSettings.OrderBy(x => x.Name, _comparer))
                {
                    // Each option is wrapped in a new UdfOptionItem holding only Value. The source
                    // option objects are never placed in the drop-down.
                    var options = udfSettings.UdfOptionsList.Select(x => new UdfOptionItem { Value = x.Value });
                    // The sorted collection orders options by Value with the same _comparer that
                    // sorts species and field names. Each field gets its own collection, which the
                    // add-if-missing callback below may change.
                    var sortedOptions = new CalroNia.Wpf.Collections.SortedObservableCollection<UdfOptionItem>(options, Comparer<UdfOptionItem>.Create((x, y) => _comparer.Compare(x.Value, y.Value)));

                    // The column binds to Udf[<guid>] and sorts on the same key. Both use the
                    // Guid's default string form, so they match. Both the display member and the
                    // value member are Value, so the stored value is the option text itself, not
                    // an id.
                    TableColumn column = new TableColumn(columnName: $"Value_{udfSettings.Guid}", TableColumn.Tables.Udf, setTitle: false) { Title = udfSettings.Name, ValueName = $"Udf[{udfSettings.Guid}]", SortComparer = new NaturalComparer<InventoryItemTableDto>(x => x.Udf[udfSettings.Guid.ToString()]), ProjectUdfSettings = udfSettings, ColumnType = TableColumn.ColumnTypes.DropDown, DropDownItems = sortedOptions, DropDownDisplayMemberPath = "Value", DropDownValueMemberPath = "Value" };
                    // The mode decides the editor mode and whether a missing value becomes a
                    // temporary or a permanent option. A mode not listed here leaves both
                    // DropDownEditorMode and DropDownAddItemIfMissing unset.
                    switch (udfSettings.Mode)
                    {
                        // ChooseFromOptions sets no DropDownEditorMode, so the column keeps its default
                        // editor mode. It still gets a callback that adds unknown values as
                        // temporary options.
                        case UdfSettings.UdfSettingsModes.ChooseFromOptions:
                            // The callback looks for the given text in the column's list and
                            // returns the matching option, adding it first if absent. For example,
                            // with options "A" and "B", a call with "C" appends a new item marked
                            // IsTemp and returns it. A second call with "C" finds that item, so no
                            // duplicate is added.
                            column.DropDownAddItemIfMissing = (string text, IList list) =>
                            {
                                if (list is IList<UdfOptionItem> items)
                                {
                                    // Matching uses string ==, an exact, case-sensitive
                                    // comparison, so "oak" and "Oak" count as different options.
                                    UdfOptionItem item = items.FirstOrDefault(x => x.Value == text);
                                    if (item == null)
                                    {
                                        item = new UdfOptionItem() { Value = text, IsTemp = true };
                                        items.Add(item);
                                    }

                                    return item;
                                }

                                // A list that is not an IList<UdfOptionItem> gets null back and is
                                // left unchanged.
                                return null;
                            };
                            break;

                        // OptionOrEnterCustom switches the editor to EnterCustom. A missing value is added
                        // the same way as for ChooseFromOptions, as a temporary option.
                        case UdfSettings.UdfSettingsModes.OptionOrEnterCustom:
                            column.DropDownEditorMode = GridDropDownColumn.EditorModes.EnterCustom;
                            column.DropDownAddItemIfMissing = (string text, IList list) =>
                            {
                                if (list is IList<UdfOptionItem> items)
                                {
                                    UdfOptionItem item = items.FirstOrDefault(x => x.Value == text);
                                    if (item == null)
                                    {
                                        item = new UdfOptionItem() { Value = text, IsTemp = true };
                                        items.Add(item);
                                    }

                                    return item;
                                }

                                return null;
                            };
                            break;

                        // OptionOrAddCustom switches the editor to AddCustom. This is the one mode
                        // whose added options are not marked temporary.
                        case UdfSettings.UdfSettingsModes.OptionOrAddCustom:
                            column.DropDownEditorMode = GridDropDownColumn.EditorModes.AddCustom;
                            column.DropDownAddItemIfMissing = (string text, IList list) =>
                            {
                                if (list is IList<UdfOptionItem> items)
                                {
                                    UdfOptionItem item = items.FirstOrDefault(x => x.Value == text);
                                    if (item == null)
                                    {
                                        // Without IsTemp, an option added here is treated like any
                                        // loaded option, unlike the two modes above.
                                        item = new UdfOptionItem() { Value = text };
                                        items.Add(item);
                                    }

                                    return item;
                                }

                                return null;
                            };
                            break;
                    }

                    // Every user-defined column is added to the InventoryItem group, after the
                    // fixed columns and lookups, not to a group of its own.
                    _ = group.AddItem(column);
                }

                groups.Add(group);
            }

            // tree work
            {
                // The tree-work group's key columns, Guid and InventoryItemGuid, follow the same
                // fixed, always-in-result, read-only pattern as the item's Guid and LevelGuid.
                var group = new TableColumnGroup("TreeWork", setTitle: true, titleKey: "GroupTreeWork");
                _ = group.AddItem(new TableColumn(columnName: "Guid", TableColumn.Tables.TreeWork, setTitle: true, titleKey: null) { IsConfigurable = false, IsAlwaysInResult = true, AllowEditing = false });
                _ = group.AddItem(new TableColumn(columnName: "InventoryItemGuid", TableColumn.Tables.TreeWork, setTitle: true, titleKey: null) { IsConfigurable = false, IsAlwaysInResult = true, AllowEditing = false });
                // CreatedDate is titled OrderedDate and is required. DoneDate below is always
                // in the result, while the acceptance date and acceptor are read-only.
                _ = group.AddItem(new TableColumn(columnName: "CreatedDate", TableColumn.Tables.TreeWork, setTitle: true, titleKey: "OrderedDate")
                {
                    ColumnType = TableColumn.ColumnTypes.DateTime,
                    IsRequired = true,
                });
                _ = group.AddItem(new TableColumn(columnName: "Author", TableColumn.Tables.TreeWork, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Text,
                    AllowEditing = false,
                });
                _ = group.AddItem(new TableColumn(columnName: "DoneDate", TableColumn.Tables.TreeWork, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.DateTime,
                    IsAlwaysInResult = true,
                });
                _ = group.AddItem(new TableColumn(columnName: "AcceptanceDate", TableColumn.Tables.TreeWork, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.DateTime,
                    AllowEditing = false,
                });
                _ = group.AddItem(new TableColumn(columnName: "Acceptor", TableColumn.Tables.TreeWork, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Text,
                    AllowEditing = false,
                });
                // Priority is a required lookup drop-down. Among the tree-work lookups, only
                // Priority is required.
                _ = group.AddItem(new TableColumn(columnName: "PriorityGuid", TableColumn.Tables.TreeWork, setTitle: true, titleKey: "Priority")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<PriorityDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                    IsRequired = true,
                });
                // Technology is required and, like species, offers the full list as DropDownItems,
                // paired with a TechnologyItemsSourceSelector built with vm. The three columns
                // after it share the same value name TechnologyGuid, so they show other members of
                // the chosen technology, not separate data.
                _ = group.AddItem(new TableColumn(columnName: "TechnologyGuid", TableColumn.Tables.TreeWork, setTitle: true, titleKey: "Technology")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = allTechnologies,
                    DropDownItemsSourceSelector = new TechnologyItemsSourceSelector(vm),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                    IsRequired = true,
                });
                // The long description view is read-only. Its explicit Id and database column name
                // separate it from the main technology column.
                _ = group.AddItem(new TableColumn(columnName: "TechnologyGuid", TableColumn.Tables.TreeWork, setTitle: true, titleKey: "TechnologyLongDescription")
                {
                    AllowEditing = false,
                    Id = $"{TableColumn.Tables.TreeWork}_TechnologyLongDescription",
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = allTechnologies,
                    DropDownItemsSourceSelector = new TechnologyItemsSourceSelector(vm),
                    DropDownDisplayMemberPath = "LongDescription",
                    DropDownValueMemberPath = "Guid",
                });
                // The short description and code views are neither configurable nor given a
                // database column name. They only show ShortDescription or Code for the technology
                // already chosen.
                _ = group.AddItem(new TableColumn(columnName: "TechnologyGuid", TableColumn.Tables.TreeWork, setTitle: false, titleKey: null)
                {
                    IsConfigurable = false,
                    AllowEditing = false,
                    Id = $"{TableColumn.Tables.TreeWork}_TechnologyShortDescription",
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = allTechnologies,
                    DropDownItemsSourceSelector = new TechnologyItemsSourceSelector(vm),
                    DropDownDisplayMemberPath = "ShortDescription",
                    DropDownValueMemberPath = "Guid",
                });
                _ = group.AddItem(new TableColumn(columnName: "TechnologyGuid", TableColumn.Tables.TreeWork, setTitle: false, titleKey: null)
                {
                    IsConfigurable = false,
                    AllowEditing = false,
                    Id = $"{TableColumn.Tables.TreeWork}_TechnologyCode",
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = allTechnologies,
                    DropDownItemsSourceSelector = new TechnologyItemsSourceSelector(vm),
                    DropDownDisplayMemberPath = "Code",
                    DropDownValueMemberPath = "Guid",
                });
                _ = group.AddItem(new TableColumn(columnName: "PlannedDate", TableColumn.Tables.TreeWork, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.DateTime,
                });
                _ = group.AddItem(new TableColumn(columnName: "TimeRequirements", TableColumn.Tables.TreeWork, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                });
                // Quantity is a required Decimal. The pathogen group's Quantity, by contrast, is
                // an Int stored as Specimens.
                _ = group.AddItem(new TableColumn(columnName: "Quantity", TableColumn.Tables.TreeWork, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                    IsRequired = true,
                });
                _ = group.AddItem(new TableColumn(columnName: "Cost", TableColumn.Tables.TreeWork, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Decimal,
                });
                _ = group.AddItem(new TableColumn(columnName: "Account", TableColumn.Tables.TreeWork, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Text,
                });
                _ = group.AddItem(new TableColumn(columnName: "Repetition", TableColumn.Tables.TreeWork, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Int,
                });
                // GeoTags is read-only and not configurable.
                _ = group.AddItem(new TableColumn(columnName: "GeoTags", TableColumn.Tables.TreeWork, setTitle: true, titleKey: null)
                {
                    AllowEditing = false,
                    IsConfigurable = false,
                });
                _ = group.AddItem(new TableColumn(columnName: "ExecutionGuid", TableColumn.Tables.TreeWork, setTitle: true, titleKey: "Execution")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<ExecutionDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });
                _ = group.AddItem(new TableColumn(columnName: "ToolAdviceGuid", TableColumn.Tables.TreeWork, setTitle: true, titleKey: "ToolAdvice")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<ToolAdviceDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });
                _ = group.AddItem(new TableColumn(columnName: "AccessGuid", TableColumn.Tables.TreeWork, setTitle: true, titleKey: "Access")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<AccessDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });
                _ = group.AddItem(new TableColumn(columnName: "WorkLimitationsGuid", TableColumn.Tables.TreeWork, setTitle: true, titleKey: "WorkLimitations")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<WorkLimitationsDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });
                // Worker stores the name itself, since both the display and value members are
                // Name. AddCustom lets a user enter a name not yet in the lookup table.
                _ = group.AddItem(new TableColumn(columnName: "Worker", TableColumn.Tables.TreeWork, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<WorkerDto>(),
                    DropDownDisplayMemberPath = "Name",
                    DropDownValueMemberPath = "Name",
                    DropDownEditorMode = GridDropDownColumn.EditorModes.AddCustom,
                    DropDownAddItemIfMissing = (string text, IList list) =>
                    {
                        // As with the user-defined options, the name is matched exactly. An
                        // unknown name gets a new WorkerDto built with null and is added to the
                        // list, and a repeated name reuses it.
                        if (list is IList<WorkerDto> workers)
                        {
                            WorkerDto worker = workers.FirstOrDefault(x => x.Name == text);
                            if (worker == null)
                            {
                                worker = new WorkerDto(null) { Name = text };
                                workers.Add(worker);
                            }

                            return worker;
                        }

                        // A list that is not an IList<WorkerDto> gets null back and is left
                        // unchanged.
                        return null;
                    },
                });
                _ = group.AddItem(new TableColumn(columnName: "Comments", TableColumn.Tables.TreeWork, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Text,
                });

                groups.Add(group);
            }

            // pathogen
            {
                // Pathogen rows repeat the key-column pattern: Guid and InventoryItemGuid are
                // fixed, always in the result, and read-only.
                var group = new TableColumnGroup("Pathogen", setTitle: true, titleKey: "GroupPathogen");
                _ = group.AddItem(new TableColumn(columnName: "Guid", TableColumn.Tables.Pathogen, setTitle: true, titleKey: null) { IsConfigurable = false, IsAlwaysInResult = true, AllowEditing = false });
                _ = group.AddItem(new TableColumn(columnName: "InventoryItemGuid", TableColumn.Tables.Pathogen, setTitle: true, titleKey: null) { IsConfigurable = false, IsAlwaysInResult = true, AllowEditing = false });
                // Pathogens are ordered by DisplayText with the same _comparer as species. The
                // other pathogen lookups keep the order they are loaded in.
                _ = group.AddItem(new TableColumn(columnName: "PathogenGuid", TableColumn.Tables.Pathogen, setTitle: true, titleKey: "Pathogen")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<PathogenDto>().OrderBy(x => x.DisplayText, _comparer),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                    IsRequired = true,
                });
                // Quantity is stored under the database column Specimens as an Int. Location is
                // required, but direction and impact are not.
                _ = group.AddItem(new TableColumn(columnName: "Quantity", TableColumn.Tables.Pathogen, setTitle: true, titleKey: "Specimens")
                {
                    ColumnType = TableColumn.ColumnTypes.Int,
                });
                _ = group.AddItem(new TableColumn(columnName: "PathogenLocationGuid", TableColumn.Tables.Pathogen, setTitle: true, titleKey: "PathogenLocation")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<PathogenLocationDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                    IsRequired = true,
                });
                _ = group.AddItem(new TableColumn(columnName: "PathogenDirectionGuid", TableColumn.Tables.Pathogen, setTitle: true, titleKey: "PathogenDirection")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<PathogenDirectionDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });
                _ = group.AddItem(new TableColumn(columnName: "PathogenImpactGuid", TableColumn.Tables.Pathogen, setTitle: true, titleKey: "PathogenImpact")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = project.GetLookuptableData<PathogenImpactDto>(),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                });

                groups.Add(group);
            }

            // group plant species
            {
                // Group-species rows repeat the key columns and then the three species views. Each
                // view shares PlantSpeciesGuid and gets its own Id and database column name.
                var group = new TableColumnGroup("GroupPlantSpecies", setTitle: true, titleKey: "GroupGroupPlantSpecies");
                _ = group.AddItem(new TableColumn(columnName: "Guid", TableColumn.Tables.GroupPlantSpecies, setTitle: true, titleKey: null) { IsConfigurable = false, IsAlwaysInResult = true, AllowEditing = false });
                _ = group.AddItem(new TableColumn(columnName: "InventoryItemGuid", TableColumn.Tables.GroupPlantSpecies, setTitle: true, titleKey: null) { IsConfigurable = false, IsAlwaysInResult = true, AllowEditing = false });
                // These columns reuse allSpecies and build a new PlantSpeciesItemsSourceSelector
                // with the same vm, matching the species columns of the InventoryItem group.
                _ = group.AddItem(new TableColumn(columnName: "PlantSpeciesGuid", TableColumn.Tables.GroupPlantSpecies, setTitle: true, titleKey: "PlantSpecies")
                {
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = allSpecies,
                    DropDownItemsSourceSelector = new PlantSpeciesItemsSourceSelector(vm),
                    DropDownDisplayMemberPath = "DisplayText",
                    DropDownValueMemberPath = "Guid",
                    IsRequired = true,
                });
                _ = group.AddItem(new TableColumn(columnName: "PlantSpeciesGuid", TableColumn.Tables.GroupPlantSpecies, setTitle: true, titleKey: "PlantSpeciesBotanical")
                {
                    Id = $"{TableColumn.Tables.GroupPlantSpecies}_PlantSpeciesGuidBotanicalName",
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = allSpecies,
                    DropDownItemsSourceSelector = new PlantSpeciesItemsSourceSelector(vm),
                    DropDownDisplayMemberPath = "BotanicalName",
                    DropDownValueMemberPath = "Guid",
                    IsRequired = true,
                });
                _ = group.AddItem(new TableColumn(columnName: "PlantSpeciesGuid", TableColumn.Tables.GroupPlantSpecies, setTitle: true, titleKey: "PlantSpeciesLocalized")
                {
                    Id = $"{TableColumn.Tables.GroupPlantSpecies}_PlantSpeciesGuidLocalizedName",
                    ColumnType = TableColumn.ColumnTypes.DropDown,
                    DropDownItems = allSpecies,
                    DropDownItemsSourceSelector = new PlantSpeciesItemsSourceSelector(vm),
                    DropDownDisplayMemberPath = "LocalizedName",
                    DropDownValueMemberPath = "Guid",
                    IsRequired = true,
                });
                // Count is a required Int.
                _ = group.AddItem(new TableColumn(columnName: "Count", TableColumn.Tables.GroupPlantSpecies, setTitle: true)
                {
                    ColumnType = TableColumn.ColumnTypes.Int,
                    IsRequired = true,
                });

                groups.Add(group);
            }

            // The list holds all six groups, including a Levels group that may have no columns.
            return groups;
        }
    }
}
