/*
 * Builds the four sections of the detail form for a tree group, each an
 * InventoryItemBasicViewGroup filled with item view models that read and write a TreeGroupDto
 * through getter and setter lambdas. Comboboxes and rating buttons take their choices from lookup
 * tables reached through Parent.Parent.Project, so that chain must be set before the groups are
 * built. Two rating items are linked: a user change of vigor copies its value into the total
 * result, and a user change of the total result calls SetTotalResultAlert. Number and tag checks
 * go to ValidateNumber and ValidateTag, and user-defined fields are set up in the last section by
 * InitUdf.
 */
using iSiMAN5.App.Controls;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem;
using System.Windows;
using iSiMAN5.App.Model.Dto;
using System.Collections.Generic;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.App;
using Caliburn.Micro;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    partial class BasicViewModel : InventoryItemViewBase, IViewAware
    {
        /// <summary>
        /// Returns the groups in the order they are added: A, B, C, then D.
        /// </summary>
        private List<InventoryItemBasicViewGroup> GetTreeGroupViewGroups()
        {
            var result = new List<InventoryItemBasicViewGroup>();

            #region ViewGroup A

            var groupA = new InventoryItemBasicViewGroup("A")
            {
                ShortTitle = "A",
                IsEnabled = true
            }.Localize("BasicData");

            // The number must be present and at least 1. Beyond that, the current TreeGroupDto and
            // the entered value are passed to ValidateNumber.
            groupA.AddItem(new IntegerItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.Number),
                    x => x.Number, (ii, val) => ii.Number = val.Value)
            {
                IsEnabled = true,
                IsRequired = true,
                Min = 1,
                CustomValidation = (vm, ii) => ValidateNumber(ii, vm.Value.Value)
            }, null);

            // The tag text is handed to ValidateTag together with the item being edited.
            groupA.AddItem(new TextItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.Tag),
                    x => x.Tag, (ii, val) => ii.Tag = val)
            {
                IsEnabled = true,
                CustomValidation = (vm, ii) => ValidateTag(ii, vm.Text)
            }, null);

            groupA.AddItem(new DecimalItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.Height),
                    x => x.Height, (ii, val) => ii.Height = val)
            {
                IsEnabled = true,
                Min = 0
            }.Localize("AvgHeight"), null);

            // The species item gets only this view model and no getter or setter, so it reads and
            // writes the group's species through its own code.
            groupA.AddItem(new GroupSpeciesItemViewModel<TreeGroupDto>(this)
            {
                IsEnabled = true
            }, null);

            // Display only. The setter is null, and the date is shown in the culture's short date
            // pattern ("d"). A missing date shows as an empty string.
            groupA.AddItem(new TextItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.InspectionDate),
                    x => x.InspectionDate.HasValue ? x.InspectionDate.Value.ToString("d") : string.Empty, null)
            {
                IsEnabled = true,
                IsReadOnly = true
            }, null);

            groupA.AddItem(new TextItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.Inspector),
                    x => x.Inspector, (ii, val) => ii.Inspector = val)
            {
                IsEnabled = true
            }, null);

            // The lookup list is fetched once, when this item is created. Its entries are the
            // choices offered for the inspection cycle.
            groupA.AddItem(new ComboboxItemViewModel<TreeGroupDto, InspectionCycleDto>(this, "InspectionCycle",
                    Parent.Parent.Project.GetLookuptableData<InspectionCycleDto>(),
                    x => x.InspectionCycleDto, (ii, val) => ii.InspectionCycleDto = val, false, null)
            {
                IsEnabled = true
            }, null);

            // Unlike the items above, this one sets no IsEnabled, so it keeps whatever the item
            // class starts with.
            groupA.AddItem(new IntegerItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.Age),
                    x => x.Age, (ii, val) => ii.Age = val)
            {
                Min = 0
            }, null);

            // A null EcoValue is shown as the default of its type, because GetValueOrDefault is
            // used. The button texts come from the EcoValue lookup table.
            groupA.AddItem(new RatingItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.EcoValue),
                    x => x.EcoValue.GetValueOrDefault(), (ii, val) => ii.EcoValue = val)
            {
                RatingButtonDescriptions = this.GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<EcoValueDto>())
            }, null);

            // Read-only like the inspection date. It has no setter, so the first inspection is
            // never changed from this form.
            groupA.AddItem(new TextItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.FirstInspectionDate),
                    x => x.FirstInspectionDate.HasValue ? x.FirstInspectionDate.Value.ToString("d") : string.Empty, null)
            {
                IsReadOnly = true
            }, null);

            groupA.AddItem(new TextItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.FirstInspector),
                    x => x.FirstInspector, null)
            {
                IsReadOnly = true
            }, null);

            // The felling date is a plain text field, so it is stored exactly as typed, with no
            // date formatting.
            groupA.AddItem(new TextItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.FellingDate),
                    x => x.FellingDate, (ii, val) => ii.FellingDate = val)
            {
            }, null);

            groupA.AddItem(new DecimalItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.GroupCanopyCoverage),
                    x => x.GroupCanopyCoverage, (ii, val) => ii.GroupCanopyCoverage = val)
            {
                Min = 0
            }, null);

            groupA.AddItem(new DecimalItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.GroupLength),
                    x => x.GroupLength, (ii, val) => ii.GroupLength = val)
            {
                Min = 0
            }, null);

            groupA.AddItem(new DecimalItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.GroupWidth),
                    x => x.GroupWidth, (ii, val) => ii.GroupWidth = val)
            {
                Min = 0
            }, null);

            // Created without an initializer, so IsEnabled is left at the item's own default. The
            // same holds for the location and safety expectation comboboxes.
            groupA.AddItem(new ComboboxItemViewModel<TreeGroupDto, GroupTypeDto>(this, "GroupType",
                    Parent.Parent.Project.GetLookuptableData<GroupTypeDto>(),
                    x => x.GroupTypeDto, (ii, val) => ii.GroupTypeDto = val, false, null), null);

            groupA.AddItem(new ComboboxItemViewModel<TreeGroupDto, LocationDto>(this, "Location",
                    Parent.Parent.Project.GetLookuptableData<LocationDto>(),
                    x => x.LocationDto, (ii, val) => ii.LocationDto = val, false, null), null);

            groupA.AddItem(new IntegerItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.PlantingYear),
                    x => x.PlantingYear, (ii, val) => ii.PlantingYear = val)
            {
                Min = 0
            }, null);

            groupA.AddItem(new ComboboxItemViewModel<TreeGroupDto, SafetyExpectationDto>(this, "SafetyExpectation",
                    Parent.Parent.Project.GetLookuptableData<SafetyExpectationDto>(),
                    x => x.SafetyExpectationDto, (ii, val) => ii.SafetyExpectationDto = val, false, null), null);

            result.Add(groupA);

            #endregion

            #region ViewGroup B

            var groupB = new InventoryItemBasicViewGroup("B")
            {
                ShortTitle = "B",
                IsEnabled = true
            }.Localize("ResultData");

            // Kept in a local variable because the vigor handler further down writes into it.
            var tr = new RatingItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.TotalResult),
                    x => x.TotalResult.GetValueOrDefault(), (ii, val) => ii.TotalResult = val)
            {
                IsEnabled = true
            };

            tr.RatingButtonDescriptions = this.GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<TotalResultDto>());
            // Fires on user changes to the total result and passes the new value to
            // SetTotalResultAlert.
            tr.UserChangedValue += (o, e) =>
            {
                SetTotalResultAlert(e.NewValue);
            };

            groupB.AddItem(tr, null);

            // Comments span the full width and accept several lines. Under WPF's layout rules a
            // NaN height means automatic sizing, so the box grows with its text until it reaches
            // MaxHeight 200.
            groupB.AddItem(new TextItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.Comments),
                    x => x.Comments, (ii, val) => ii.Comments = val)
            {
                IsEnabled = true,
                AllowMultiline = true,
                FullWidth = true,
                Height = double.NaN,
                MaxHeight = 200
            }, null);

            groupB.AddItem(new DecimalItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.MoneyValue),
                    x => x.MoneyValue, (ii, val) => ii.MoneyValue = val)
            {
                Min = 0
            }, null);

            // Vigor is shown with the button texts of the Vigor lookup table. A null value appears
            // as its type's default.
            var vigor = new RatingItemViewModel<TreeGroupDto>(this, nameof(TreeGroupDto.Vigor),
                    x => x.Vigor.GetValueOrDefault(), (ii, val) => ii.Vigor = val)
            {
                RatingButtonDescriptions = this.GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<VigorDto>())
            };

            groupB.AddItem(vigor, null);

            // Copies every user-made vigor rating into the total result; for example, choosing
            // vigor 3 sets the total result item to 3. This handler sets the value in code, so
            // whether the alert handler above also runs depends on when RatingItemViewModel raises
            // UserChangedValue.
            vigor.UserChangedValue += (o, e) =>
            {
                tr.Value = vigor.Value;
            };

            result.Add(groupB);

            #endregion

            #region ViewGroup C

            var groupC = new InventoryItemBasicViewGroup("C")
            {
                ShortTitle = "C",
                IsEnabled = true
            }.Localize("BasicGroupTreeWork");

            // The work section holds a single work item. It is not allowed to move to another
            // group.
            var work = new WorkItemViewModel<TreeGroupDto>(this)
            {
                IsEnabled = true,
                CanMoveToAnotherGroup = false
            };

            groupC.AddItem(work, null);

            result.Add(groupC);

            #endregion

            #region ViewGroup D

            var groupD = new InventoryItemBasicViewGroup("D")
            {
                ShortTitle = "D",
                IsEnabled = true
            }.Localize("OtherItems");

            // InitUdf gets groupD before the three comboboxes below are added, so anything it
            // places in the group comes before them.
            InitUdf<TreeGroupDto>(groupD);

            // Amenity value, habitat and habitat value each get their choices from their own
            // lookup table, read once when the item is created.
            groupD.AddItem(new ComboboxItemViewModel<TreeGroupDto, AmenityValueDto>(this, "AmenityValue",
                    Parent.Parent.Project.GetLookuptableData<AmenityValueDto>(),
                    x => x.AmenityValueDto, (ii, val) => ii.AmenityValueDto = val, false, null)
            {
                IsEnabled = true
            }, null);

            groupD.AddItem(new ComboboxItemViewModel<TreeGroupDto, HabitatDto>(this, "Habitat",
                    Parent.Parent.Project.GetLookuptableData<HabitatDto>(),
                    x => x.HabitatDto, (ii, val) => ii.HabitatDto = val, false, null), null);

            groupD.AddItem(new ComboboxItemViewModel<TreeGroupDto, HabitatValueDto>(this, "HabitatValue",
                    Parent.Parent.Project.GetLookuptableData<HabitatValueDto>(),
                    x => x.HabitatValueDto, (ii, val) => ii.HabitatValueDto = val, false, null), null);

            result.Add(groupD);

            #endregion

            return result;
        }
    }
}
