// Stand-in for the package EntityFramework.Metadata, which is not served here: for each entity type
// of a DbContext it gives the table, schema, the column of each scalar property, keys, foreign keys
// with their target columns and TPH discriminators, read from EF 6's MetadataWorkspace.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace EntityFramework.Metadata
{
    public interface IPropertyMap
    {
        string PropertyName { get; }
        string ColumnName { get; }
        Type Type { get; }
        bool IsPk { get; }
        bool IsFk { get; }
        bool IsNavigationProperty { get; }
        /// <summary>For a foreign key: the navigation property that goes with it.</summary>
        string NavigationPropertyName { get; }
        /// <summary>For a foreign key: whether the referenced row must exist.</summary>
        bool IsRequired { get; }
        IEntityMap EntityMap { get; }
        /// <summary>For a foreign key: the key column it references.</summary>
        IPropertyMap FkTargetColumn { get; }
    }

    public interface IDiscriminatorMap
    {
        string ColumnName { get; }
        object DefaultValue { get; }
    }

    public interface IEntityMap
    {
        Type Type { get; }
        string TableName { get; }
        string Schema { get; }
        IEnumerable<IPropertyMap> Properties { get; }
        IEnumerable<IPropertyMap> Fks { get; }
        IEnumerable<IDiscriminatorMap> Discriminators { get; }
        IPropertyMap Prop(string propertyName);
    }

    internal class PropertyMap : IPropertyMap
    {
        public string PropertyName { get; set; }
        public string ColumnName { get; set; }
        public Type Type { get; set; }
        public bool IsPk { get; set; }
        public bool IsFk { get; set; }
        public bool IsNavigationProperty { get; set; }
        public string NavigationPropertyName { get; set; }
        public bool IsRequired { get; set; }
        public IEntityMap EntityMap { get; set; }
        public IPropertyMap FkTargetColumn { get; set; }
    }

    internal class DiscriminatorMap : IDiscriminatorMap
    {
        public string ColumnName { get; set; }
        public object DefaultValue { get; set; }
    }

    internal class EntityMap : IEntityMap
    {
        public Type Type { get; set; }
        public EntityType EdmType { get; set; }
        public string TableName { get; set; }
        public string Schema { get; set; }
        public List<PropertyMap> PropertyList { get; } = new List<PropertyMap>();
        public List<DiscriminatorMap> DiscriminatorList { get; } = new List<DiscriminatorMap>();
        public IEnumerable<IPropertyMap> Properties => PropertyList;
        public IEnumerable<IPropertyMap> Fks => PropertyList.Where(p => p.IsFk);
        public IEnumerable<IDiscriminatorMap> Discriminators => DiscriminatorList;
        public IPropertyMap Prop(string propertyName) => PropertyList.FirstOrDefault(p => p.PropertyName == propertyName);
    }
}

