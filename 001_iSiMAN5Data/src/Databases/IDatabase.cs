using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using iSiMAN5.Data.Repositories;
using CalroNia.Wpf.Tools;

namespace iSiMAN5.Data.Databases
{
    /// <summary>
    /// Defines a behaviors of databases for repository
    /// </summary>
    public interface IDatabase : IEquatable<IDatabase>
    {
        /// <summary>
        /// Gets type of database
        /// </summary>
        DatabaseType Type { get; }

        /// <summary>
        /// Gets user friendly name/description of the database
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets or sets list of project guids stored in registry
        /// </summary>
        List<string> Projects { get; set; }

        /// <summary>
        /// Gets datetime when the database was last opened
        /// </summary>
        DateTime? LastOpened { get; }

        /// <summary>
        /// Gets a flag indicating the state of the database
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Gets a queries builder
        /// </summary>
        QueriesBase Queries { get; }

        /// <summary>
        /// Gets multimedia storage class
        /// </summary>
        MultimediaStorage Multimedia { get; }

        /// <summary>
        /// Initialize the database
        /// </summary>
        /// <param name="progress">Progress tracker</param>
        Task Init(IProgress<ProgressState> progress = null);

        /// <summary>
        /// Gets instance of repository
        /// </summary>
        Repositories.IRepository GetRepository();

        /// <summary>
        /// Context used by repository
        /// </summary>
        IContext GetContext();

        /// <summary>
        /// Gets file size of the database
        /// </summary>
        Task<long> GetSize();

        /// <summary>
        /// Gets a sub-query for the filtering of table data by the current project
        /// </summary>
        string GetProjectCondition(string tableName);

        /// <summary>
        /// Gets a sub-query for the filtering of table data by the current project with number of levels
        /// </summary>
        string GetLevelCondition(string tableName);

        /// <summary>
        /// Copy the path of the current database into a clip board
        /// </summary>
        void CopyPath();

        /// <summary>
        /// Copy the path of the current database directory into a clip board
        /// </summary>
        void CopyDirectoryPath();

        /// <summary>
        /// Copy the current database to a clip board
        /// </summary>
        void CopyDatabase();

        /// <summary>
        /// Show database in Windows Explorer
        /// </summary>
        void BrowseDatabase();

        /// <summary>
        /// Backup the current database to the specified folder
        /// </summary>
        /// <param name="path">Path to a folder</param>
        string BackupDatabase(string path);
    }
}
