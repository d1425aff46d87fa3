/*
 * Compares items by text in natural order under the current culture. Two work items are compared
 * by the display text of their technology. Any other pair, including a work item against a
 * non-work item, is compared by ToString.
 */
using iSiMAN5.App.Model.Dto;
using System;
using System.Collections;
using System.Collections.Generic;

namespace iSiMAN5.App.Comparers
{
    internal class TechnologyComparer : IComparer<object>
    {
        public int Compare(object s1, object s2)
        {
            if (s1 is WorkDto w1 && s2 is WorkDto w2)
            {
                return _comparer.Compare(w1.TechnologyDto?.DisplayText, w2.TechnologyDto?.DisplayText);
            }
            return _comparer.Compare(s1.ToString(), s2.ToString());
        }

        /// <summary>
        /// Naturally order numbers
        /// </summary>
        private static readonly IComparer<string> _comparer = NaturalSort.Extension.NaturalSortExtension.WithNaturalSort(StringComparer.CurrentCulture);
    }
}
