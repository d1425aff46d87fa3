/*
 * Contract for a source that imports projects from another database. The caller opens the database
 * with a path, checks IsValid, and then awaits Import. Import reports progress and returns a
 * message together with the imported project DTOs. The source is disposable and is also a child of
 * ImportViewModel, so it can reach the import view model that owns it.
 */
namespace iSiMAN5.ViewModels.Interfaces
{
    using iSiMAN5.App.Model.Dto;
    using iSiMAN5.ViewModels.Global.ExportImport;
    using CalroNia.Wpf.Tools;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IDatabaseImportViewModel : IDisposable, IChild<ImportViewModel>
    {
        /// <summary>
        /// Indicates whether this import source is valid and can be used as a source to import projects and inventory items from
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Opens the database and connects with specific path.
        /// 
        /// NOTE: <see cref="IsValid"/> will be set to true when succeeded or false while not.
        /// </summary>
        /// <param name="path">The physical path of the importable database</param>
        /// <exception cref="ArgumentException"></exception>
        void OpenDatabase(string path);

        /// <summary>
        /// Import the projects and inventory items from the database.
        /// </summary>
        /// <param name="progress">Progressstate for tracking</param>
        /// <returns></returns>
        Task<(string importLog, List<ProjectDto> importedProjects)> Import(IProgress<ProgressState> progress);
    }
}
