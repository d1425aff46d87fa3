// Stand-in for the InteractivePreGeneratedViews package (not served here). Only what the code
// calls: InteractiveViews.SetViewCacheFactory and FileViewCacheFactory. The mapping views EF6
// generates for a model are kept in an XML file: read from it when its mapping hash matches the
// model, else generated and written to it (a file that cannot be written is skipped).
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.MappingViews;
using System.Linq;
using System.Xml.Linq;

namespace InteractivePreGeneratedViews
{
    public static class InteractiveViews
    {
        public static void SetViewCacheFactory(DbContext context, DbMappingViewCacheFactory viewCacheFactory)
        {
            var mappings = (StorageMappingItemCollection)((IObjectContextAdapter)context).ObjectContext
                .MetadataWorkspace.GetItemCollection(DataSpace.CSSpace);
            if (viewCacheFactory is FileViewCacheFactory file) file.Mappings = mappings;
            mappings.MappingViewCacheFactory = viewCacheFactory;
        }
    }

    public class FileViewCacheFactory : DbMappingViewCacheFactory
    {
        private readonly string _path;
        internal StorageMappingItemCollection Mappings;

        public FileViewCacheFactory(string path)
        {
            _path = path;
        }

        public override DbMappingViewCache Create(string conceptualModelContainerName, string storeModelContainerName)
        {
            string hash = Mappings.ComputeMappingHashValue(conceptualModelContainerName, storeModelContainerName);
            var views = new Dictionary<string, string>();
            try
            {
                var doc = XDocument.Load(_path);
                if ((string)doc.Root.Attribute("hash") == hash)
                    views = doc.Root.Elements("view").ToDictionary(v => (string)v.Attribute("extent"), v => v.Value);
            }
            catch (Exception) { }
            if (views.Count == 0)
            {
                var errors = new List<EdmSchemaError>();
                foreach (var v in Mappings.GenerateViews(conceptualModelContainerName, storeModelContainerName, errors))
                    views[Key(v.Key)] = v.Value.EntitySql;
                try
                {
                    new XDocument(new XElement("views", new XAttribute("hash", hash),
                        views.Select(v => new XElement("view", new XAttribute("extent", v.Key), v.Value)))).Save(_path);
                }
                catch (Exception) { }
            }
            return new ViewCache(hash, views);
        }

        internal static string Key(EntitySetBase extent) => extent.EntityContainer.Name + "." + extent.Name;

        private class ViewCache : DbMappingViewCache
        {
            private readonly Dictionary<string, string> _views;

            public ViewCache(string hash, Dictionary<string, string> views)
            {
                MappingHashValue = hash;
                _views = views;
            }

            public override string MappingHashValue { get; }

            public override DbMappingView GetView(EntitySetBase extent)
                => _views.TryGetValue(Key(extent), out var sql) ? new DbMappingView(sql) : null;
        }
    }
}
