namespace iSiMAN5.ViewModels.Interfaces
{
    using System;

    /// <summary>
    /// Interface that describes selecting a specific work.
    /// </summary>
    public interface IWorkEditor
    {
        /// <summary>
        /// Method that should open/show all information 
        /// </summary>
        bool SelectWork(Guid workGuid);
    }
}
