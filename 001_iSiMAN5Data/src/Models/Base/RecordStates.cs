namespace iSiMAN5.Data.Models.Base
{
    /// <summary>
    /// States of a recordstate
    /// </summary>
    public enum RecordStates
    {
        /// <summary>
        /// Item is active
        /// </summary>
        Active,

        /// <summary>
        /// Item was deleted
        /// </summary>
        Deleted,

        /// <summary>
        /// Item was archived
        /// </summary>
        Archived,

        /// <summary>
        /// Item is removed because of missing parent
        /// </summary>
        ParentRemoved
    }
}
