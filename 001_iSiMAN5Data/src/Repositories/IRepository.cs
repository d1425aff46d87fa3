using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using CalroNia.Wpf.Tools;

namespace iSiMAN5.Data.Repositories
{
    /// <summary>
    /// Interface of repository
    /// </summary>
    public interface IRepository : IDisposable
    {
        /// <summary>
        /// Gets context
        /// </summary>
        IContext Context { get; }

        /// <summary>
        /// Gets instance of database
        /// </summary>
        IDatabase Database { get; }

        /// <summary>
        /// Returns a queryable interface for the entityset 
        /// for the particular entitytype
        /// </summary>
        IQueryable<TEntity> GetQueryable<TEntity>() where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously finds records based on a condition with an option of skipping a 
        /// number of records and taking a number of records after skipping 
        /// and returns an enumerable collection of type TEntity.
        /// Use take and skip to improve the performance when querying 
        /// records from the Database
        /// </summary>
        IEnumerable<TEntity> FindAll<TEntity>(Expression<Func<TEntity, bool>> filter,
            Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null,
            int? skip = null, int? take = null) where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously finds all records and returns an enumerable collection of type TEntity
        /// </summary>
        IEnumerable<TEntity> FindAll<TEntity>(Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy)
            where TEntity : BaseEntity;

        /// <summary>
        /// Finds record based on a  condition with an option of skipping a 
        /// number of records and taking a number of records after skipping 
        /// and returns an enumerable collection of type TEntity.
        /// Use take and skip to improve the performance when querying 
        /// records from the Database
        /// </summary>
        Task<IEnumerable<TEntity>> FindAllAsync<TEntity>(Expression<Func<TEntity, bool>> filter,
            Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null,
            int? skip = null, int? take = null) where TEntity : BaseEntity;

        /// <summary>
        /// Finds all records and returns an enumerable collection of type TEntity
        /// </summary>
        Task<IEnumerable<TEntity>> FindAllAsync<TEntity>(
            Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null) where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously returns a single record based on an Id
        /// </summary>
        TEntity Get<TEntity>(object id) where TEntity : BaseEntity;

        /// <summary>
        /// Asynchronously returns a single record based on an Id
        /// </summary>
        Task<TEntity> GetAsync<TEntity>(object id) where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously returns a single record based on an entity
        /// </summary>
        TEntity Get<TEntity>(TEntity entity) where TEntity : BaseEntity;

        /// <summary>
        /// Asynchronously returns a single record based on an entity
        /// </summary>
        Task<TEntity> GetAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously returns number of records based on a filter
        /// </summary>
        int Count<TEntity>(Expression<Func<TEntity, bool>> filter = null) where TEntity : BaseEntity;

        /// <summary>
        /// Asynchronously returns number of records based on a filter
        /// </summary>
        Task<int> CountAsync<TEntity>(Expression<Func<TEntity, bool>> filter = null) where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously returns whether any record exists for a specified condition
        /// </summary>
        bool Exists<TEntity>(Expression<Func<TEntity, bool>> filter = null) where TEntity : BaseEntity;

        /// <summary>
        /// Asynchronously returns whether any record exists for a specified condition
        /// </summary>
        Task<bool> ExistsAsync<TEntity>(Expression<Func<TEntity, bool>> filter = null) where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously adds a new entity
        /// </summary>
        void Insert<TEntity>(TEntity entity) where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously adds a new entity
        /// </summary>
        void Insert(object entity);

        /// <summary>
        /// Synchronously adds a range of new entities
        /// </summary>
        void Insert<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously Updates a entity
        /// </summary>
        void Update<TEntity>(TEntity entity) where TEntity : BaseEntity;

        /// <summary>
        /// Attach disconnected entity back to the context
        /// </summary>
        void Attach<TEntity>(TEntity entity) where TEntity : BaseEntity;

        /// <summary>
        /// Attach disconnected entity back to the context
        /// </summary>
        void Attach(object entity);

        /// <summary>
        /// Synchronously Deletes a record
        /// </summary>
        void HardDelete<TEntity>(TEntity entity) where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously Deletes a record
        /// </summary>
        void HardDelete(object entity);

        /// <summary>
        /// Synchronously Deletes a record by Id
        /// </summary>
        void Delete<TEntity>(object id, RecordStates state = RecordStates.Deleted) where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously Deletes a record
        /// </summary>
        void Delete<TEntity>(TEntity entity, RecordStates state = RecordStates.Deleted) where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously Deletes a range of entities
        /// </summary>
        void Delete<TEntity>(IEnumerable<TEntity> entities, RecordStates state = RecordStates.Deleted)
            where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously Deletes a range of entities
        /// </summary>
        void Delete<TEntity>(ICollection<TEntity> entities, RecordStates state = RecordStates.Deleted)
            where TEntity : BaseEntity;

        /// <summary>
        /// Asynchronously Delete a record by Id
        /// </summary>
        Task DeleteAsync<TEntity>(object id, RecordStates state = RecordStates.Deleted) where TEntity : BaseEntity;

        /// <summary>
        /// Asynchronously Deletes a record
        /// </summary>
        Task DeleteAsync<TEntity>(TEntity entity, RecordStates state = RecordStates.Deleted) where TEntity : BaseEntity;

        /// <summary>
        /// Asynchronously Deletes a range of entities
        /// </summary>
        Task DeleteAsync<TEntity>(IEnumerable<TEntity> entities, RecordStates state = RecordStates.Deleted)
            where TEntity : BaseEntity;

        /// <summary>
        /// Asynchronously Deletes a range of entities
        /// </summary>
        Task DeleteAsync<TEntity>(ICollection<TEntity> entities, RecordStates state = RecordStates.Deleted)
            where TEntity : BaseEntity;

        /// <summary>
        /// Synchronously commits all changes
        /// </summary>
        int Save();

        /// <summary>
        /// Asynchronously commits all changes to the Database
        /// </summary>
        Task<int> SaveAsync();

        /// <summary>
        /// Synchronously refreshes a record from the Database overwriting any 
        /// changes made
        /// </summary>
        void RefreshEntity<TEntity>(TEntity entity) where TEntity : BaseEntity;

        /// <summary>
        /// Asynchronously refreshes a record from the Database overwriting any 
        /// changes made
        /// </summary>
        Task RefreshEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;

        /// <summary>
        /// Check whether an entity is new.
        /// </summary>
        bool IsNew<T>(T entity) where T : TrackedEntity;

        /// <summary>
        /// Update the database to a specific version through the sql statements
        /// </summary>
        Task UpdateDatabase(DatabaseType databaseType, DbVersion currentDbVersion, IProgress<ProgressState> progress);
    }
}
