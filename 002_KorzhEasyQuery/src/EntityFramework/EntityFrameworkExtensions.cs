/*
 * Extension methods that fill a DbModel either from a DbContext through DbContextModelExtractor or
 * from EDMX XML through EdmxModelExtractor. The simpler overloads build default options and
 * forward to the fuller ones.
 */
using Korzh.EasyQuery.Db;
using System.Data.Entity;
using System.Xml.Linq;

namespace Korzh.EasyQuery.EntityFramework
{
    public static class EntityFrameworkExtensions
    {
        public static void LoadFromDbContext(this DbModel dbModel, DbContext context) {
            // With no formats given, SqlFormats.Default is used.
            LoadFromDbContext(dbModel, context, SqlFormats.Default);
        }

        public static void LoadFromDbContext(this DbModel dbModel, DbContext context, SqlFormats formats) {
            var options = new DbContextModelExtractorOptions {
                SqlFormats = formats
            };
            var extractor = new DbContextModelExtractor(dbModel, options);
            extractor.Extract(context);
        }

        public static void LoadFromDbContext(this DbModel dbModel, DbContext context, DbContextModelExtractorOptions options) {
            var extractor = new DbContextModelExtractor(dbModel, options);
            extractor.Extract(context);
        }


        public static void LoadFromEdmx(this DbModel model, string path, EdmxModelExtractorOptions options = null) {
            // XDocument.Load reads the whole file and throws on a missing file or malformed XML.
            var doc = XDocument.Load(path);
            LoadFromEdmx(model, doc, options);
        }

        /// <summary>
        /// A null options value is passed unchanged to EdmxModelExtractor.
        /// </summary>
        public static void LoadFromEdmx(this DbModel model, XDocument doc, EdmxModelExtractorOptions options = null) {
            var extractor = new EdmxModelExtractor(model, options);
            extractor.Extract(doc);
        }
    }
}
