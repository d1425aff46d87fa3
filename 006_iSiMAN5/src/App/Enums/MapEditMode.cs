/*
 * Map editing state: off, or an add, edit or remove action, with separate tree and work-tag
 * variants.
 */
namespace iSiMAN5.App.Enums
{
    public enum MapEditMode
    {
        Off,
        AddTree,
        AddWorkTag,
        Add,
        Edit,
        EditWorkTag,
        Remove,
        RemoveWorkTag
    }
}
