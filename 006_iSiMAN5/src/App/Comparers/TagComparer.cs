/*
 * Compares inventory items through the NaturalComparer base, using Tag as the key.
 */
using iSiMAN5.App.Model.Dto;

namespace iSiMAN5.App.Comparers
{
    internal class TagComparer : NaturalComparer<InventoryItemDto>
    {
        public TagComparer() : base(x => x.Tag)
        {
        }
    }
}
