/*
 * Multi-select filter row renderer that sorts the filter choices naturally and puts an extra "all
 * except" entry first. Picking that entry replaces the selection with every choice whose display
 * text does not start with the given prefix. The previous selection is kept between changes to
 * tell a fresh pick of the entry from a later change.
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
    internal class GridFilterRowMultiSelectExceptRenderer : GridFilterRowMultiSelectRenderer
    {
        #region Fields

        private readonly FilterRowElement _allExceptElement;
        private List<FilterRowElement> _lastSelected = new List<FilterRowElement>();
        /// <summary>
        /// Natural ordering puts "Item 2" before "Item 10", which ordinal ordering would not.
        /// </summary>
        private static readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();

        #endregion

        #region Ctor

        public GridFilterRowMultiSelectExceptRenderer(string exceptStartsWith, string itemLabel)
        {
            _allExceptElement = new FilterRowElement
            {
                ActualValue = exceptStartsWith,
                DisplayText = itemLabel
            };
        }

        #endregion

        #region Overrides

        protected override void InitializeEditBinding(ComboBoxAdv uiElement, DataColumnBase dataColumn)
        {
            base.InitializeEditBinding(uiElement, dataColumn);

            // The containment check keeps the entry from being inserted twice into a list that
            // already holds it.
            if (uiElement?.ItemsSource is IList<FilterRowElement> elements && !elements.Contains(_allExceptElement))
            {
                var sortedElements = elements.OrderBy(x => x.DisplayText, _comparer).ToList();

                sortedElements.Insert(0, _allExceptElement);
                uiElement.ItemsSource = sortedElements;
            }
        }

        protected override void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBoxAdv comboBoxAdv)
            {
                if (comboBoxAdv.ItemsSource is IList<FilterRowElement> itemsSource)
                {
                    var currentSelected = comboBoxAdv.SelectedItems.Cast<FilterRowElement>().ToList();
                    // When every choice is selected, the selection is left as it is.
                    if (currentSelected.Count < itemsSource.Count)
                    {
                        // If the entry was already selected before this change, it is dropped on
                        // the next change, so it acts once rather than staying ticked.
                        if (_lastSelected.Contains(_allExceptElement))
                        {
                            if (currentSelected.Contains(_allExceptElement))
                            {
                                currentSelected.Remove(_allExceptElement);
                                comboBoxAdv.SelectedItems = currentSelected.ToObservableCollection();
                            }
                        }
                        else if (currentSelected.Contains(_allExceptElement))
                        {
                            // With prefix "X" and choices "A", "X1" and "B", picking the entry
                            // selects "A" and "B". The entry itself is included only if its label
                            // does not start with the prefix.
                            currentSelected = itemsSource.Where(x => !x.DisplayText.StartsWith(_allExceptElement.ActualValue!.ToString())).ToList();
                            comboBoxAdv.SelectedItems = currentSelected.ToObservableCollection();
                        }
                    }

                    // Kept so that the next change can tell whether the entry was just picked.
                    _lastSelected = currentSelected;
                }
            }

            base.OnComboBoxSelectionChanged(sender, e);
        }

        #endregion
    }
}
