namespace iSiMAN5.ViewModels.Interfaces
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Attachment preview interface is for viewmodel that is used to open a specific file attachment
    /// </summary>
    public interface IAttachmentPreview : IDisposable
    {
        /// <summary>
        /// Method used to (deeply) save all changes done in the file within the database.
        /// </summary>
        /// <returns></returns>
        Task SaveChanges();
    }
}
