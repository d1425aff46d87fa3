/*
 * Describes a queryable entity by id, with its localized title, sub-entities, attribute overrides,
 * extra attributes, link changes, priority and ordering settings.
 */
using System.Collections.Generic;
using iSiMAN5.App.Localization;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Model.Queries
{
    class ModelEntity
    {
        private readonly string _localizationKey;

        public ModelEntity(string id, string localizationKey = null)
        {
            Id = id;
            // When no key is given, the default is "Entity" followed by the result of
            // id.Tail("_").
            _localizationKey = localizationKey ?? "Entity" + id.Tail("_");
        }

        public string Id { get; }

        /// <summary>
        /// Resolved again on every read rather than stored.
        /// </summary>
        public string Title => _localizationKey.GetLocalized(true);

        public List<ModelEntity> SubEntities { get; set; } = new List<ModelEntity>();

     
      
        /// <summary>
        /// True for ids prefixed "D_" or "L_", e.g. "D_Orders"; StartsWith here compares using the
        /// current culture.
        /// </summary>
        public bool IsTableEntity => Id.StartsWith("D_") || Id.StartsWith("L_");

        public List<ModelAttribute> AttributeOverrides { get; set; } = new List<ModelAttribute>();

        public List<ExtraAttribute> ExtraAttributes { get; set; } = new List<ExtraAttribute>();

        public List<(string, string)> RemoveLinks { get; set; } = new List<(string, string)>();

        public List<(string Entity1, string Entity2, string Id)> AddLinks { get; set; } =
            new List<(string Entity1, string Entity2, string Id)>();

        public int Priority { get; set; } = 100;
        public bool SortAttributesByCaption { get; set; } = true;

        public int? Index { get; set; }
    }
}
