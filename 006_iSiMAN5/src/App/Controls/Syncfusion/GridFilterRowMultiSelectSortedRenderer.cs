/*
 * Multi-select filter row renderer that re-sorts the filter choices by display text in natural,
 * culture-aware order once the base binding is set up, so "Item 2" comes before "Item 10".
 */
using NaturalSort.Extension;
using CalroNia.Wpf.Extensions;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.RowFilter;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace iSiMAN5.App.Controls.Syncfusion
{
    internal class GridFilterRowMultiSelectSortedRenderer : GridFilterRowMultiSelectRenderer
    {
        private static readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();

        protected override void InitializeEditBinding(ComboBoxAdv uiElement, DataColumnBase dataColumn)
        {
            base.InitializeEditBinding(uiElement, dataColumn);
            if (uiElement?.ItemsSource is IList<FilterRowElement> elements)
            {
                var sortedElements = elements.OrderBy(x => x.DisplayText, _comparer).ToList();
                // The sorted copy replaces the items source, so the list built by the base class
                // is left as it is.
                uiElement.ItemsSource = sortedElements;
            }
        }
    }
}
