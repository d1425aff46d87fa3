/*
 * Compares work orders through the NaturalComparer base, using each order's Number as the key.
 */
using iSiMAN5.App.Model.Dto;

namespace iSiMAN5.App.Comparers
{
    internal class WorkOrderNumberComparer : NaturalComparer<WorkOrderDto>
    {
        public WorkOrderNumberComparer() : base(x => x.Number)
        {
        }
    }
}
