/*
 * Fills a DbModel from an Entity Framework 6 DbContext that the loader holds from construction.
 * The extraction itself is done by the LoadFromDbContext extension, which receives the options
 * stored with the context.
 */
using System.Data.Entity;
using System.Threading;
using System.Threading.Tasks;
using EasyData.Services;
using Korzh.EasyQuery.Db;
using Korzh.EasyQuery.EntityFramework;

namespace Korzh.EasyQuery.Services
{
    public class DbContextModelLoader : IModelLoader {

        private readonly DbContext _dbContext;
        private readonly DbContextModelExtractorOptions _options;
        
        public DbContextModelLoader(DbContext dbContext, DbContextModelExtractorOptions options) {
            _options = options;
            _dbContext = dbContext;
        }

        /// <summary>
        /// A null context returns false rather than throwing, so nothing is loaded. Because Id is
        /// assigned before the type check, a model that is not a DbModel still gets its Id changed
        /// before the exception is raised.
        /// </summary>
        public Task<bool> LoadModelAsync(DataModel model, string modelId, CancellationToken ct = default) {
            if (_dbContext != null) {
                model.Id = modelId;
                if (model is DbModel dbModel) {
                    dbModel.LoadFromDbContext(_dbContext, _options);
                    return Task.FromResult(true);
                } else throw new ModelLoaderException("Data model type must be DbModel");
            }
            return Task.FromResult(false);
        }
    }
}
