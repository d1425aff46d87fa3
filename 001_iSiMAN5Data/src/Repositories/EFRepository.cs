/*
 * Generic Entity Framework data access over one ISiManContext. Every read starts from one
 * composable query (filter, then order, then skip and take), and every write only stages changes
 * in the context's change tracker, so nothing reaches the database until Save or SaveAsync runs.
 * Deleting a TrackedEntity is soft: its RecordState changes and the entity is marked Modified. Any
 * other entity is really removed, and BeforeDelete runs first in both cases. UpdateDatabase
 * applies versioned SQL scripts in ascending order and saves a DbVersion row after each one. The
 * repository owns the context and disposes of it.
 */
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace iSiMAN5.Data.Repositories
{
    /// <summary>
    /// Entity framework repository implementation
    /// </summary>
    internal class EFRepository : IRepository, IDisposable
    {
        /// <summary>
        /// Shared by every method: it holds all pending inserts, updates and deletes until a save,
        /// and Dispose disposes it together with the repository.
        /// </summary>
        protected readonly ISiManContext _context;
        /// <summary>
        /// Set by the first Dispose call, so later calls do not dispose the context again.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Database
        /// </summary>
        public IDatabase Database { get; }

        /// <summary>
        /// Context
        /// </summary>
        public IContext Context => _context;

        /// <summary>
        /// Ctor
        /// </summary>
        public EFRepository(IDatabase database, ISiManContext context)
        {
            Database = database;
            // The context is not created here but is disposed by this repository, so callers must
            // not keep using it after Dispose.
            _context = context;
        }

        /// <summary>
        /// Get IQueryable collection
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <returns></returns>
        public IQueryable<TEntity> GetQueryable<TEntity>() where TEntity : BaseEntity => _context.Set<TEntity>();
        
        /// <summary>
        /// Get queryable collection
        /// </summary>
        protected IQueryable<TEntity> GetQueryable<TEntity>(Expression<Func<TEntity, bool>> filter = null,
            Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null, 
            int? skip = null, 
            int? take = null) where TEntity : BaseEntity
        {
            // Steps run in a fixed order, so paging applies to the filtered and sorted rows. For
            // example, a filter, an order, skip 20 and take 10 give rows 21 to 30 of the sorted
            // matches. Entity Framework 6 rejects Skip on unsorted input when the query runs, so
            // skip needs orderBy.
            var query = GetQueryable<TEntity>();
            if (filter != null)
                query = query.Where(filter);

            if (orderBy != null)
                query = orderBy(query);

            if (skip.HasValue)
                query = query.Skip(skip.Value);

            if (take.HasValue)
                query = query.Take(take.Value);
            // Nothing is executed yet; the query runs only when the caller enumerates it, for
            // example through ToList, Count or Any.
            return query;
        }

        #region Synchronous methods

        /// <summary>
        /// Find all records by filter
        /// </summary>
        public IEnumerable<TEntity> FindAll<TEntity>(Expression<Func<TEntity, bool>> filter = null,
            Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null, 
            int? skip = null,
            int? take = null) where TEntity : BaseEntity =>
            GetQueryable<TEntity>(filter, orderBy, skip, take).ToList();

        /// <summary>
        /// Find all records
        /// </summary>
        public IEnumerable<TEntity> FindAll<TEntity>(Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null) where TEntity : BaseEntity =>
            FindAll(null, orderBy);

        /// <summary>
        /// Find record by its identifier
        /// </summary>
        public TEntity Get<TEntity>(object id) where TEntity : BaseEntity => _context.Set<TEntity>().Find(id);

        /// <summary>
        /// Get record by another's ID value
        /// </summary>
        public TEntity Get<TEntity>(TEntity entity) where TEntity : BaseEntity => Get<TEntity>(entity.Guid);

        /// <summary>
        /// Counts records by filter
        /// </summary>
        public int Count<TEntity>(Expression<Func<TEntity, bool>> filter = null) where TEntity : BaseEntity =>
            GetQueryable(filter).Count();
        
        /// <summary>
        /// Checks existence of a certain record by filter
        /// </summary>
        public bool Exists<TEntity>(Expression<Func<TEntity, bool>> filter = null) where TEntity : BaseEntity =>
            GetQueryable(filter).Any();
        
        /// <summary>
        /// Insert record
        /// </summary>
        public void Insert<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            // A null entity is ignored and nothing is added.
            if (entity == null)
                return;

            try
            {
                // Add marks the entity and any untracked entities it references as Added; the
                // INSERT happens on the next save.
                _context.Set<TEntity>().Add(entity);
            }
            catch (Exception)
            {
                // If adding through the set of the declared type fails, the entity is added again
                // through the set of its runtime type.
                Insert((object)entity);
            }
        }

        /// <summary>
        /// Insert record with overridden type
        /// </summary>
        public void Insert(object entity)
        {
            if (entity == null)
                return;

            // The set is chosen by the runtime type, so the caller's static type does not matter
            // here.
            _context.Set(entity.GetType()).Add(entity);
        }

        /// <summary>
        /// Insert multiple entities into database
        /// </summary>
        public void Insert<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity => _context.Set<TEntity>().AddRange(entities);
        
        /// <summary>
        /// Update entity in database
        /// </summary>
        public void Update<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            // An entity already tracked by reference is left alone, because the change tracker
            // finds its edits on save. A different instance with the same key is not counted as
            // attached, and Attach below then fails.
            if (IsAttached(entity))
                return;

            _context.Set<TEntity>().Attach(entity);
            // Attach leaves the entity Unchanged. Setting Modified makes the next save write all
            // of its columns, not only the changed ones.
            _context.Entry(entity).State = System.Data.Entity.EntityState.Modified;
        }

        /// <summary>
        /// Attach record to context
        /// </summary>
        public void Attach<TEntity>(TEntity entity) where TEntity: BaseEntity => _context.Set<TEntity>().Attach(entity);

        /// <summary>
        /// Attach record to context with overridden type
        /// </summary>
        public void Attach(object entity) => _context.Set(entity.GetType()).Attach(entity);

        /// <summary>
        /// Removes (hard deletes) entity from database.
        /// Use this method for deleting log entities only! All needed data structure adjustment is not done!!!
        /// </summary>
        public void HardDelete<TEntity>(TEntity entity) where TEntity : BaseEntity => _context.Set<TEntity>().Remove(entity);

        /// <summary>
        /// Same as the generic overload, but the set is chosen by runtime type. Remove needs the
        /// entity to be tracked by this context.
        /// </summary>
        public void HardDelete(object entity) => _context.Set(entity.GetType()).Remove(entity);
        
        /// <summary>
        /// Removes (soft deletes) entity from database by id.
        /// Entity can have its record state set to Deleted by default. The new record state
        /// can be chosen via the <paramref name="state"/> parameter.
        /// </summary>
        public void Delete<TEntity>(object id, RecordStates state = RecordStates.Deleted) where TEntity : BaseEntity
        {
            // An id with no matching record does nothing.
            var entity = Get<TEntity>(id);
            if (entity != null)
                Delete(entity, state);
        }

        /// <summary>
        /// Removes (soft deletes) entity from database.
        /// Entity can have its record state set to Deleted by default. The new record state
        /// can be chosen via the <paramref name="state"/> parameter.
        /// </summary>
        public void Delete<TEntity>(TEntity entity, RecordStates state = RecordStates.Deleted) where TEntity : BaseEntity
        {
            // Only moves that take a record out of the active state are allowed.
            if (state == RecordStates.Active)
                throw new ISiManDataException("Deleting to active state is not allowed.");

            if (entity is TrackedEntity trackedEntity)
            {
                // LastChange still at DateTime.MinValue means the entity was never saved and has
                // no row, so nothing is written for it.
                if (IsNew(trackedEntity))
                {
                    // no history of this entity - just detach it if it is attached
                    if (IsAttached(entity))
                        _context.Entry(entity).State = System.Data.Entity.EntityState.Detached;
                    // An unsaved entity never gets RecordState set and never has BeforeDelete
                    // called.
                    return;
                }

                // BeforeDelete runs before the new state is assigned, so it still sees the old
                // RecordState.
                if (trackedEntity.RecordState != state)
                {
                    // process state change only if it is not already in the requested state
                    entity.BeforeDelete(this, state);
                    // The new state is persisted through Update: a detached entity is attached and
                    // marked Modified, and an attached one is picked up by change tracking.
                    trackedEntity.RecordState = state;
                    Update(entity);
                }
            }
            else
            {
                // soft delete not supported
                entity.BeforeDelete(this, state);
                // Remove only works on tracked entities, so a detached one is attached first; the
                // DELETE happens on the next save.
                if (!IsAttached(entity))
                    _context.Set<TEntity>().Attach(entity);
                _context.Set<TEntity>().Remove(entity);
            }
        }

        /// <summary>
        /// Removes (soft deletes) entities from database
        /// </summary>
        public void Delete<TEntity>(IEnumerable<TEntity> entities, RecordStates state = RecordStates.Deleted) where TEntity : BaseEntity
        {
            // The input is copied first, so the loop does not break when the deletes change a live
            // source such as a Local view or a navigation collection.
            foreach (var entity in entities.ToList())
                Delete(entity, state);
        }

        /// <summary>
        /// Removes (soft deletes) entities from database
        /// </summary>
        public void Delete<TEntity>(ICollection<TEntity> entities, RecordStates state = RecordStates.Deleted) where TEntity : BaseEntity =>
            Delete(entities.AsEnumerable(), state);
        #endregion

        #region Asynchronous methods

        /// <summary>
        /// Removes (soft deletes) entities from database
        /// </summary>
        public async Task DeleteAsync<TEntity>(IEnumerable<TEntity> entities, RecordStates state = RecordStates.Deleted) where TEntity : BaseEntity => 
            await Task.Run(()=>Delete(entities, state));

        /// <summary>
        /// Removes (soft deletes) entities from database
        /// </summary>
        public async Task DeleteAsync<TEntity>(ICollection<TEntity> entities, RecordStates state = RecordStates.Deleted) where TEntity : BaseEntity=>
            await Task.Run(()=>Delete(entities, state));

        /// <summary>
        /// Removes (soft deletes) entity from database by id
        /// </summary>
        public async Task DeleteAsync<TEntity>(object id, RecordStates state = RecordStates.Deleted) where TEntity : BaseEntity => 
            await Task.Run(() => Delete<TEntity>(id, state));

        /// <summary>
        /// Removes (soft deletes) entity from database
        /// </summary>
        public async Task DeleteAsync<TEntity>(TEntity entity, RecordStates state = RecordStates.Deleted) where TEntity : BaseEntity => 
            await Task.Run(() => Delete(entity, state));

        /// <summary>
        /// Find all records by filter
        /// </summary>
        public async Task<IEnumerable<TEntity>> FindAllAsync<TEntity>(Expression<Func<TEntity, bool>> filter = null, 
            Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null, 
            int? skip = null,
            int? take = null) where TEntity : BaseEntity =>
            await GetQueryable(filter, orderBy, skip, take).ToListAsync();

        /// <summary>
        /// Find all records
        /// </summary>
        public async Task<IEnumerable<TEntity>> FindAllAsync<TEntity>(Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null) where TEntity : BaseEntity =>
            await FindAllAsync(null, orderBy);
        
        /// <summary>
        /// Find record by its identifier
        /// </summary>
        public async Task<TEntity> GetAsync<TEntity>(object id) where TEntity : BaseEntity => await _context.Set<TEntity>().FindAsync(id);
        
        /// <summary>
        /// Get record by another's ID value
        /// </summary>
        public async Task<TEntity> GetAsync<TEntity>(TEntity entity) where TEntity : BaseEntity => await GetAsync<TEntity>(entity.Guid);
        
        /// <summary>
        /// Counts records by filter
        /// </summary>
        public async Task<int> CountAsync<TEntity>(Expression<Func<TEntity, bool>> filter = null) where TEntity : BaseEntity => await GetQueryable(filter).CountAsync();
        
        /// <summary>
        /// Checks existence of a certain record by filter
        /// </summary>
        public async Task<bool> ExistsAsync<TEntity>(Expression<Func<TEntity, bool>> filter = null) where TEntity : BaseEntity => await GetQueryable(filter).AnyAsync();
        
        #endregion
        
        #region Database control
        
        /// <summary>
        /// Save into database
        /// </summary>
        public int Save()
        {
            try
            {
                // Returns the number of state entries written. Validation failures are turned into
                // a more detailed exception, and other exceptions pass through unchanged.
                return _context.SaveChanges();
            }
            catch (DbEntityValidationException e)
            {
                // The rethrown exception lists every validation message under the original text,
                // for example two failing properties give two extra lines.
                throw UnwrapValidationException(e);
            }
        }
        
        /// <summary>
        /// Save into database async
        /// </summary>
        public async Task<int> SaveAsync()
        {
            try
            {
                // Same flow as Save, but SaveChangesAsync is awaited.
                return await _context.SaveChangesAsync();
            }
            catch (DbEntityValidationException e)
            {
                // Validation failures get the same detailed message as in Save.
                throw UnwrapValidationException(e);
            }
        }
        
        /// <summary>
        /// Reloads entity
        /// </summary>
        public void RefreshEntity<TEntity>(TEntity entity) where TEntity : BaseEntity => (Context as ISiManContext).Entry(entity).Reload();

        /// <summary>
        /// Reloads entity async
        /// </summary>
        public async Task RefreshEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity => await Task.Run(() => RefreshEntity(entity));

        /// <summary>
        /// Checks entity status.
        /// </summary>
        public bool IsNew<T>(T entity) where T: TrackedEntity => entity.LastChange == DateTime.MinValue;

        #region DB Versions

        /// <summary>
        /// Updates database structure up to the current version.
        /// </summary>
        public async Task UpdateDatabase(DatabaseType databaseType, DbVersion currentDbVersion, IProgress<CalroNia.Wpf.Tools.ProgressState> progress)
        {
            // Reported once before any script runs; a null progress skips the report.
            progress?.Report(new CalroNia.Wpf.Tools.ProgressState(LocalizationHelper.Localize("Messages.DatabaseUpdating", "Updating database version"), null));

            // sorted list of versions to be applied to db structure
            var versionsToUpdate = UpdateScripts.Scripts.Keys
                .Where(x=>x>currentDbVersion.Version && x<=Configuration.DB_VERSION)
                .OrderBy(x => x)
                .ToList();

            // Only versions above the current one and up to DB_VERSION are applied. For example,
            // with current version 3, DB_VERSION 5 and script keys 1 to 5, the list is [4, 5] and
            // the check passes. An already current database gives an empty list and throws, so
            // callers must check the version first.
            if (versionsToUpdate.Count == 0 || versionsToUpdate.Last() != Configuration.DB_VERSION)
                throw new ISiManDataException("Incorrect database update setup.");

            // Each version is applied and then recorded before the next one starts, so a failure
            // part-way leaves a DbVersion row for every finished step.
            foreach (var version in versionsToUpdate)
            {
                // A version can hold scripts for several database types; the first script for the
                // given type is used.
                var sqlScript = UpdateScripts.Scripts[version].Where(x => x.Item1 == databaseType).Select(x=>x.Item2)
                    .FirstOrDefault();

                // A version with no script for this database type still gets recorded below, so
                // the stored version keeps advancing.
                if (!string.IsNullOrEmpty(sqlScript))
                    await Context.Database.ExecuteSqlCommandAsync(sqlScript);
                
                // Date is local time, and the user name comes from the configured handler at
                // update time.
                var newDbVersion = new DbVersion()
                {
                    Date = DateTime.Now,
                    UserName = Configuration.UsernameHandler(),
                    Version = version
                };
                Insert(newDbVersion);
                // Saving per version writes this DbVersion row together with any other change
                // already pending in the shared context.
                await SaveAsync();
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Unwraps <see cref="DbEntityValidationException"/> to more precise one
        /// </summary>
        private DbEntityValidationException UnwrapValidationException(DbEntityValidationException exception)
        {
            // Messages from every failing entity are merged into one list, in the order the
            // exception reports them.
            var outerMessages = exception.EntityValidationErrors.SelectMany(x => x.ValidationErrors)
                .Select(x => x.ErrorMessage);
            var outerFullMessage = string.Join(Environment.NewLine, outerMessages);
            
            // The original EntityValidationErrors are passed on, so callers can still inspect each
            // failure.
            return new DbEntityValidationException($"{exception.Message}{Environment.NewLine}{outerFullMessage}",
                exception.EntityValidationErrors);
        }

        /// <summary>
        /// Checks by reference against Local. Local leaves out entities marked Deleted and entities
        /// never attached, so both count as not attached.
        /// </summary>
        private bool IsAttached<T>(T entity) where T : class => _context.Set<T>().Local.Any(e => e == entity);

        #endregion

        #endregion
        
        #region Dispose methods
        
        /// <summary>
        /// Disposes of the reference.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (!_disposedValue)
            {
                // The public Dispose always passes true, so the context is disposed there.
                if (disposing)
                    _context.Dispose();
                _disposedValue = true;
            }
        }

        /// <summary>
        /// Disposes of the reference.
        /// </summary>
        public void Dispose() => Dispose(true);
        
        #endregion
    }
}
