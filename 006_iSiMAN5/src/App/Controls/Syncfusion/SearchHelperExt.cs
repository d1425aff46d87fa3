/*
 * Search helper that can require a cell's formatted value to equal the search text exactly,
 * instead of using the base matching.
 */
using Syncfusion.UI.Xaml.Grid;

namespace iSiMAN5.App.Controls.Syncfusion
{
    internal class SearchHelperExt : SearchHelper
    {
        public SearchHelperExt(SfDataGrid datagrid) : base(datagrid)
        {

        }

        public bool EqualsSearch { get; set; }

        protected override bool MatchSearchText(GridColumn column, object record)
        {
            // Without a view, or with empty search text, nothing matches.
            if (DataGrid.View == null || string.IsNullOrEmpty(SearchText))
                return false;

            if (EqualsSearch)
            {
                var txt = Provider.GetFormattedValue(record, column.MappingName);
                if (!AllowCaseSensitiveSearch)
                {
                    if (txt == null) return false;
                    // Case is ignored by lower-casing both sides in the current culture, so "ABC"
                    // matches "abc" but "abcd" does not.
                    return txt.ToString().ToLower().Equals(SearchText.ToString().ToLower());
                }
                else
                {
                    if (txt == null) return false;
                    return txt.ToString().Equals(SearchText.ToString());
                }
            }

            return base.MatchSearchText(column, record);
        }
    }
}
