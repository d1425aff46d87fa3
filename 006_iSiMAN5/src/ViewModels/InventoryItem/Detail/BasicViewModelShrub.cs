/*
 * Turns a ShrubDto into the item view models of a four-section detail form, returned as a list in
 * the order A, B, C, D. Each item reads its field through a getter lambda, and items that get a
 * setter lambda write edits back to the same field. Items built without a setter are display-only.
 * Lookup lists for the comboboxes and rating labels all come from Parent.Parent.Project. Two event
 * hooks link items across sections: a vigour change is copied into the total result, and a total
 * result change raises an alert.
 */
using System;
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem;
using CalroNia.Wpf.Extensions;
using iSiMAN5.App.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
	internal partial class BasicViewModel
	{
        /// <summary>
        /// Every call builds new item view models and new event handlers, so items from an earlier
        /// call are not shared with the new list.
        /// </summary>
        private List<InventoryItemBasicViewGroup> GetShrubViewGroups()
        {
            var outerGroup = new List<InventoryItemBasicViewGroup>();

            var groupA = new InventoryItemBasicViewGroup("A") { ShortTitle = "A", IsEnabled = true };
            LocalizationHelper.Localize(groupA, "BasicData", nameof(groupA.Title));

            // The setter and the validation both cast the item value to int, unlike Age and
            // PlantingYear, which pass val straight through. IsRequired and Min = 1 keep the
            // number at least 1 before ValidateNumber runs its own check.
            var number = new IntegerItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.Number),
                x => x.Number,
                (ii, val) => ii.Number = (int)val)
            {
                IsEnabled = true,
                IsRequired = true,
                Min = 1,
                CustomValidation =
                    (vm, ii) => ValidateNumber(ii, (int)vm.Value)
            };
            groupA.AddItem(number);

            // The tag is optional, but any entered text is still passed to ValidateTag on each
            // validation.
            var tag = new TextItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.Tag),
                x => x.Tag,
                (ii, val) => ii.Tag = val)
            { IsEnabled = true, CustomValidation = (vm, ii) => ValidateTag(ii, vm.Text) };
            groupA.AddItem(tag);

            // Only species flagged ForShrub are offered, so species meant for other item types
            // never appear here. The fixed width of 400 leaves room beside the box for the search
            // button that is attached below.
            var plantSpecies = new ComboboxItemViewModel<ShrubDto, PlantSpeciesDto>(this,
                    "PlantSpecies",
                    Parent.Parent.Project.GetLookuptableData<PlantSpeciesDto>().Where(x => x.ForShrub).ToObservableCollection(),
                    x => x.PlantSpeciesDto,
                    (ii, val) => ii.PlantSpeciesDto = val,
                    true,
                    "DisplayText")
            { IsEnabled = true, IsRequired = true, Width = 400 };
            // A WPF Button must be created on the dispatcher thread that will show it, so the
            // button is built through Execute.OnUIThread even when this method runs on another
            // thread.
            Execute.OnUIThread(() =>
            {
                var plantSpeciesSearchButton = new Button
                { Style = (Style)Application.Current.Resources["PlantSpeciesSearchButtonStyle"] };
                LocalizationHelper.Localize(plantSpeciesSearchButton, "PlantSpeciesSearch", nameof(plantSpeciesSearchButton.ToolTip));
                // One search dialog is created per form and reused on every click. It is handed
                // the species combobox item rather than the DTO.
                var searchDialog = new SearchSpeciesViewModel<ShrubDto>(plantSpecies);
                // The handler is an async lambda on a WPF event, so it returns void. Exceptions
                // from ShowDialog are not returned to any caller.
                plantSpeciesSearchButton.Click += async (o, e) => await ShowDialog(searchDialog);
                plantSpecies.ExtraContent = plantSpeciesSearchButton;
            });
            groupA.AddItem(plantSpecies);

            var height = new DecimalItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.Height),
                x => x.Height,
                (ii, val) => ii.Height = val)
            {
                IsEnabled = true,
                Min = 0M
            };
            groupA.AddItem(height);

            // The date is formatted with the short date pattern "d" of the current culture, and
            // null shows as an empty string. There is no setter, so the field is display-only.
            var inspectionDate = new TextItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.InspectionDate),
                x => x.InspectionDate == null ? string.Empty : x.InspectionDate.Value.ToString("d"))
            { IsEnabled = true, IsReadOnly = true };
            groupA.AddItem(inspectionDate);

            var inspectorName = new TextItemViewModel<ShrubDto>(this,
                    nameof(ShrubDto.Inspector),
                    x => x.Inspector,
                    (ii, val) => ii.Inspector = val)
            { IsEnabled = true };
            groupA.AddItem(inspectorName);

            var age = new IntegerItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.Age),
                x => x.Age,
                (ii, val) => ii.Age = val)
            { Min = 0 };
            groupA.AddItem(age);

            // A missing EcoValue is shown as the default rating value, because GetValueOrDefault
            // turns null into 0. The labels of the rating buttons come from the EcoValueDto lookup
            // table.
            var ecoValue = new RatingItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.EcoValue),
                x => x.EcoValue.GetValueOrDefault(),
                (ii, val) => ii.EcoValue = val)
            { RatingButtonDescriptions = GetDescriptionsForRatingItem<EcoValueDto>(Parent.Parent.Project.GetLookuptableData<EcoValueDto>()) };
            groupA.AddItem(ecoValue);

            // Like the inspection date, the first inspection date and first inspector are
            // display-only, with null dates shown as empty text.
            var firstInspectionDate = new TextItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.FirstInspectionDate),
                x => x.FirstInspectionDate == null ? string.Empty : x.FirstInspectionDate.Value.ToString("d"))
            { IsReadOnly = true };
            groupA.AddItem(firstInspectionDate);

            var firstInspector = new TextItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.FirstInspector),
                x => x.FirstInspector)
            { IsReadOnly = true };
            groupA.AddItem(firstInspector);

            // Unlike the other dates, FellingDate is bound as editable text. It is stored exactly
            // as typed, with no date formatting.
            var fellingDate = new TextItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.FellingDate),
                x => x.FellingDate,
                (ii, val) => ii.FellingDate = val);
            groupA.AddItem(fellingDate);

            // The GPS values use ToString with the current culture, so the decimal separator
            // follows the user's locale. All three GPS fields are read-only.
            var gpsLatitude = new TextItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.GpsLatitude),
                x => x.GpsLatitude == null ? string.Empty : x.GpsLatitude.ToString())
            { IsReadOnly = true };
            groupA.AddItem(gpsLatitude);

            var gpsLongitude = new TextItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.GpsLongitude),
                x => x.GpsLongitude == null ? string.Empty : x.GpsLongitude.ToString())
            { IsReadOnly = true };
            groupA.AddItem(gpsLongitude);

            // Despite the variable name, this item shows GpsHeight.
            var gpsAltitude = new TextItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.GpsHeight),
                x => x.GpsHeight == null ? string.Empty : x.GpsHeight.ToString())
            { IsReadOnly = true };
            groupA.AddItem(gpsAltitude);

            // Coverage accepts any non-negative decimal, and only the lower bound is enforced
            // here.
            var groupCanopyCoverage = new DecimalItemViewModel<ShrubDto>(this,
                    nameof(ShrubDto.GroupCanopyCoverage),
                    x => x.GroupCanopyCoverage,
                    (ii, val) => ii.GroupCanopyCoverage = val)
            { Min = 0M };
            groupA.AddItem(groupCanopyCoverage);

            var inspectionCycle = new ComboboxItemViewModel<ShrubDto, InspectionCycleDto>(this,
                "InspectionCycle",
                Parent.Parent.Project.GetLookuptableData<InspectionCycleDto>(),
                x => x.InspectionCycleDto,
                (ii, val) => ii.InspectionCycleDto = val);
            groupA.AddItem(inspectionCycle);

            var plantingYear = new IntegerItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.PlantingYear),
                x => x.PlantingYear,
                (ii, val) => ii.PlantingYear = val)
            { Min = 0 };
            groupA.AddItem(plantingYear);

            var shrubHeightClass = new ComboboxItemViewModel<ShrubDto, ShrubHeightClassDto>(this,
                "ShrubHeightClass",
                Parent.Parent.Project.GetLookuptableData<ShrubHeightClassDto>(),
                x => x.ShrubHeightClassDto,
                (ii, val) => ii.ShrubHeightClassDto = val);
            groupA.AddItem(shrubHeightClass);

            var shrubType = new ComboboxItemViewModel<ShrubDto, ShrubTypeDto>(this,
                "ShrubType",
                Parent.Parent.Project.GetLookuptableData<ShrubTypeDto>(),
                x => x.ShrubTypeDto,
                (ii, val) => ii.ShrubTypeDto = val);
            groupA.AddItem(shrubType);

            outerGroup.Add(groupA);

            // B

            var groupB = new InventoryItemBasicViewGroup("B") { ShortTitle = "B", IsEnabled = true };
            LocalizationHelper.Localize(groupB, "ResultData", nameof(groupB.Title));

            // A missing vigour shows as rating 0, the same way as EcoValue. The handler that links
            // vigour to the total result is attached further down, once both items exist.
            var vigor = new RatingItemViewModel<ShrubDto>(this,
                    nameof(ShrubDto.Vigor),
                    x => x.Vigor.GetValueOrDefault(),
                    (ii, val) => ii.Vigor = val)
            { IsEnabled = true };
            vigor.RatingButtonDescriptions = GetDescriptionsForRatingItem<VigorDto>(Parent.Parent.Project.GetLookuptableData<VigorDto>());
            groupB.AddItem(vigor);

            var totalResult = new RatingItemViewModel<ShrubDto>(this,
                    nameof(ShrubDto.TotalResult),
                    x => x.TotalResult.GetValueOrDefault(),
                    (ii, val) => ii.TotalResult = val)
            { IsEnabled = true };
            totalResult.RatingButtonDescriptions = GetDescriptionsForRatingItem<TotalResultDto>(Parent.Parent.Project.GetLookuptableData<TotalResultDto>());
            // Only changes made by the user through this item pass the new value to
            // SetTotalResultAlert.
            totalResult.UserChangedValue += (o, e) => SetTotalResultAlert(e.NewValue);
            groupB.AddItem(totalResult);

            var comments = new TextItemViewModel<ShrubDto>(this,
                    nameof(ShrubDto.Comments),
                    x => x.Comments,
                    (ii, val) => ii.Comments = val)
            { IsEnabled = true, AllowMultiline = true, FullWidth = true, Height = Double.NaN, MaxHeight = 200 };
            groupB.AddItem(comments);

            var moneyValue = new DecimalItemViewModel<ShrubDto>(this,
                nameof(ShrubDto.MoneyValue),
                x => x.MoneyValue,
                (ii, val) => ii.MoneyValue = val)
            { Min = 0M };
            groupB.AddItem(moneyValue);

            // When the user picks a vigour rating, the same number is written into the total
            // result. For example, choosing vigour 3 sets the total result to 3. This is a direct
            // assignment to Value, not a user change on totalResult.
            vigor.UserChangedValue += (o, e) => totalResult.Value = vigor.Value;
            outerGroup.Add(groupB);

            // C

            var groupC = new InventoryItemBasicViewGroup("C") { ShortTitle = "C", IsEnabled = true };
            LocalizationHelper.Localize(groupC, "BasicGroupTreeWork", nameof(groupC.Title));

            // Section C holds a single work item, which is pinned to this section.
            var workItem = new WorkItemViewModel<ShrubDto>(this) { IsEnabled = true, CanMoveToAnotherGroup = false };
            groupC.AddItem(workItem);

            outerGroup.Add(groupC);

            // D
            var groupD = new InventoryItemBasicViewGroup("D") { ShortTitle = "D", IsEnabled = true };
            LocalizationHelper.Localize(groupD, "OtherItems", nameof(groupD.Title));

            // InitUdf is called before the combobox items are added, so whatever it adds to group
            // D comes ahead of amenity value, habitat and damage.
            InitUdf<ShrubDto>(groupD);

            var amenityValue = new ComboboxItemViewModel<ShrubDto, AmenityValueDto>(this,
                    "AmenityValue",
                Parent.Parent.Project.GetLookuptableData<AmenityValueDto>(),
                x => x.AmenityValueDto,
                (ii, val) => ii.AmenityValueDto = val)
            { IsEnabled = true };
            groupD.AddItem(amenityValue);


            var habitat = new ComboboxItemViewModel<ShrubDto, HabitatDto>(this,
                "Habitat",
                Parent.Parent.Project.GetLookuptableData<HabitatDto>(),
                x => x.HabitatDto,
                (ii, val) => ii.HabitatDto = val);
            groupD.AddItem(habitat);

            var habitatValue = new ComboboxItemViewModel<ShrubDto, HabitatValueDto>(this,
                "HabitatValue",
                Parent.Parent.Project.GetLookuptableData<HabitatValueDto>(),
                x => x.HabitatValueDto,
                (ii, val) => ii.HabitatValueDto = val);
            groupD.AddItem(habitatValue);

            // Despite the variable name, this item binds ShrubDamage and lists ShrubDamageDto
            // lookup entries.
            var treeDamage = new ComboboxItemViewModel<ShrubDto, ShrubDamageDto>(this,
                "ShrubDamage",
                Parent.Parent.Project.GetLookuptableData<ShrubDamageDto>(),
                x => x.ShrubDamageDto,
                (ii, val) => ii.ShrubDamageDto = val);
            groupD.AddItem(treeDamage);

            outerGroup.Add(groupD);

            // The list order A, B, C, D follows the order in which the groups were added above.
            return outerGroup;
        }
    }
}
