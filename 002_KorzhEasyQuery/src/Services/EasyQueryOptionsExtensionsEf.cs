/*
 * Registers Entity Framework 6 sources with EasyQueryOptions. The SQL format is chosen from the
 * context's connection type, a model loader factory is built over a DbContext or an EDMX file, and
 * a connection resolver is added that clones the context's connection.
 */
using System;
using Korzh.EasyQuery.Db;
using Korzh.EasyQuery.EntityFramework;

namespace Korzh.EasyQuery.Services
{
    public static class EasyQueryOptionsExtensionsEf
    {
        public static void UseDbContext(this EasyQueryOptions options, System.Data.Entity.DbContext dbContext, Action<DbContextModelExtractorOptions> configurator = null) {
            // The lookup key is the full type name of the connection. An unknown connection type
            // leaves the current SQL formats type as it is.
            if (EasyQueryOptionsExtentionsDb._connectionFormatType.TryGetValue(dbContext.Database.Connection.GetType().FullName, out var formatType)) {
                options.SetSqlFormatsType(formatType);
            }
            
            // The factory runs only when the manager asks for a loader. SqlFormats comes from the
            // manager's services first, so the configurator can override it.
            options.UseModelLoader(manager => {
                var extractorOptions = new DbContextModelExtractorOptions {
                    SqlFormats = options.GetSqlFormats(manager.Services)
                };
                configurator?.Invoke(extractorOptions);
                return new DbContextModelLoader(dbContext, extractorOptions);
            });

            // A resolver registered earlier, for example through UseDbConnection, takes precedence
            // and is kept.
            if (options.ConnectionResolver == null) {
                options.UseConnection(_ => {
                    // Each resolution returns a clone, so the context's own connection is never
                    // handed out. A connection that is not cloneable fails only when it is
                    // resolved, not here.
                    if (dbContext.Database.Connection is ICloneable cloneable) {
                        return cloneable.Clone();
                    } else throw new EasyQueryManagerException("Unable to get connection from DbContext.  Please, call UseDbConnection<> on initialization before UseDbContext<>");
                });
            }
        }

        [Obsolete("Use `UseDbContext(dbContext, configurator)` instead. It will apply the same SQL formats as in EasyQueryOptions")]
        public static void UseDbContext(this EasyQueryOptions options, System.Data.Entity.DbContext dbContext, Db.FormatType formatType, Action<DbContextModelExtractorOptions> configurator = null) {
            // If the connection type is found in the lookup inside UseDbContext, it replaces the
            // format set here.
            options.SetSqlFormatsType(formatType);
            UseDbContext(options, dbContext, configurator);
        }

        public static void UseEdmxFile(this EasyQueryOptions options, string fileName, Action<EdmxModelExtractorOptions> configurator = null) {
            var extractorOptions = new EdmxModelExtractorOptions();
            if (configurator != null) {
                configurator(extractorOptions);
            }
            // The options are built once at registration and shared by every loader that this
            // factory creates.
            options.UseModelLoader((manager) => new EdmxFileModelLoader(fileName, extractorOptions));
        }
    }
}