namespace EntityFramework.Metadata.Extensions
{
    public static class DbContextExtensions
    {
        /// <summary>The mapping of every entity type of the context.</summary>
        public static IEnumerable<IEntityMap> Db(this DbContext context)
        {
            var objectContext = ((IObjectContextAdapter)context).ObjectContext;
            var workspace = objectContext.MetadataWorkspace;
            var clrTypes = CollectClrTypes(context);
            var containerMapping = workspace.GetItems<EntityContainerMapping>(DataSpace.CSSpace).Single();

            var maps = new Dictionary<EntityType, EntityMap>();
            foreach (var setMapping in containerMapping.EntitySetMappings) {
                foreach (var typeMapping in setMapping.EntityTypeMappings) {
                    var edmTypes = typeMapping.EntityType != null ? new[] { typeMapping.EntityType } : typeMapping.IsOfEntityTypes.Cast<EntityType>().ToArray();
                    foreach (var edmType in edmTypes) {
                        if (!maps.TryGetValue(edmType, out var map)) {
                            clrTypes.TryGetValue(edmType.Name, out var clrType);
                            map = new EntityMap { Type = clrType, EdmType = edmType };
                            maps[edmType] = map;
                        }
                        foreach (var fragment in typeMapping.Fragments) {
                            var storeSet = fragment.StoreEntitySet;
                            map.TableName = (string)storeSet.MetadataProperties["Table"].Value ?? storeSet.Name;
                            map.Schema = (string)storeSet.MetadataProperties["Schema"].Value;
                            foreach (var pm in fragment.PropertyMappings.OfType<ScalarPropertyMapping>()) {
                                if (map.PropertyList.Any(p => p.PropertyName == pm.Property.Name)) continue;
                                map.PropertyList.Add(new PropertyMap {
                                    PropertyName = pm.Property.Name,
                                    ColumnName = pm.Column.Name,
                                    Type = map.Type?.GetProperty(pm.Property.Name)?.PropertyType,
                                    IsPk = edmType.KeyMembers.Any(k => k.Name == pm.Property.Name),
                                    EntityMap = map
                                });
                            }
                            foreach (var cond in fragment.Conditions.OfType<ValueConditionMapping>())
                                if (cond.Column != null && !map.DiscriminatorList.Any(d => d.ColumnName == cond.Column.Name))
                                    map.DiscriminatorList.Add(new DiscriminatorMap { ColumnName = cond.Column.Name, DefaultValue = cond.Value });
                        }
                    }
                }
            }

            // Foreign keys come from the referential constraints of the conceptual associations.
            foreach (var association in workspace.GetItems<AssociationType>(DataSpace.CSpace).Where(a => a.IsForeignKey)) {
                var constraint = association.ReferentialConstraints[0];
                var principalType = (EntityType)((RefType)constraint.FromRole.TypeUsage.EdmType).ElementType;
                var dependentType = (EntityType)((RefType)constraint.ToRole.TypeUsage.EdmType).ElementType;
                var required = constraint.FromRole.RelationshipMultiplicity == RelationshipMultiplicity.One;
                foreach (var depMap in maps.Values.Where(m => IsOfType(m.EdmType, dependentType))) {
                    var principalMap = maps.Values.FirstOrDefault(m => m.EdmType == principalType)
                        ?? maps.Values.FirstOrDefault(m => IsOfType(m.EdmType, principalType));
                    if (principalMap == null) continue;
                    var navigation = depMap.EdmType.NavigationProperties.FirstOrDefault(n => n.RelationshipType == association && n.FromEndMember == constraint.ToRole);
                    for (int i = 0; i < constraint.ToProperties.Count; i++) {
                        var fk = depMap.PropertyList.FirstOrDefault(p => p.PropertyName == constraint.ToProperties[i].Name);
                        var target = principalMap.PropertyList.FirstOrDefault(p => p.PropertyName == constraint.FromProperties[i].Name);
                        if (fk == null || target == null) continue;
                        fk.IsFk = true;
                        fk.FkTargetColumn = target;
                        fk.IsRequired = required;
                        fk.NavigationPropertyName = navigation?.Name;
                    }
                }
            }
            return maps.Values.Where(m => m.Type != null).ToList();
        }

        private static bool IsOfType(EntityType type, EntityType baseType)
        {
            for (var t = type; t != null; t = t.BaseType as EntityType)
                if (t == baseType) return true;
            return false;
        }

        /// <summary>CLR types that can be entities of the context: its DbSet element types and the
        /// types of their assemblies, by name.</summary>
        private static Dictionary<string, Type> CollectClrTypes(DbContext context)
        {
            var assemblies = new HashSet<System.Reflection.Assembly> { context.GetType().Assembly };
            foreach (var prop in context.GetType().GetProperties())
                if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                    assemblies.Add(prop.PropertyType.GetGenericArguments()[0].Assembly);
            var result = new Dictionary<string, Type>();
            foreach (var asm in assemblies)
                foreach (var type in asm.GetTypes().Where(t => t.IsClass))
                    if (!result.ContainsKey(type.Name)) result[type.Name] = type;
            return result;
        }
    }
}
