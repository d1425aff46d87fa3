/*
 * Builds the field groups for the basic detail form of a shrub group. Each field is tied to one
 * ShrubGroupDto property through a getter lambda and, where the field can be edited, a setter
 * lambda. Groups A to D hold basic data, results, planned work and other items, and each takes its
 * title from a localization key. Ratings and combo boxes read their choice lists from the project
 * reached through Parent.Parent, so that chain must already be set when this method runs. Vigor
 * and the total rating share state: when the user changes vigor, its value is copied into the
 * total rating item.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    /// <summary>
    /// ViewModel pro BasicView
    /// </summary>
    partial class BasicViewModel : InventoryItemViewBase, Caliburn.Micro.IViewAware
    {
        #region Shrub Group Properties

        /// <summary>
        /// Group properties
        /// </summary>
        private List<InventoryItemBasicViewGroup> GetShrubGroupViewGroups()
        {
            // Groups are appended in the order A, B, C, D, and each one is added only after all
            // its items are in place, so the returned list always holds four groups in that order.
            var results = new List<InventoryItemBasicViewGroup>();


            //--------------------------------  Group A --------------------------------

            var groupA = new InventoryItemBasicViewGroup("A")
            {
                ShortTitle = "A",
                IsEnabled = true
            };
            // The title is not set as a literal; the "BasicData" resource key is applied to the
            // group's Title property.
            groupA.Localize(
                "BasicData",
                nameof(InventoryItemBasicViewGroup.Title));

            // number
            var number = new IntegerItemViewModel<ShrubGroupDto>(
                this,
                nameof(ShrubGroupDto.Number),
                x => x.Number,
                (ii, val) => ii.Number = val.Value)
            {
                IsEnabled = true,
                IsRequired = true,
                Min = 1,
                CustomValidation = (vm, ii) => ValidateNumber(ii, (int)vm.Value)
            };

            // The number is the only field marked required, with a lower bound of 1. Its setter
            // unwraps the nullable with val.Value, while age and planting year store the nullable
            // as given. ValidateNumber receives the item and the entered value cast to int.
            groupA.AddItem(number);

            // tag
            var tag = new TextItemViewModel<ShrubGroupDto>(
                       this,
                       nameof(ShrubGroupDto.Tag),
                       x => x.Tag,
                       (ii, val) => ii.Tag = val)
            {
                IsEnabled = true,
                CustomValidation = (vm, ii) => ValidateTag(ii, vm.Text)
            };
            // ValidateTag is given the item and the current text. No IsRequired flag is set here,
            // unlike the number.
            groupA.AddItem(tag);

            // height
            var avgHeight = new DecimalItemViewModel<ShrubGroupDto>(
                this,
                nameof(ShrubGroupDto.Height),
                x => x.Height,
                (ii, val) => ii.Height = val)
            {
                IsEnabled = true,
                Min = 0
            };
            // The label comes from the "AvgHeight" key instead of the property name, while the
            // value is still read from and written to Height.
            avgHeight.Localize(
                "AvgHeight",
                "Title");
            groupA.AddItem(avgHeight);


            // group species
            var groupSpecies = new GroupSpeciesItemViewModel<ShrubGroupDto>(this)
            {
                IsEnabled = true,
            };

            // The species item is built from the form alone, with no property name, getter or
            // setter passed here.
            groupA.AddItem(groupSpecies);




            // inspection date
            var inspectionDate = new TextItemViewModel<ShrubGroupDto>(
                     this,
                     nameof(ShrubGroupDto.InspectionDate),
                     x =>
                     {
                         // A missing inspection date is shown as an empty string instead of a
                         // formatted value.
                         if (!x.InspectionDate.HasValue)
                             return string.Empty;
                         // The standard "d" format gives the short date pattern of the current
                         // culture.
                         return x.InspectionDate.Value.ToString("d");

                     },
                     null)
            {
                // The setter is null, and IsReadOnly keeps the field from being edited, so the
                // date is only displayed.
                IsEnabled = true,
                IsReadOnly = true
            };
            groupA.AddItem(inspectionDate);

            // inspector name
            var inspector = new TextItemViewModel<ShrubGroupDto>(
                     this,
                     nameof(ShrubGroupDto.Inspector),
                     x => x.Inspector,
                     (ii, val) => ii.Inspector = val)
            {
                IsEnabled = true
            };
            groupA.AddItem(inspector);

            // age
            var age = new IntegerItemViewModel<ShrubGroupDto>(
                this,
                nameof(ShrubGroupDto.Age),
                x => x.Age,
                (ii, val) => ii.Age = val)
            {
                Min = 0
            };
            groupA.AddItem(age);

            // eco value
            var ecoValue = new RatingItemViewModel<ShrubGroupDto>(
                this,
                nameof(ShrubGroupDto.EcoValue),
                x => x.EcoValue ?? 0,
                (ii, val) => ii.EcoValue = val)
            {
                RatingButtonDescriptions = GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<EcoValueDto>()),
            };
            // A missing eco value is shown as 0 through ?? 0. The button descriptions are built
            // from the project's EcoValueDto lookup table.
            groupA.AddItem(ecoValue);


            // first inspection date
            var firstInspectionDate = new TextItemViewModel<ShrubGroupDto>(
                     this,
                     nameof(ShrubGroupDto.FirstInspectionDate),
                     x =>
                     {
                         // Uses the same empty-or-short-date rule as the inspection date above.
                         if (!x.FirstInspectionDate.HasValue)
                             return string.Empty;
                         return x.FirstInspectionDate.Value.ToString("d");
                     },
                     null)
            {
                // Display only, like the inspection date: there is no setter and the field is
                // read-only.
                IsReadOnly = true
            };
            groupA.AddItem(firstInspectionDate);

            // first inspector name
            var firstInspector = new TextItemViewModel<ShrubGroupDto>(
                     this,
                     nameof(ShrubGroupDto.FirstInspector),
                     x =>
                     {
                         // The first inspector is returned as stored, and a null setter makes the
                         // field display only.
                         return x.FirstInspector;
                     },
                     null)
            {
                IsReadOnly = true
            };
            groupA.AddItem(firstInspector);
            // Felling Date
            var fellingDate = new TextItemViewModel<ShrubGroupDto>(
                    this,
                    nameof(ShrubGroupDto.FellingDate),
                    x => x.FellingDate,
                    (ii, val) => ii.FellingDate = val);

            // The felling date is bound as plain text with no initializer. Unlike the inspection
            // dates it has a setter and is not date-formatted.
            groupA.AddItem(fellingDate);
           
            // canopy coverage
            var groupCanopyCoverage = new DecimalItemViewModel<ShrubGroupDto>(
                     this,
                     nameof(ShrubGroupDto.GroupCanopyCoverage),
                     x => x.GroupCanopyCoverage,
                     (ii, val) => ii.GroupCanopyCoverage = val)
            {
                Min = 0,
            };
            // A lower bound of zero is set for the canopy coverage value.
            groupA.AddItem(groupCanopyCoverage);

            // length 
            var groupLength = new DecimalItemViewModel<ShrubGroupDto>(
                     this,
                     nameof(ShrubGroupDto.GroupLength),
                     x => x.GroupLength,
                     (ii, val) => ii.GroupLength = val)
            {
                Min = 0,
            };
            // Length uses the same zero lower bound as canopy coverage.
            groupA.AddItem(groupLength);

            var groupWidth = new DecimalItemViewModel<ShrubGroupDto>(
                     this,
                     nameof(ShrubGroupDto.GroupWidth),
                     x => x.GroupWidth,
                     (ii, val) => ii.GroupWidth = val)
            {
                Min = 0,
            };
            // Width is set up the same way as length.
            groupA.AddItem(groupWidth);


            // Group type, inspection cycle and location are combo boxes. Their choices are the
            // project's lookup rows of the matching DTO type, fetched once when the form is built.
            // The getter and setter pass the selected DTO object itself, not an id.
            var groupType = new ComboboxItemViewModel<ShrubGroupDto, GroupTypeDto>(
                     this,
                     "GroupType",
                     Parent.Parent.Project.GetLookuptableData<GroupTypeDto>(),
                     x => x.GroupTypeDto,
                     (ii, val) => ii.GroupTypeDto = val,
                     false)
            {

            };
            groupA.AddItem(groupType);

            // The inspection cycle choices come from the InspectionCycleDto lookup table.
            var inspectionCycle = new ComboboxItemViewModel<ShrubGroupDto, InspectionCycleDto>(
                     this,
                     "InspectionCycle",
                     Parent.Parent.Project.GetLookuptableData<InspectionCycleDto>(),
                     x => x.InspectionCycleDto,
                     (ii, val) => ii.InspectionCycleDto = val,
                     false)
            {

            };
            groupA.AddItem(inspectionCycle);

            // The location choices come from the LocationDto lookup table.
            var location = new ComboboxItemViewModel<ShrubGroupDto, LocationDto>(
                     this,
                     "Location",
                     Parent.Parent.Project.GetLookuptableData<LocationDto>(),
                     x => x.LocationDto,
                     (ii, val) => ii.LocationDto = val,
                     false)
            {

            };
            groupA.AddItem(location);


            // Planting Year
            var plantingYear = new IntegerItemViewModel<ShrubGroupDto>(
                this,
                nameof(ShrubGroupDto.PlantingYear),
                x => x.PlantingYear,
                (ii, val) => ii.PlantingYear = val)
            {
                Min = 0
            };
            groupA.AddItem(plantingYear);
            // Group A is added only here, after every basic data item is in place.
            results.Add(groupA);

            //--------------------------------  Group B --------------------------------

            var groupB = new InventoryItemBasicViewGroup("B")
            {
                ShortTitle = "B",
                IsEnabled = true
            };
            // The title comes from the "ResultData" resource key.
            groupB.Localize(
                "ResultData",
                nameof(InventoryItemBasicViewGroup.Title));

            // The total rating is declared before vigor because the vigor handler below captures
            // this variable. A missing value is shown as 0.
            var totalResult = new RatingItemViewModel<ShrubGroupDto>(
                this,
                nameof(ShrubGroupDto.TotalResult),
                x => x.TotalResult ?? 0,
                (ii, val) => ii.TotalResult = val)
            {
                RatingButtonDescriptions = GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<TotalResultDto>()),
                IsEnabled = true
            };

            // Only changes raised through UserChangedValue reach SetTotalResultAlert, which is
            // given the new value from the event args.
            totalResult.UserChangedValue += (o, e) => SetTotalResultAlert(e.NewValue);

            groupB.AddItem(totalResult);


            // remarks

            var comments = new TextItemViewModel<ShrubGroupDto>(
                     this,
                     nameof(ShrubGroupDto.Comments),
                     x => x.Comments,
                     (ii, val) => ii.Comments = val)
            {
                IsEnabled = true,
                AllowMultiline = true,
                FullWidth = true,
                Height = double.NaN,
                MaxHeight = 200
            };
            // A height of double.NaN lets WPF size the comments box to its content, and MaxHeight
            // = 200 caps that growth. AllowMultiline and FullWidth make it a wide field with
            // several lines.
            groupB.AddItem(comments);


            var moneyValue = new DecimalItemViewModel<ShrubGroupDto>(
                this,
                nameof(ShrubGroupDto.MoneyValue),
                x => x.MoneyValue,
                (ii, val) => ii.MoneyValue = val)
            { Min = 0 };
            // The money value has a lower bound of zero, like the size fields in group A.
            groupB.AddItem(moneyValue);

            var vigor = new RatingItemViewModel<ShrubGroupDto>(
                this,
                nameof(ShrubGroupDto.Vigor),
                x => x.Vigor ?? 0,
                (ii, val) => ii.Vigor = val)
            {
                RatingButtonDescriptions = GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<VigorDto>()),
            };
            // Vigor descriptions come from the VigorDto lookup table, and a missing vigor is shown
            // as 0.
            groupB.AddItem(vigor);

            vigor.UserChangedValue += (o, e) =>
            {
                // A user change to vigor writes the same number into the total rating item; for
                // example, picking vigor 3 sets the total rating to 3. The copy goes through Value
                // directly, not through a user change.
                totalResult.Value = vigor.Value;
            };
            results.Add(groupB);


            //--------------------------------  Group C --------------------------------

            var groupC = new InventoryItemBasicViewGroup("C")
            {
                ShortTitle = "C",
                IsEnabled = true,
            };
            // The title comes from the "BasicGroupTreeWork" resource key.
            groupC.Localize(
                "BasicGroupTreeWork",
                nameof(InventoryItemBasicViewGroup.Title));
            // The work item is built from the form alone. CanMoveToAnotherGroup = false is set on
            // it.
            var workItem = new WorkItemViewModel<ShrubGroupDto>(this)
            {
                IsEnabled = true,
                CanMoveToAnotherGroup = false
            };
            groupC.AddItem(workItem);

            // Group C holds only the work item.
            results.Add(groupC);


            //--------------------------------  Group D --------------------------------

            var groupD = new InventoryItemBasicViewGroup("D")
            {
                ShortTitle = "D",
                IsEnabled = true
            };
            // The title comes from the "OtherItems" resource key.
            groupD.Localize(
                "OtherItems",
                nameof(InventoryItemBasicViewGroup.Title));


            // InitUdf is given group D for the ShrubGroupDto type before any lookup item is added
            // to it.
            InitUdf<ShrubGroupDto>(groupD);

            var amenityValue = new ComboboxItemViewModel<ShrubGroupDto, AmenityValueDto>(
                this,
                "AmenityValue",
                Parent.Parent.Project.GetLookuptableData<AmenityValueDto>(),
                x => x.AmenityValueDto,
                (ii, val) => ii.AmenityValueDto = val,
                false)
            {
                IsEnabled = true
            };

            // Amenity value is a combo box over the AmenityValueDto lookup table, enabled
            // explicitly.
            groupD.AddItem(amenityValue);


            var habitat = new ComboboxItemViewModel<ShrubGroupDto, HabitatDto>(
                     this,
                     "Habitat",
                     Parent.Parent.Project.GetLookuptableData<HabitatDto>(),
                     x => x.HabitatDto,
                     (ii, val) => ii.HabitatDto = val,
                     false)
            {

            };
            // Habitat draws its choices from the HabitatDto lookup table.
            groupD.AddItem(habitat);


            var habitatValue = new ComboboxItemViewModel<ShrubGroupDto, HabitatValueDto>(
                     this,
                     "HabitatValue",
                     Parent.Parent.Project.GetLookuptableData<HabitatValueDto>(),
                     x => x.HabitatValueDto,
                     (ii, val) => ii.HabitatValueDto = val,
                     false)
            {

            };
            // Habitat value has its own lookup table, HabitatValueDto, separate from habitat.
            groupD.AddItem(habitatValue);

            results.Add(groupD);

            // The caller gets a new list on every call, with items built for the current project's
            // lookup data.
            return results;
        }

        #endregion
    }
}
