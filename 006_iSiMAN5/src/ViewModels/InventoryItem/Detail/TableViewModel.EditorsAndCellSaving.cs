/*
 * Chooses, for each grid row, which species or work-technology list a drop-down editor shows,
 * using the inventory item type read from the row itself or from the inventory item it belongs to.
 * Rating columns are built as right-aligned drop-downs. Their entries pair a code and a text with
 * a description tooltip looked up by that code. Deletion walks the visible columns one by one and
 * saves each through its own repository. After each column it refreshes the detached map data and,
 * when level inspection and auto inspection dates are both on, the levels control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using ImageProcessor;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Interfaces;
using static iSiMAN5.App.Program;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using log4net;
using Microsoft.Win32;
using NaturalSort.Extension;
using Syncfusion.UI.Xaml.Grid;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    internal partial class TableViewModel : InventoryItemViewBase, IViewAware
    {
        #region Table view sort 
        /// <summary>
        /// Current-culture comparer with natural ordering of digit runs, so "Tree 2" sorts before
        /// "Tree 10" instead of after it.
        /// </summary>
        private static readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();

        // this selector will be used by the ComboBox editors in this view model:
        // it is a means to select the appropriate itemssource based on the value of a root entity.
        private class PlantSpeciesItemsSourceSelector : IItemsSourceSelector
        {
            /// <summary>
            /// The owning view model's per-type lists are read at each call, so a list field
            /// replaced there is picked up by the next editor that asks.
            /// </summary>
            private readonly TableViewModel _vm;

            public PlantSpeciesItemsSourceSelector(TableViewModel vm)
            {
                _vm = vm;
            }

            public IEnumerable GetItemsSource(object record, object dataContext)
            {
                // The type stays null for any other record kind, and the editor then gets a null
                // items source.
                InventoryItemTypes? type = null;

                switch (record)
                {
                    case InventoryItemTableDto item:
                        type = item.Type;
                        break;
                    case GroupPlantSpeciesTableDto plantSpecies:
                        type = plantSpecies.InventoryItem.Type;
                        break;
                }

                if (type.HasValue)
                {
                    // Each of the four item types maps to its own species list; any other enum
                    // value yields null, the same as an unrecognised record.
                    return type switch
                    {
                        InventoryItemTypes.Tree => _vm._treeSpecies,
                        InventoryItemTypes.TreeGroup => _vm._treeGroupSpecies,
                        InventoryItemTypes.Shrub => _vm._shrubSpecies,
                        InventoryItemTypes.ShrubGroup => _vm._shrubGroupSpecies,
                        _ => null,
                    };
                }

                return null;
            }
        }

        // this selector will be used by the ComboBox editors in this view model:
        // it is a means to select the appropriate itemssource based on the value of a root entity.
        private class TechnologyItemsSourceSelector : IItemsSourceSelector
        {
            private readonly TableViewModel _vm;

            public TechnologyItemsSourceSelector(TableViewModel vm)
            {
                _vm = vm;
            }

            public IEnumerable GetItemsSource(object record, object dataContext)
            {
                InventoryItemTypes? type = null;

                // Only inventory item rows and work rows resolve a type here; a plant species row
                // gets no technology list.
                switch (record)
                {
                    case InventoryItemTableDto item:
                        type = item.Type;
                        break;
                    case WorkTableDto work:
                        type = work.InventoryItem.Type;
                        break;
                }

                if (type.HasValue)
                {
                    return type switch
                    {
                        InventoryItemTypes.Tree => _vm._treeTechnologies,
                        InventoryItemTypes.TreeGroup => _vm._treeGroupTechnologies,
                        InventoryItemTypes.Shrub => _vm._shrubTechnologies,
                        InventoryItemTypes.ShrubGroup => _vm._shrubGroupTechnologies,
                        _ => null,
                    };
                }

                return null;
            }
        }

        // TableColumn doesn't support association with BooleanPictureConverter, but it does support an association with BooleanToVisibilityConverter
        // in order to display/hide TextBlock s containing rating values. Rating values used to have the same icon as boolean values, but now they
        // have their own format, thus necessitating a two textblock per value scenario.
        private static TableColumn GetRatingColumn(string id, IEnumerable ratingValues, TableColumn.RatingUpdateFields updateField)
        {
            // The cell stores the integer Value of the chosen entry while showing its Text.
            // IsRatingColumn marks the column for rating formatting rather than boolean
            // formatting.
            return new TableColumn(id, TableColumn.Tables.InventoryItem, true, null)
            {
                ColumnType = TableColumn.ColumnTypes.DropDown,
                DropDownItems = ratingValues,
                DropDownDisplayMemberPath = "Text",
                DropDownValueMemberPath = "Value",
                TextAlignment = TextAlignment.Right,
                AutoUpdateField = updateField,
                IsRatingColumn = true
            };
        }

        private static IEnumerable GetRatingValuesWithDescription<T>(List<ListBoxTextItem<int>> ratingValues, IList<T> descriptions) where T : IIntCodedLookuptableDto
        {
            // A new list is filled so the caller's rating items are left unchanged. For example,
            // an item with Value 3 gets the Description of the first description whose Code is 3,
            // or a null tooltip when no code matches.
            var rvs = new List<ListBoxTextItem<int>>();
            foreach (var item in ratingValues)
            {
                rvs.Add(new ListBoxTextItem<int>()
                {
                    Value = item.Value,
                    Text = item.Text,
                    ToolTip = descriptions.Where(x => x.Code == item.Value).Select(x => x.Description).FirstOrDefault()
                });
            }

            return rvs;
        }

        /// <summary>
        /// Runs one save per visible column rather than one save for the whole item. Each column
        /// succeeds or fails on its own.
        /// </summary>
        private async Task SaveCellData(InventoryItemTableDto inventoryItem, List<TableColumn> visibleColumns)
        {
            foreach (var column in visibleColumns)
            {
                try
                {
                    // This stays null outside the Work display. In Work display it holds every
                    // loaded row sharing the item's Guid, so the save can act on all of them
                    // together.
                    List<InventoryItemTableDto> observableWorkChoices = default;
                    if (DisplayType == DisplayTypes.Single)
                    {
                        observableWorkChoices = InventoryItems.Where(x => x.Guid == inventoryItem.Guid).ToList();
                    }

                    // A fresh repository is opened and disposed for each column's save.
                    using (var repository = GetRepository())
                    {
                        await inventoryItem.Save(column, repository, observableWorkChoices, Parent.Parent.AutoInspectionDate);

                        // The map refresh runs after every column, so the map reflects each
                        // partial change as it is saved.
                        Parent.RefreshDetachedMapData();

                        // in this view model, the DetailedView insp date refers to the date on the range line, which signifies whether to include an inventory item in the range or not
                        // this value doesn't have a corresponding inventory item table column, however. It is an additional column added to the Table View collections.
                        // when a value is entered in the autoinspdate column in this view model, a refresh must be triggered elsewhere because the 
                        // range line might need to be updated to match the value entered/updated/ or removed.
                        if (App.Program.Settings.LevelsInspection && Parent.Parent.AutoInspectionDate)
                            await (Parent.Parent.LevelsControl.Refresh());
                    }
                }
                catch (Exception exception)
                {
                    // The error is logged and the loop continues with the next column, which can
                    // leave the item only partly saved.
                    Log.Error(exception);
                }
            }
        }

        private async Task SaveCellData(ITableViewDto dto, List<TableColumn> visibleColumns)
        {
            foreach (var column in visibleColumns)
            {
                try
                {
                    // Stays null unless Work display is active and the row comes from the
                    // inventory item or Udf table. Other tables save without the matching item
                    // rows.
                    List<InventoryItemTableDto> observableWorkChoices = default;
                    if (DisplayType == DisplayTypes.Single)
                    {
                        if (dto.DatabaseTable == TableColumn.Tables.InventoryItem || dto.DatabaseTable == TableColumn.Tables.Udf)
                        {
                            observableWorkChoices = InventoryItems.Where(x => x.Guid == dto.Guid).ToList();
                        }
                    }

                    using (var repository = GetRepository())
                    {
                        await dto.Save(column, repository, observableWorkChoices, Parent.Parent.AutoInspectionDate);
                        // Once a save leaves the owning inventory item non-active, the item is
                        // taken out of the table, together with every row sharing its Guid when
                        // those were gathered. This check runs after every column, not only the
                        // last one.
                        if (dto.InventoryItem.RecordState != RecordStates.Active)
                        {
                            InventoryItems.Remove(dto.InventoryItem);
                            if (observableWorkChoices != null)
                            {
                                foreach (var ic in observableWorkChoices)
                                    InventoryItems.Remove(ic);
                            }
                        }

                        Parent.RefreshDetachedMapData();
                        // The range line may depend on the value just saved, so the levels are
                        // refreshed here for the same reason as in the inventory item overload
                        // above.
                        if (App.Program.Settings.LevelsInspection && Parent.Parent.AutoInspectionDate)
                            await (Parent.Parent.LevelsControl.Refresh());
                    }
                }
                catch (Exception exception)
                {
                    // The error is logged per column and the loop goes on, so later columns are
                    // still saved even though an earlier one failed.
                    Log.Error(exception);
                }
            }
        }
        #endregion
    }
}
