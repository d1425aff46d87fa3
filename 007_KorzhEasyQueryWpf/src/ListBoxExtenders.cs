/*
 * Attached property that makes a ListBox scroll to its last row whenever rows are added to its
 * XRowList items source. Setting the property on the ListBox hooks a handler to the list's
 * CollectionChanged event; that handler calls OnAutoScrollToLastItem for each add.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Korzh.EasyQuery.Wpf
{
    public class ListBoxExtenders : DependencyObject
    {
        public static readonly DependencyProperty AutoScrollToLastItemProperty =
            DependencyProperty.RegisterAttached("AutoScrollToLastItem",
                                                typeof (bool),
                                                typeof (ListBoxExtenders),
                                                new UIPropertyMetadata(false, OnAutoScrollToLastItemChanged));

        private static readonly DependencyProperty ScrollHandlerProperty =
            DependencyProperty.RegisterAttached("ScrollHandler",
                                                typeof (System.Collections.Specialized.NotifyCollectionChangedEventHandler),
                                                typeof (ListBoxExtenders),
                                                new PropertyMetadata(null));

        public static bool GetAutoScrollToLasttItem(DependencyObject obj)
        {
            return (bool) obj.GetValue(AutoScrollToLastItemProperty);
        }

        public static void SetAutoScrollToLastItem(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollToLastItemProperty, value);
        }

        /// <summary>
        /// Does anything only if the target is a ListBox whose ItemsSource is already an XRowList
        /// when the value changes; an items source assigned later gets no handler.
        /// </summary>
        public static void OnAutoScrollToLastItemChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            var listBox = s as ListBox;
            if (listBox != null)
            {
                var xRows = listBox.ItemsSource as XRowList;
                if (xRows != null)
                {
                    bool enabled = (bool)e.NewValue;
                    System.Collections.Specialized.NotifyCollectionChangedEventHandler changed =
                       new System.Collections.Specialized.NotifyCollectionChangedEventHandler((s1, e2) =>
                       {
                           // Only Add actions scroll; removals, resets and moves leave the view
                           // where it is.
                           if (e2.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                               OnAutoScrollToLastItem(listBox, xRows);
                       });
                    if (enabled)
                    {
                        xRows.CollectionChanged += changed;
                        listBox.SetValue(ScrollHandlerProperty, changed);
                    }
                    else
                    {
                        xRows.CollectionChanged -= (System.Collections.Specialized.NotifyCollectionChangedEventHandler)listBox.GetValue(ScrollHandlerProperty);
                        listBox.ClearValue(ScrollHandlerProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for a null ListBox or an empty list. Example: with 5 rows, rows[4] is
        /// brought into view.
        /// </summary>
        public static void OnAutoScrollToLastItem(ListBox listBox, XRowList rows)
        {
            int count = rows.Count;
            if (listBox != null && count >= 1)
            {
                listBox.ScrollIntoView(rows[count - 1]);
            }
        }


    }
}
