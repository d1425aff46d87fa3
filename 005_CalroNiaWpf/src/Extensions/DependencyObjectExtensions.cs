/*
 * Searches the WPF visual tree from an element. FindParent walks upward to the nearest ancestor of
 * a given type, and FindVisualChildren lazily lists every descendant of a type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace CalroNia.Wpf.Extensions
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// The starting element itself is never returned; the walk ends with null once it passes
        /// the root.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null)
                return null;

            //check if the parent matches the type we're looking for
            if (parentObject is T parent)
                return parent;
            else
                return FindParent<T>(parentObject);
        }

        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // Goes depth-first in child order and keeps searching below a match, so nested
                // matches are also returned.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T t)
                    {
                        yield return t;
                    }

                    foreach (var childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
