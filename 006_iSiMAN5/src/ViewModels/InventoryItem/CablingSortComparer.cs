/*
 * Orders objects by their nullable Cabling flag, treating a null flag and any object that is not a
 * TreeDto as false, so an ascending sort puts false items before true ones.
 */
using iSiMAN5.App.Model.Dto;
using System.Collections;
using System.Collections.Generic;

namespace iSiMAN5.ViewModels.InventoryItem
{
    public class CablingSortComparer : IComparer<object>
    {
        public int Compare(object x, object y)
        {
            bool xVal = false;
            bool yVal = false;

            if (x is TreeDto right)
            {
                xVal = right.Cabling ?? false;
            }

            if (y is TreeDto treeDto)
            {
                yVal = treeDto.Cabling ?? false;
            }

            return xVal.CompareTo(yVal);
        }
    }
}
