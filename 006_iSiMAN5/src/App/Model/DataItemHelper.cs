/*
 * Builds the list of selectable data items for a project from the table view's column groups,
 * flattening all groups into one list ordered by table. Each column becomes a DataItem that copies
 * the column's settings. Its title is localized when the column carries a title key, and some
 * tables add a localized table title that prefixes the displayed name.
 */
using System.Collections.Generic;
using System.Linq;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.ViewModels.InventoryItem.Detail;

namespace iSiMAN5.App.Model
{
    internal static class DataItemHelper
    {
        public static List<DataItem> GetDataItems(ProjectDto project)
        {
            var items = new List<DataItem>();

            // OrderBy is stable, so columns of one table keep their group order while the tables
            // follow their enum order.
            var columns = TableViewModel.GetColumnGroups(project, null).SelectMany(x => x.Items).OrderBy(x => x.DatabaseTable).ToList();
            foreach (var column in columns)
            {
                var title = column.Title;
                string tableTitle = null;

                // Only these tables get a table title; columns of any other table show their title
                // without a prefix. The enum name serves as the key given to Localize, except that
                // GroupPlantSpecies uses "Group".
                switch (column.DatabaseTable)
                {
                    case TableColumn.Tables.Project:
                        tableTitle = nameof(TableColumn.Tables.Project);
                        break;
                    case TableColumn.Tables.Level:
                        tableTitle = nameof(TableColumn.Tables.Level);
                        break;
                    case TableColumn.Tables.Udf:
                        tableTitle = nameof(TableColumn.Tables.Udf);
                        break;
                    case TableColumn.Tables.TreeWork:
                        tableTitle = nameof(TableColumn.Tables.TreeWork);
                        break;
                    case TableColumn.Tables.Pathogen:
                        tableTitle = nameof(TableColumn.Tables.Pathogen);
                        break;
                    case TableColumn.Tables.GroupPlantSpecies:
                        tableTitle = "Group";
                        break;
                }

                // Passing the column as the source copies its drop-down, type, reflection, id,
                // alias and rating settings into the new item.
                var item = new DataItem(column.DatabaseTable, column.DatabaseColumnName, title, column);

                // Title starts as the column's own title and goes through Localize only when a
                // title key exists.
                if (column.TitleKey != null)
                {
                    item.Localize(column.TitleKey, nameof(item.Title));
                }

                if (tableTitle != null)
                {
                    item.Localize(tableTitle, nameof(item.TableTitle));
                }

                items.Add(item);
            }

            return items;
        }
    }
}
