/*
 * Builds the five ordered form groups (A to E) that the detail view shows for one tree record, and
 * returns them as a list. Each field item is given a getter and usually a setter lambda that read
 * and write one property of the TreeDto. The items are added to their group, and each group is
 * appended to the result in turn. Some items are wired to each other after creation: paired stem
 * diameter and circumference fields keep each other in step through a shared guard flag, and six
 * rating items recompute the total result. Because those handlers capture other items, every item
 * they refer to must be created before the handler is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.App.Controls;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem;
using iSiMAN5.ViewModels.Interfaces;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    partial class BasicViewModel : InventoryItemViewBase, IViewAware
    {
        #region Private Methods

        /// <summary>
        /// Creates the tree view groups.
        /// </summary>
        /// <returns>List&lt;InventoryItemBasicViewGroup&gt;.</returns>
        private List<InventoryItemBasicViewGroup> GetTreeViewGroups()
        {
            // The order in which groups are added to this list is the order the view receives
            // them; it is returned unchanged at the end.
            List<InventoryItemBasicViewGroup> ret = new List<InventoryItemBasicViewGroup>();

            #region Group A

            // Group A holds the basic data. The letter is passed both as the group key and as its
            // short title, and the full title comes from the BasicData localization key.
            InventoryItemBasicViewGroup myGroup = new InventoryItemBasicViewGroup("A") { ShortTitle = "A", IsEnabled = true };
            myGroup.Localize("BasicData", "Title");

            // The record number is required and must be at least 1. Beyond that range check,
            // CustomValidation hands the current TreeDto and the entered number to ValidateNumber,
            // so record-level rules stay in that method.
            IntegerItemViewModel<TreeDto> itemNr = new IntegerItemViewModel<TreeDto>(this,"Number", x => x.Number, (ii, val) => ii.Number = val.Value)
            {
                IsEnabled = true,
                IsRequired = true,
                Min = 1,
                CustomValidation = (vm,ii) => {
                    // vm.Value.Value unwraps the item's nullable integer before passing it on to
                    // ValidateNumber.
                    return ValidateNumber(ii, vm.Value.Value);
                }
            };
			myGroup.AddItem(itemNr);

            // The tag is optional, but any text entered is still passed to ValidateTag together
            // with the record.
            TextItemViewModel<TreeDto> itemTag = new TextItemViewModel<TreeDto>(this,"Tag", x => x.Tag, (ii, val) => ii.Tag = val)
            {
                IsEnabled = true,
                CustomValidation = (vm,ii) => {
                    return ValidateTag(ii, vm.Text);
                }
            };
			myGroup.AddItem(itemTag);

            // Only species whose ForTree flag is set are offered. The lookup table is read from
            // the project two Parent levels up and copied into an observable collection for the
            // combobox. The species field is required and is drawn 400 wide.
            ComboboxItemViewModel<TreeDto, PlantSpeciesDto> plantSpecies = new ComboboxItemViewModel<TreeDto, PlantSpeciesDto>(this,
                "PlantSpecies",
                Parent.Parent.Project.GetLookuptableData<PlantSpeciesDto>().Where(x => x.ForTree).ToObservableCollection(),
                x => x.PlantSpeciesDto, (ii, val) => ii.PlantSpeciesDto = val, true, "DisplayText")
            {
                IsEnabled = true, IsRequired = true, Width = 400
            };
            // The search button is a WPF control, which must be created on the UI thread.
            // Execute.OnUIThread marshals the block there, so GetTreeViewGroups can run from
            // another thread.
            Execute.OnUIThread(() =>
            {
                // The button's look comes from the PlantSpeciesSearchButtonStyle application
                // resource, and its tooltip from the PlantSpeciesSearch localization key.
                Button plantSpeciesSearch = new Button() { Style = (Style)Application.Current.Resources["PlantSpeciesSearchButtonStyle"] };
                plantSpeciesSearch.Localize("PlantSpeciesSearch", "ToolTip");

                // One search dialog is built per species item and reused on every click. It
                // receives the combobox item, so it works against that item rather than against
                // the TreeDto directly.
                SearchSpeciesViewModel<TreeDto> searchDialog = new SearchSpeciesViewModel<TreeDto>(plantSpecies);

                // The handler is async so the click returns to the dispatcher while ShowDialog is
                // awaited.
                plantSpeciesSearch.Click += async (object o, RoutedEventArgs e) =>
                {
                    await ShowDialog(searchDialog);
                };

                // Attaching the button as ExtraContent places it alongside the species combobox
                // instead of adding it to the group as a separate item.
                plantSpecies.ExtraContent = plantSpeciesSearch;
            });
			myGroup.AddItem(plantSpecies);

            // Height, like most measurements in this group, accepts any non-negative decimal; 0.00
            // itself is allowed.
            DecimalItemViewModel<TreeDto> itemHeight = new DecimalItemViewModel<TreeDto>(this,"Height", x => x.Height, (ii, val) => ii.Height = val)
            {
                IsEnabled = true,
                Min = 0.00M,
            };
			myGroup.AddItem(itemHeight);

            // The whole culture name is lower-cased and compared with "de". For example, "DE"
            // gives true, while "de-AT" gives false. This one flag decides which of each
            // diameter/circumference pair can be edited.
            bool isGermanLocalization = App.Program.Settings.CultureName.ToLower() == "de";

            // When the flag is false, the diameter is the editable field and the circumference
            // follows it. With "de" it is disabled and only reflects the circumference. The number
            // suffix passed to Localize labels the three stems 1 to 3.
            DecimalItemViewModel<TreeDto> stemDiam1 = new DecimalItemViewModel<TreeDto>(this,"StemDiam1", x => x.StemDiam1, (ii, val) => ii.StemDiam1 = val)
            {
                IsEnabled = !isGermanLocalization,
                Min = 0.00M,
                ForceVisibility = false
            }.Localize("StemDiam", "Title", "1");
			myGroup.AddItem(stemDiam1);
            // The circumference item gets no getter or setter, so it is never read from or written
            // to the TreeDto. Its value exists only through the sync handlers below. IsRequired
            // copies stemDiam1.IsMandatory once, at construction, so later changes to the
            // diameter's mandatory state do not carry over.
            IntegerItemViewModel<TreeDto> stemCirc1 = new IntegerItemViewModel<TreeDto>(this,"StemCirc1")
            {
                IsEnabled = isGermanLocalization,
                Min = 0,
                DisplayOnly = true,
                IsRequired = stemDiam1.IsMandatory,
                ForceVisibility = false
            }.Localize("StemCircumference", "Title", "1");
			myGroup.AddItem(stemCirc1);
            // This guard is shared by both handlers of pair 1 through closure capture. It stays
            // true only while one side is writing the other.
            bool calcStemDiam1 = false;
            // Without the guard, setting the circumference would raise its PropertyChanged, which
            // would set the diameter, which would set the circumference again. Converting between
            // a decimal and an integer value can round, so that back and forth need not settle.
            stemDiam1.PropertyChanged += (o, e) => {
                // Trace: the user enters a diameter, the flag is false, so the flag is set and
                // stemCirc1.Value is assigned. The circumference handler then sees the flag true
                // and does nothing. The flag is cleared afterwards, so the diameter keeps the
                // user's exact input.
                if (e.PropertyName == nameof(stemDiam1.Value) && !calcStemDiam1)
                {
                    // The flag must be set before the assignment, because the other handler runs
                    // synchronously inside the Value setter.
                    calcStemDiam1 = true;
                    stemCirc1.Value = stemDiam1.Value.DiameterToCircumference();
                    stemCirc1.Validate(nameof(stemCirc1.ValueString));
                    // The flag is reset only after validation, so any property change raised by
                    // Validate is also ignored by the opposite handler.
                    calcStemDiam1 = false;
                }
            };
            // This is the reverse direction, used when the circumference is the editable field.
            // The computed diameter goes into stemDiam1, whose setter stores it in
            // TreeDto.StemDiam1.
            stemCirc1.PropertyChanged += (o, e) => {
                // nameof(stemDiam1.Value) yields just "Value", which is the same name stemCirc1
                // raises for its own Value, so this test matches the circumference change.
                if (e.PropertyName == nameof(stemDiam1.Value) && !calcStemDiam1)
                {
                    calcStemDiam1 = true;
                    stemDiam1.Value = stemCirc1.Value.CircumferenceToDiameter();
                    stemDiam1.Validate(nameof(stemDiam1.ValueString));
                    calcStemDiam1 = false;
                }
            };

			// Stem 2 repeats the pattern of stem 1 with its own fields and its own guard flag.
			DecimalItemViewModel<TreeDto> stemDiam2 = new DecimalItemViewModel<TreeDto>(this,"StemDiam2", x => x.StemDiam2, (ii, val) => ii.StemDiam2 = val)
            {
                IsEnabled = !isGermanLocalization,
                Min = 0.00M,
                ForceVisibility = false
            }.Localize("StemDiam", "Title", "2");
			myGroup.AddItem(stemDiam2);
            IntegerItemViewModel<TreeDto> stemCirc2 = new IntegerItemViewModel<TreeDto>(this,"StemCirc2")
            {
                IsEnabled = isGermanLocalization,
                Min = 0,
                DisplayOnly = true,
                IsRequired = stemDiam2.IsMandatory,
                ForceVisibility = false
            }.Localize("StemCircumference", "Title", "2");
			myGroup.AddItem(stemCirc2);
            // Each pair needs its own flag so that a write inside one pair never blocks the sync
            // of another pair.
            bool calcStemDiam2 = false;
            stemDiam2.PropertyChanged += (o, e) => {
                if (e.PropertyName == nameof(stemDiam2.Value) && !calcStemDiam2)
                {
                    calcStemDiam2 = true;
                    stemCirc2.Value = stemDiam2.Value.DiameterToCircumference();
                    stemCirc2.Validate(nameof(stemCirc2.ValueString));
                    calcStemDiam2 = false;
                }
            };
            // This reverse handler writes TreeDto.StemDiam2 through the diameter item's setter,
            // just as pair 1 does.
            stemCirc2.PropertyChanged += (o, e) => {
                if (e.PropertyName == nameof(stemDiam2.Value) && !calcStemDiam2)
                {
                    calcStemDiam2 = true;
                    stemDiam2.Value = stemCirc2.Value.CircumferenceToDiameter();
                    stemDiam2.Validate(nameof(stemDiam2.ValueString));
                    calcStemDiam2 = false;
                }
            };

			// Stem 3 is the last diameter/circumference pair and follows the same scheme.
			DecimalItemViewModel<TreeDto> stemDiam3 = new DecimalItemViewModel<TreeDto>(this,"StemDiam3", x => x.StemDiam3, (ii, val) => ii.StemDiam3 = val)
            {
                IsEnabled = !isGermanLocalization,
                Min = 0.00M,
                ForceVisibility = false
            }.Localize("StemDiam", "Title", "3");
			myGroup.AddItem(stemDiam3);
            IntegerItemViewModel<TreeDto> stemCirc3 = new IntegerItemViewModel<TreeDto>(this,"StemCirc3")
            {
                IsEnabled = isGermanLocalization,
                Min = 0,
                DisplayOnly = true,
                IsRequired = stemDiam3.IsMandatory,
                ForceVisibility = false
            }.Localize("StemCircumference", "Title", "3");
			myGroup.AddItem(stemCirc3);
            // This guard belongs to pair 3 only. It is set and cleared around each
            // cross-assignment in the two handlers below.
            bool calcStemDiam3 = false;
            stemDiam3.PropertyChanged += (o, e) => {
                if (e.PropertyName == nameof(stemDiam3.Value) && !calcStemDiam3)
                {
                    calcStemDiam3 = true;
                    stemCirc3.Value = stemDiam3.Value.DiameterToCircumference();
                    stemCirc3.Validate(nameof(stemCirc3.ValueString));
                    calcStemDiam3 = false;
                }
            };
            stemCirc3.PropertyChanged += (o, e) => {
                if (e.PropertyName == nameof(stemDiam3.Value) && !calcStemDiam3)
                {
                    calcStemDiam3 = true;
                    stemDiam3.Value = stemCirc3.Value.CircumferenceToDiameter();
                    stemDiam3.Validate(nameof(stemDiam3.ValueString));
                    calcStemDiam3 = false;
                }
            };

            // CrownBase is enabled explicitly; several later items, such as the four crown
            // diameters, leave IsEnabled unset.
            DecimalItemViewModel<TreeDto> itemCrownBase = new DecimalItemViewModel<TreeDto>(this,"CrownBase", x => x.CrownBase, (ii, val) => ii.CrownBase = val)
            {
                IsEnabled = true,
                Min = 0.00M,
            };
			myGroup.AddItem(itemCrownBase);

            // The empty suffix gives the overall crown diameter the plain CrownDiam title. The
            // four numbered variants below reuse the same key with suffixes 1 to 4.
            DecimalItemViewModel<TreeDto> crownDiam = new DecimalItemViewModel<TreeDto>(this,"CrownDiam", x => x.CrownDiam, (ii, val) => ii.CrownDiam = val)
            {
                IsEnabled = true,
                Min = 0.00M,
            }.Localize("CrownDiam", "Title", "");
			myGroup.AddItem(crownDiam);

            // The numbered crown diameters are independent fields; nothing here derives CrownDiam
            // from them or the reverse.
            var crownDiam1 = new DecimalItemViewModel<TreeDto>(this, "CrownDiam1", x => x.CrownDiam1, (ii, val) => ii.CrownDiam1 = val)
            {
                Min = 0.00M,
            }.Localize("CrownDiam", "Title", "1");
			myGroup.AddItem(crownDiam1);
            var crownDiam2 = new DecimalItemViewModel<TreeDto>(this, "CrownDiam2", x => x.CrownDiam2, (ii, val) => ii.CrownDiam2 = val)
            {
                Min = 0.00M,
            }.Localize("CrownDiam", "Title", "2");
			myGroup.AddItem(crownDiam2);
            var crownDiam3 = new DecimalItemViewModel<TreeDto>(this, "CrownDiam3", x => x.CrownDiam3, (ii, val) => ii.CrownDiam3 = val)
            {
                Min = 0.00M,
            }.Localize("CrownDiam", "Title", "3");
			myGroup.AddItem(crownDiam3);
            var crownDiam4 = new DecimalItemViewModel<TreeDto>(this, "CrownDiam4", x => x.CrownDiam4, (ii, val) => ii.CrownDiam4 = val)
            {
                Min = 0.00M,
            }.Localize("CrownDiam", "Title", "4");
			myGroup.AddItem(crownDiam4);

            // Age class and the other lookup comboboxes bind the whole DTO object, not an id: the
            // getter returns it and the setter stores the chosen object.
            ComboboxItemViewModel<TreeDto, AgeClassDto> itemAgeClass = new ComboboxItemViewModel<TreeDto, AgeClassDto>(this,
                "AgeClass",
                Parent.Parent.Project.GetLookuptableData<AgeClassDto>(),
                x => x.AgeClassDto, (ii, val) => ii.AgeClassDto = val)
            {
                IsEnabled = true
            };
			myGroup.AddItem(itemAgeClass);

            // This field is display only: it has just a getter and IsReadOnly. A null date shows
            // as an empty string, otherwise as ToString("d"), the short date pattern of the
            // current culture.
            TextItemViewModel<TreeDto> itemInspectionDate = new TextItemViewModel<TreeDto>(this,"InspectionDate", x => x.InspectionDate.HasValue ? x.InspectionDate.Value.ToString("d") : string.Empty)
            {
                IsEnabled = true,
                IsReadOnly = true
            };
			myGroup.AddItem(itemInspectionDate);

            // The inspector is free text and can be edited, unlike FirstInspector below, which is
            // shown read-only.
            TextItemViewModel<TreeDto> itemInspector = new TextItemViewModel<TreeDto>(this,"Inspector", x => x.Inspector, (ii, val) => ii.Inspector = val)
            {
                IsEnabled = true
            };
			myGroup.AddItem(itemInspector);

            // The inspection cycle choices come from the project's InspectionCycleDto lookup
            // table, like the other combos in this group.
            ComboboxItemViewModel<TreeDto, InspectionCycleDto> inspectionCycle = new ComboboxItemViewModel<TreeDto, InspectionCycleDto>(this,
                "InspectionCycle",
                Parent.Parent.Project.GetLookuptableData<InspectionCycleDto>(),
                x => x.InspectionCycleDto, (ii, val) => ii.InspectionCycleDto = val)
            {
                IsEnabled = true
            };
            myGroup.AddItem(inspectionCycle);

			// The checkbox reads and writes the record's Cabling value directly.
			CheckboxItemViewModel<TreeDto> itemCabling = new CheckboxItemViewModel<TreeDto>(this,"Cabling", x => x.Cabling, (ii, val) => ii.Cabling = val)
            {
                IsEnabled = true
            };
			myGroup.AddItem(itemCabling);

			// Age and PlantingYear only enforce Min = 0. Nothing here checks them against each
			// other.
			IntegerItemViewModel<TreeDto> itemAge = new IntegerItemViewModel<TreeDto>(this,"Age", x => x.Age, (ii, val) => ii.Age = val)
            {
                Min = 0,
            };
			myGroup.AddItem(itemAge);

            ComboboxItemViewModel<TreeDto, BarkDto> itemBark = new ComboboxItemViewModel<TreeDto, BarkDto>(this,
                "Bark",
                Parent.Parent.Project.GetLookuptableData<BarkDto>(),
                x => x.BarkDto, (ii, val) => ii.BarkDto = val);
			myGroup.AddItem(itemBark);

			DecimalItemViewModel<TreeDto> itemBarkThickness = new DecimalItemViewModel<TreeDto>(this,"BarkThickness", x => x.BarkThickness, (ii, val) => ii.BarkThickness = val)
            {
                Min = 0.00M,
            };
			myGroup.AddItem(itemBarkThickness);

            ComboboxItemViewModel<TreeDto, CrownLevelDto> itemCrownLevel = new ComboboxItemViewModel<TreeDto, CrownLevelDto>(this,
                "CrownLevel",
                Parent.Parent.Project.GetLookuptableData<CrownLevelDto>(),
                x => x.CrownLevelDto, (ii, val) => ii.CrownLevelDto = val);
			myGroup.AddItem(itemCrownLevel);

            ComboboxItemViewModel<TreeDto, CrownSectorDto> itemCrownSector = new ComboboxItemViewModel<TreeDto, CrownSectorDto>(this,
                "CrownSector",
                Parent.Parent.Project.GetLookuptableData<CrownSectorDto>(),
                x => x.CrownSectorDto, (ii, val) => ii.CrownSectorDto = val);
			myGroup.AddItem(itemCrownSector);

            ComboboxItemViewModel<TreeDto, CrownShapeDto> itemCrownShape = new ComboboxItemViewModel<TreeDto, CrownShapeDto>(this,
                "CrownShape",
                Parent.Parent.Project.GetLookuptableData<CrownShapeDto>(),
                x => x.CrownShapeDto, (ii, val) => ii.CrownShapeDto = val);
			myGroup.AddItem(itemCrownShape);

			// GetValueOrDefault turns a missing EcoValue into 0 for the rating control. The button
			// descriptions are built from the EcoValueDto lookup table.
			RatingItemViewModel<TreeDto> itemEcoValue = new RatingItemViewModel<TreeDto>(this,"EcoValue", x => x.EcoValue.GetValueOrDefault(), (ii, val) => ii.EcoValue = val)
            {
                RatingButtonDescriptions = GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<EcoValueDto>()),
            };
			myGroup.AddItem(itemEcoValue);

            // This date is formatted like InspectionDate and has no setter, so it can never be
            // written back.
            TextItemViewModel<TreeDto> itemFirstInspectionDate = new TextItemViewModel<TreeDto>(this,"FirstInspectionDate", x => x.FirstInspectionDate.HasValue ? x.FirstInspectionDate.Value.ToString("d") : string.Empty)
            {
                IsReadOnly = true
            };
			myGroup.AddItem(itemFirstInspectionDate);

            // Only a getter is passed, so the first inspector is shown but never stored from this
            // item.
            TextItemViewModel<TreeDto> itemFirstInspector = new TextItemViewModel<TreeDto>(this,"FirstInspector", x => x.FirstInspector)
            {
                IsReadOnly = true
            };
			myGroup.AddItem(itemFirstInspector);

            // Unlike the two inspection dates, FellingDate is bound as plain text with a setter.
            // Whatever text is entered is assigned to the record as is.
            TextItemViewModel<TreeDto> itemFellingDate = new TextItemViewModel<TreeDto>(this,"FellingDate", x => x.FellingDate, (ii, val) => ii.FellingDate = val);
			myGroup.AddItem(itemFellingDate);

            // The three GPS fields are read-only strings. A null value shows as empty; otherwise
            // the value's ToString is used, which depends on the current culture's number format.
            TextItemViewModel<TreeDto> itemGpsLatitude = new TextItemViewModel<TreeDto>(this,"GpsLatitude", x => x.GpsLatitude.HasValue ? x.GpsLatitude.ToString() : string.Empty)
            {
                IsReadOnly = true
            };
			myGroup.AddItem(itemGpsLatitude);

            TextItemViewModel<TreeDto> itemGpsLongitude = new TextItemViewModel<TreeDto>(this,"GpsLongitude", x => x.GpsLongitude.HasValue ? x.GpsLongitude.ToString() : string.Empty)
            {
                IsReadOnly = true
            };
			myGroup.AddItem(itemGpsLongitude);

            TextItemViewModel<TreeDto> itemGpsHeight = new TextItemViewModel<TreeDto>(this,"GpsHeight", x => x.GpsHeight.HasValue ? x.GpsHeight.ToString() : string.Empty)
            {
                IsReadOnly = true
            };
			myGroup.AddItem(itemGpsHeight);

            // The owner combo offers every entry of the OwnerDto lookup table, with no filter,
            // unlike the species list.
            ComboboxItemViewModel<TreeDto, OwnerDto> owner = new ComboboxItemViewModel<TreeDto, OwnerDto>(this,
                "Owner",
                Parent.Parent.Project.GetLookuptableData<OwnerDto>(),
                x => x.OwnerDto, (ii, val) => ii.OwnerDto = val);
			myGroup.AddItem(owner);

			// PlantingYear allows any non-negative integer; no upper bound is set here.
			IntegerItemViewModel<TreeDto> itemPlantingYear = new IntegerItemViewModel<TreeDto>(this,"PlantingYear", x => x.PlantingYear, (ii, val) => ii.PlantingYear = val)
            {
                Min = 0,
            };
			myGroup.AddItem(itemPlantingYear);

            ComboboxItemViewModel<TreeDto, ProtectionStatusDto> protectionStatus = new ComboboxItemViewModel<TreeDto, ProtectionStatusDto>(this,
                "ProtectionStatus",
                Parent.Parent.Project.GetLookuptableData<ProtectionStatusDto>(),
                x => x.ProtectionStatusDto, (ii, val) => ii.ProtectionStatusDto = val);
			myGroup.AddItem(protectionStatus);

            ComboboxItemViewModel<TreeDto, RootSystemDto> rootSystem = new ComboboxItemViewModel<TreeDto, RootSystemDto>(this,
                "RootSystem",
                Parent.Parent.Project.GetLookuptableData<RootSystemDto>(),
                x => x.RootSystemDto, (ii, val) => ii.RootSystemDto = val);
			myGroup.AddItem(rootSystem);

            ComboboxItemViewModel<TreeDto, SafetyExpectationDto> safetyExpectation = new ComboboxItemViewModel<TreeDto, SafetyExpectationDto>(this,
                "SafetyExpectation",
                Parent.Parent.Project.GetLookuptableData<SafetyExpectationDto>(),
                x => x.SafetyExpectationDto, (ii, val) => ii.SafetyExpectationDto = val);
			myGroup.AddItem(safetyExpectation);

			DecimalItemViewModel<TreeDto> itemStemHeight = new DecimalItemViewModel<TreeDto>(this,"StemHeight", x => x.StemHeight, (ii, val) => ii.StemHeight = val)
            {
                Min = 0.00M,
            };
			myGroup.AddItem(itemStemHeight);

            ComboboxItemViewModel<TreeDto, TrafficFrequencyDto> trafficFrequency = new ComboboxItemViewModel<TreeDto, TrafficFrequencyDto>(this,
                "TrafficFrequency",
                Parent.Parent.Project.GetLookuptableData<TrafficFrequencyDto>(),
                x => x.TrafficFrequencyDto, (ii, val) => ii.TrafficFrequencyDto = val);
			myGroup.AddItem(trafficFrequency);

			// Group A is complete and goes first into the result.
			ret.Add(myGroup);

            #endregion

            #region Group B

            // Group B holds the status data and uses the StatusData localization key.
            InventoryItemBasicViewGroup groupStatusData = new InventoryItemBasicViewGroup("B") { ShortTitle = "B", IsEnabled = true };
            groupStatusData.Localize("StatusData", "Title");

            // The rating block spans the full width, capped at 1000. Its UserChangedValue event is
            // wired in group C, because the damage degree item it drives does not exist yet at
            // this point.
            RatingBlockViewModel itemRatingBlock = new RatingBlockViewModel(this, "RatingBlock")
            {
                IsEnabled = true,
                FullWidth = true,
                MaxWidth = 1000
            };
            groupStatusData.AddItem(itemRatingBlock);

			// The four damage checkboxes map one to one onto TreeDto booleans and do not feed the
			// total result calculation.
			CheckboxItemViewModel<TreeDto> damageFoliage = new CheckboxItemViewModel<TreeDto>(this,"DamageFoliage", x => x.DamageFoliage, (ii, val) => ii.DamageFoliage = val)
            {
                IsEnabled = true,
            };
			groupStatusData.AddItem(damageFoliage);

			CheckboxItemViewModel<TreeDto> damageTwigs = new CheckboxItemViewModel<TreeDto>(this,"DamageTwigs", x => x.DamageTwigs, (ii, val) => ii.DamageTwigs = val)
            {
                IsEnabled = true,
            };
			groupStatusData.AddItem(damageTwigs);

			CheckboxItemViewModel<TreeDto> damageBranches = new CheckboxItemViewModel<TreeDto>(this,"DamageBranches", x => x.DamageBranches, (ii, val) => ii.DamageBranches = val)
            {
                IsEnabled = true,
            };
			groupStatusData.AddItem(damageBranches);

			CheckboxItemViewModel<TreeDto> damageScaffolds = new CheckboxItemViewModel<TreeDto>(this,"DamageScaffolds", x => x.DamageScaffolds, (ii, val) => ii.DamageScaffolds = val)
            {
                IsEnabled = true,
            };
			groupStatusData.AddItem(damageScaffolds);

			// PublicSafety, like SecondaryCrownGrowth, is created without setting IsEnabled.
			CheckboxItemViewModel<TreeDto> publicSafety = new CheckboxItemViewModel<TreeDto>(this,"PublicSafety", x => x.PublicSafety, (ii, val) => ii.PublicSafety = val);
			groupStatusData.AddItem(publicSafety);

            ComboboxItemViewModel<TreeDto, CompactionDto> compaction = new ComboboxItemViewModel<TreeDto, CompactionDto>(this,
                "Compaction",
                Parent.Parent.Project.GetLookuptableData<CompactionDto>(),
                x => x.CompactionDto, (ii, val) => ii.CompactionDto = val)
            {
                IsEnabled = true
            };
			groupStatusData.AddItem(compaction);

            ComboboxItemViewModel<TreeDto, SurfaceSealingDto> surfaceSealing = new ComboboxItemViewModel<TreeDto, SurfaceSealingDto>(this,
                "SurfaceSealing",
                Parent.Parent.Project.GetLookuptableData<SurfaceSealingDto>(),
                x => x.SurfaceSealingDto, (ii, val) => ii.SurfaceSealingDto = val)
            {
                IsEnabled = true
            };
			groupStatusData.AddItem(surfaceSealing);

            ComboboxItemViewModel<TreeDto, TreeSiteDto> itemTreeSite = new ComboboxItemViewModel<TreeDto, TreeSiteDto>(this,
                "TreeSite",
                Parent.Parent.Project.GetLookuptableData<TreeSiteDto>(),
                x => x.TreeSiteDto, (ii, val) => ii.TreeSiteDto = val);
			groupStatusData.AddItem(itemTreeSite);

			// The money value accepts non-negative decimals; no currency handling is done here.
			DecimalItemViewModel<TreeDto> moneyValue = new DecimalItemViewModel<TreeDto>(this,"MoneyValue", x => x.MoneyValue, (ii, val) => ii.MoneyValue = val)
            {
                Min = 0.00M,
            };
			groupStatusData.AddItem(moneyValue);

			// The stem count must be at least 1. It is not tied to the three stem diameter pairs
			// in group A.
			IntegerItemViewModel<TreeDto> itemStemCount = new IntegerItemViewModel<TreeDto>(this,"StemCount", x => x.StemCount, (ii, val) => ii.StemCount = val)
            {
                Min = 1,
            };
			groupStatusData.AddItem(itemStemCount);

			// The pathogens item takes only the view model and no getter or setter, so it reaches
			// the record by its own means.
			PathogensItemViewModel pathogens = new PathogensItemViewModel(this) { IsEnabled = true};
			groupStatusData.AddItem(pathogens);

            ComboboxItemViewModel<TreeDto, BranchesDto> branches = new ComboboxItemViewModel<TreeDto, BranchesDto>(this,
                "Branches",
                Parent.Parent.Project.GetLookuptableData<BranchesDto>(),
                x => x.BranchesDto, (ii, val) => ii.BranchesDto = val);
			groupStatusData.AddItem(branches);

            ComboboxItemViewModel<TreeDto, BudQuantityDto> budQuantity = new ComboboxItemViewModel<TreeDto, BudQuantityDto>(this,
                "BudQuantity",
                Parent.Parent.Project.GetLookuptableData<BudQuantityDto>(),
                x => x.BudQuantityDto, (ii, val) => ii.BudQuantityDto = val);
			groupStatusData.AddItem(budQuantity);

            ComboboxItemViewModel<TreeDto, LocationDto> location = new ComboboxItemViewModel<TreeDto, LocationDto>(this,
                "Location",
                Parent.Parent.Project.GetLookuptableData<LocationDto>(),
                x => x.LocationDto, (ii, val) => ii.LocationDto = val);
			groupStatusData.AddItem(location);

			CheckboxItemViewModel<TreeDto> secondaryCrownGrowth = new CheckboxItemViewModel<TreeDto>(this,"SecondaryCrownGrowth", x => x.SecondaryCrownGrowth, (ii, val) => ii.SecondaryCrownGrowth = val);
			groupStatusData.AddItem(secondaryCrownGrowth);

			// Group B goes second into the result.
			ret.Add(groupStatusData);

            #endregion

            #region Group C

            // Group C collects the result ratings and the total, titled by the ResultData key.
            InventoryItemBasicViewGroup groupResultData = new InventoryItemBasicViewGroup("C") { ShortTitle = "C", IsEnabled = true };
            groupResultData.Localize("ResultData", "Title");

			// Each rating item reads a nullable value as 0 when it is missing and gets its button
			// descriptions from its own lookup table, here CodominantsDto.
			RatingItemViewModel<TreeDto> codominants = new RatingItemViewModel<TreeDto>(this,"Codominants", x => x.Codominants.GetValueOrDefault(), (ii, val) => ii.Codominants = val) { IsEnabled = true };
            codominants.RatingButtonDescriptions = GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<CodominantsDto>());
			groupResultData.AddItem(codominants);

            ComboboxItemViewModel<TreeDto, CodominantsDescriptionDto> codominantsDescription = new ComboboxItemViewModel<TreeDto, CodominantsDescriptionDto>(this,
                "CodominantsDescription",
                Parent.Parent.Project.GetLookuptableData<CodominantsDescriptionDto>(),
                x => x.CodominantsDescriptionDto, (ii, val) => ii.CodominantsDescriptionDto = val);
			groupResultData.AddItem(codominantsDescription);

			RatingItemViewModel<TreeDto> deadwood = new RatingItemViewModel<TreeDto>(this,"Deadwood", x => x.Deadwood.GetValueOrDefault(), (ii, val) => ii.Deadwood = val) { IsEnabled = true };
            deadwood.RatingButtonDescriptions = GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<DeadwoodDto>());
			groupResultData.AddItem(deadwood);

			RatingItemViewModel<TreeDto> reducedStability = new RatingItemViewModel<TreeDto>(this,"ReducedStability", x => x.ReducedStability.GetValueOrDefault(), (ii, val) => ii.ReducedStability = val) { IsEnabled = true };
            reducedStability.RatingButtonDescriptions = GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<ReducedStabilityDto>());
            groupResultData.AddItem(reducedStability);

			RatingItemViewModel<TreeDto> vitality = new RatingItemViewModel<TreeDto>(this,"Vitality", x => x.Vitality.GetValueOrDefault(), (ii, val) => ii.Vitality = val) { IsEnabled = true };
            vitality.RatingButtonDescriptions = GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<VitalityDto>());
            groupResultData.AddItem(vitality);

            RatingItemViewModel<TreeDto> damageDegree = new RatingItemViewModel<TreeDto>(this,"DamageDegree", x => x.DamageDegree.GetValueOrDefault(), (ii, val) => ii.DamageDegree = val) { IsEnabled = true };
            damageDegree.RatingButtonDescriptions = GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<DamageDegreeDto>());
            groupResultData.AddItem(damageDegree);

			// TotalResult is both a target and an input. It is rewritten by UpdateTotalResult when
			// any of the six ratings change, and the user can also set it directly.
			RatingItemViewModel<TreeDto> totalResult = new RatingItemViewModel<TreeDto>(this,"TotalResult", x => x.TotalResult.GetValueOrDefault(), (ii, val) => ii.TotalResult = val) { IsEnabled = true };
            totalResult.RatingButtonDescriptions = GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<TotalResultDto>());
            // Only a change made by the user triggers SetTotalResultAlert, and it receives the new
            // value from the event args.
            totalResult.UserChangedValue += (o, e) =>
            {
                SetTotalResultAlert(e.NewValue);
            };
            groupResultData.AddItem(totalResult);

            // When the user changes the rating block, the highest value it reports is copied into
            // damageDegree. This subscription is placed here because damageDegree is only created
            // in this group.
            itemRatingBlock.UserChangedValue += (o, e) =>
            {
                damageDegree.Value = e.MaxValue;
            };

            ComboboxItemViewModel<TreeDto, LongevityDto> longevity = new ComboboxItemViewModel<TreeDto, LongevityDto>(this,
                "Longevity",
                Parent.Parent.Project.GetLookuptableData<LongevityDto>(),
                x => x.LongevityDto, (ii, val) => ii.LongevityDto = val)
            {
                IsEnabled = true
            };
			groupResultData.AddItem(longevity);

            // Height NaN leaves the comments box to size itself to its text, MaxHeight stops it at
            // 200, and FullWidth lets it span the row.
            TextItemViewModel<TreeDto> itemComments = new TextItemViewModel<TreeDto>(this,"Comments", x => x.Comments, (ii, val) => ii.Comments = val)
            {
                IsEnabled = true,
                AllowMultiline = true,
                FullWidth = true,
                Height = double.NaN,
                MaxHeight = 200
            };
			groupResultData.AddItem(itemComments);

			// Vigor is created last among the ratings because the total result handlers below
			// capture it. A lambda may only use a local that is already declared and assigned.
			RatingItemViewModel<TreeDto> vigor = new RatingItemViewModel<TreeDto>(this,"Vigor", x => x.Vigor.GetValueOrDefault(), (ii, val) => ii.Vigor = val);
            vigor.RatingButtonDescriptions = GetDescriptionsForRatingItem(Parent.Parent.Project.GetLookuptableData<VigorDto>());
			groupResultData.AddItem(vigor);

            //Responsible for calculation of total result
            codominants.UserChangedValue += (o, e) => UpdateTotalResult(totalResult, codominants, deadwood, vigor, reducedStability, vitality, damageDegree);
            // Every handler passes the same seven items, so the total is always computed from all
            // six current ratings, whichever one changed. For example, when the user picks a new
            // deadwood rating, UpdateTotalResult receives the current codominants, deadwood,
            // vigor, reduced stability, vitality and damage degree items and writes into
            // totalResult.
            deadwood.UserChangedValue += (o, e) => UpdateTotalResult(totalResult, codominants, deadwood, vigor, reducedStability, vitality, damageDegree);
            vigor.UserChangedValue += (o, e) => UpdateTotalResult(totalResult, codominants, deadwood, vigor, reducedStability, vitality, damageDegree);
            reducedStability.UserChangedValue += (o, e) => UpdateTotalResult(totalResult, codominants, deadwood, vigor, reducedStability, vitality, damageDegree);
            vitality.UserChangedValue += (o, e) => UpdateTotalResult(totalResult, codominants, deadwood, vigor, reducedStability, vitality, damageDegree);
            damageDegree.UserChangedValue += (o, e) => UpdateTotalResult(totalResult, codominants, deadwood, vigor, reducedStability, vitality, damageDegree);

            // Group C goes third into the result, after all of its cross-item handlers are
            // attached.
            ret.Add(groupResultData);

            #endregion

            #region Group D

            // Group D gathers the tree work item and the stem observation combos.
            InventoryItemBasicViewGroup groupTreeWork = new InventoryItemBasicViewGroup("D") { ShortTitle = "D", IsEnabled = true };
            groupTreeWork.Localize("BasicGroupTreeWork", "Title");

            // This work item gets only the view model, no property lambdas. CanMoveToAnotherGroup
            // = false keeps it in group D.
            WorkItemViewModel<TreeDto> itemGrowthControl = new WorkItemViewModel<TreeDto>(this)
            {
                IsEnabled = true,
                CanMoveToAnotherGroup = false
            };
			groupTreeWork.AddItem(itemGrowthControl);

            // The three stem combos in this group are created without IsEnabled set.
            ComboboxItemViewModel<TreeDto, StemFluxDto> itemStemFlux = new ComboboxItemViewModel<TreeDto, StemFluxDto>(this,
                "StemFlux",
                Parent.Parent.Project.GetLookuptableData<StemFluxDto>(),
                x => x.StemFluxDto, (ii, val) => ii.StemFluxDto = val);
            groupTreeWork.AddItem(itemStemFlux);

            ComboboxItemViewModel<TreeDto, StemGrowthDto> itemStemGrowth = new ComboboxItemViewModel<TreeDto, StemGrowthDto>(this,
                "StemGrowth",
                Parent.Parent.Project.GetLookuptableData<StemGrowthDto>(),
                x => x.StemGrowthDto, (ii, val) => ii.StemGrowthDto = val);
            groupTreeWork.AddItem(itemStemGrowth);

            ComboboxItemViewModel<TreeDto, StemSpreclesDto> itemStemSprecles = new ComboboxItemViewModel<TreeDto, StemSpreclesDto>(this,
                "StemSprecles",
                Parent.Parent.Project.GetLookuptableData<StemSpreclesDto>(),
                x => x.StemSpreclesDto, (ii, val) => ii.StemSpreclesDto = val);
            groupTreeWork.AddItem(itemStemSprecles);

            // Group D goes fourth into the result.
            ret.Add(groupTreeWork);

            #endregion

            #region Group E

            // Group E is the last group and is titled by the OtherItems key.
            InventoryItemBasicViewGroup groupOtherKeys = new InventoryItemBasicViewGroup("E") { ShortTitle = "E", IsEnabled = true };
            groupOtherKeys.Localize("OtherItems", "Title");

            // InitUdf runs before any combo is added, so whatever it puts into the group comes
            // ahead of the lookup fields that follow.
            InitUdf<TreeDto>(groupOtherKeys);

            // AbioticDamage is created without IsEnabled; AmenityValue, the next combo, sets it to
            // true.
            ComboboxItemViewModel<TreeDto, AbioticDamageDto> abioticDamage = new ComboboxItemViewModel<TreeDto, AbioticDamageDto>(this,
                "AbioticDamage",
                Parent.Parent.Project.GetLookuptableData<AbioticDamageDto>(),
                x => x.AbioticDamageDto, (ii, val) => ii.AbioticDamageDto = val);
            groupOtherKeys.AddItem(abioticDamage);

            ComboboxItemViewModel<TreeDto, AmenityValueDto> amenityValue = new ComboboxItemViewModel<TreeDto, AmenityValueDto>(this,
                "AmenityValue",
                Parent.Parent.Project.GetLookuptableData<AmenityValueDto>(),
                x => x.AmenityValueDto, (ii, val) => ii.AmenityValueDto = val)
            {
                IsEnabled = true
            };
            groupOtherKeys.AddItem(amenityValue);

            ComboboxItemViewModel<TreeDto, BioticDamageDto> bioticDamage = new ComboboxItemViewModel<TreeDto, BioticDamageDto>(this,
                "BioticDamage",
                Parent.Parent.Project.GetLookuptableData<BioticDamageDto>(),
                x => x.BioticDamageDto, (ii, val) => ii.BioticDamageDto = val);
            groupOtherKeys.AddItem(bioticDamage);

            ComboboxItemViewModel<TreeDto, DefoliationDto> defoliation = new ComboboxItemViewModel<TreeDto, DefoliationDto>(this,
                "Defoliation",
                Parent.Parent.Project.GetLookuptableData<DefoliationDto>(),
                x => x.DefoliationDto, (ii, val) => ii.DefoliationDto = val);
            groupOtherKeys.AddItem(defoliation);

            ComboboxItemViewModel<TreeDto, HabitatDto> habitat = new ComboboxItemViewModel<TreeDto, HabitatDto>(this,
                "Habitat",
                Parent.Parent.Project.GetLookuptableData<HabitatDto>(),
                x => x.HabitatDto, (ii, val) => ii.HabitatDto = val);
            groupOtherKeys.AddItem(habitat);

            ComboboxItemViewModel<TreeDto, HabitatValueDto> habitatValue = new ComboboxItemViewModel<TreeDto, HabitatValueDto>(this,
                "HabitatValue",
                Parent.Parent.Project.GetLookuptableData<HabitatValueDto>(),
                x => x.HabitatValueDto, (ii, val) => ii.HabitatValueDto = val);
            groupOtherKeys.AddItem(habitatValue);

            ComboboxItemViewModel<TreeDto, HealthHazardDto> healthHazard = new ComboboxItemViewModel<TreeDto, HealthHazardDto>(this,
                "HealthHazard",
                Parent.Parent.Project.GetLookuptableData<HealthHazardDto>(),
                x => x.HealthHazardDto, (ii, val) => ii.HealthHazardDto = val);
            groupOtherKeys.AddItem(healthHazard);

            ComboboxItemViewModel<TreeDto, HistoricalValueDto> historicalValue = new ComboboxItemViewModel<TreeDto, HistoricalValueDto>(this,
                "HistoricalValue",
                Parent.Parent.Project.GetLookuptableData<HistoricalValueDto>(),
                x => x.HistoricalValueDto, (ii, val) => ii.HistoricalValueDto = val);
            groupOtherKeys.AddItem(historicalValue);

            ComboboxItemViewModel<TreeDto, NeighborhoodDto> neighborhood = new ComboboxItemViewModel<TreeDto, NeighborhoodDto>(this,
                "Neighborhood",
                Parent.Parent.Project.GetLookuptableData<NeighborhoodDto>(),
                x => x.NeighborhoodDto, (ii, val) => ii.NeighborhoodDto = val);
            groupOtherKeys.AddItem(neighborhood);

            ComboboxItemViewModel<TreeDto, ShootGrowthDto> shootGrowth = new ComboboxItemViewModel<TreeDto, ShootGrowthDto>(this,
                "ShootGrowth",
                Parent.Parent.Project.GetLookuptableData<ShootGrowthDto>(),
                x => x.ShootGrowthDto, (ii, val) => ii.ShootGrowthDto = val);
            groupOtherKeys.AddItem(shootGrowth);

            ComboboxItemViewModel<TreeDto, ShootLengthDto> shootLength = new ComboboxItemViewModel<TreeDto, ShootLengthDto>(this,
                "ShootLength",
                Parent.Parent.Project.GetLookuptableData<ShootLengthDto>(),
                x => x.ShootLengthDto, (ii, val) => ii.ShootLengthDto = val);
            groupOtherKeys.AddItem(shootLength);

            ComboboxItemViewModel<TreeDto, ShootPatternDto> shootPattern = new ComboboxItemViewModel<TreeDto, ShootPatternDto>(this,
                "ShootPattern",
                Parent.Parent.Project.GetLookuptableData<ShootPatternDto>(),
                x => x.ShootPatternDto, (ii, val) => ii.ShootPatternDto = val);
            groupOtherKeys.AddItem(shootPattern);

            ComboboxItemViewModel<TreeDto, TreeAssociateDto> treeAssociate = new ComboboxItemViewModel<TreeDto, TreeAssociateDto>(this,
                "TreeAssociate",
                Parent.Parent.Project.GetLookuptableData<TreeAssociateDto>(),
                x => x.TreeAssociateDto, (ii, val) => ii.TreeAssociateDto = val);
            groupOtherKeys.AddItem(treeAssociate);

            // Group E is appended last, which completes the A to E order.
            ret.Add(groupOtherKeys);

            #endregion

            // A new list is built on every call, so calling the method again creates fresh items
            // and subscriptions rather than reusing earlier ones.
            return ret;
        }
        #endregion
    }
}
