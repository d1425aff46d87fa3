/*
 * Turns an entity-data-model mapping document into a DbModel in one Extract call that runs in
 * fixed passes. Conceptual entity types give key lists and base types. Storage entity sets become
 * DbTables, and conceptual entity sets become entities whose mapped scalar and complex properties
 * become attributes and sub-entities. Storage associations become TableLinks. The private
 * dictionaries carry data between these passes and are cleared at the start of each call, and a
 * last pass sorts tables by name and attaches each entity to the model root, cloning it for every
 * further table with the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Korzh.EasyQuery.Db;

namespace Korzh.EasyQuery.EntityFramework
{
	class EdmxModelExtractor
	{

		/// <summary>
		/// Maps a conceptual entity type's short name to its key property names; each value is a
		/// deferred query over the document, so it is re-run on every Contains check.
		/// </summary>
		Dictionary<string, IEnumerable<string>> primaryKeys = new Dictionary<string, IEnumerable<string>>();
		/// <summary>
		/// Maps a conceptual entity type's short name to the short name of its base type.
		/// </summary>
		Dictionary<string, string> baseType = new Dictionary<string, string>();
		DbModel dbModel;
		/// <summary>
		/// Maps a table name to the entity mapped onto it; when two conceptual sets resolve to the
		/// same table, the later one wins.
		/// </summary>
		Dictionary<string, Entity> tableEntity = new Dictionary<string, Entity>();
		/// <summary>
		/// Maps a storage entity set name to its table name, which falls back to the set name when
		/// no Table attribute exists.
		/// </summary>
		Dictionary<string, string> entitySetTableName = new Dictionary<string, string>();
		string conceptualSchemaNamespace;
		string conceptualSchemaAlias;
		string entityContainerName;

		readonly EdmxModelExtractorOptions _options;

		public EdmxModelExtractor(DbModel dbModel, EdmxModelExtractorOptions options)
		{
			this.dbModel = dbModel;
			// A null options object yields the defaults: splitting on, keys visible, no filters.
			_options = options ?? new EdmxModelExtractorOptions();
		}

		public void Extract(XDocument doc)
		{
			// The model and all state are rebuilt from scratch, so the same instance can run
			// Extract again.
			dbModel.Clear();
			dbModel.AddDefaultOperators();

			primaryKeys.Clear();
			baseType.Clear();
			tableEntity.Clear();
			entitySetTableName.Clear();

			XElement rootElement = doc.Root.ElementLocal("Runtime");
			XElement conceptualSchema = rootElement.ElementLocal("ConceptualModels").ElementLocal("Schema");

			XElement storageSchema = rootElement.ElementLocal("StorageModels").ElementLocal("Schema");

			conceptualSchemaNamespace = conceptualSchema.Attribute("Namespace").Value;
			conceptualSchemaAlias = conceptualSchema.Attribute("Alias").Value;

			XElement conceptualEditContainer = rootElement.ElementLocal("ConceptualModels").ElementLocal("Schema").ElementLocal("EntityContainer");
			entityContainerName = conceptualEditContainer.Attribute("Name").Value + ".";

			XElement storageEditContainer = rootElement.ElementLocal("StorageModels").ElementLocal("Schema").ElementLocal("EntityContainer");

			foreach (XElement ce in conceptualSchema.ElementsLocal("EntityType"))
			{
				string entityTypeName = ce.Attribute("Name").Value;
				XAttribute baseTypeAttribute = ce.Attribute("BaseType");
				if (baseTypeAttribute != null)
				{
					// Keeps only the text after the last dot, e.g. "Model.Person" gives "Person".
					string baseTypeName = baseTypeAttribute.Value.Split('.').Last();
					baseType[entityTypeName] = baseTypeName;
				}

				var keyElement = ce.ElementLocal("Key");
				IEnumerable<string> keys;
				if (keyElement != null)
				{
					keys = keyElement.ElementsLocal("PropertyRef").Select(c => c.Attribute("Name").Value);
					primaryKeys[entityTypeName] = keys;
				}
			}

			foreach (XElement es in storageEditContainer.ElementsLocal("EntitySet"))
			{
				string name = es.Attribute("Name").Value;
				var tableName = es.Attribute("Table") != null ? es.Attribute("Table").Value : name;
				string storageName = es.Attribute("EntityType").Value.Split('.').Last();
				var schemaName = es.Attribute("Schema") != null ? es.Attribute("Schema").Value : "";

				// Alias is the storage entity type's short name; later lookups by StoreEntitySet
				// and by association role find tables through it.
				DbTable table = new DbTable() { Name = tableName, SchemaName = schemaName, Alias = storageName };
				dbModel.Tables.Add(table);

				entitySetTableName[name] = tableName;
			}

			foreach (XElement ces in conceptualEditContainer.ElementsLocal("EntitySet"))
			{
				// The alias prefix is swapped for the namespace so the full type name is in one
				// form before it is compared with mapping TypeName values.
				string entityTypeName = ces.Attribute("EntityType").Value.Replace(conceptualSchemaAlias + ".", conceptualSchemaNamespace + ".");

				string storageName = entityTypeName.Split('.').Last();

				string name = ces.Attribute("Name").Value;

				// Filters see the conceptual set name; a rejected set gets no entity, so its table
				// is skipped in the final pass.
				if (!MatchesEntityFilters(name))
					continue;

				var entity = dbModel.CreateEntity(null);
				entity.Name = storageName;
				entity.Id = storageName;
				entity.DbSetName = name;

				// Indexed by the storage entity set that this conceptual set is mapped to, falling back
				// to the conceptual set name; the dictionary indexer throws when no storage set matches.
				string storeSet = doc.Descendants().Where(e => e.Name.LocalName == "EntitySetMapping" && e.Attribute("Name")?.Value == name)
					.SelectMany(e => e.DescendantsAndSelf()).Select(e => e.Attribute("StoreEntitySet")?.Value).FirstOrDefault(s => s != null) ?? name;
				tableEntity[entitySetTableName[storeSet]] = entity;

				// Both exact and IsTypeOf mappings of the type are read from anywhere in the
				// document, so a property can arrive twice; ProcessScalarProperty drops repeats by
				// Id.
				foreach (XElement ese in doc.Descendants().Where(e => e.Name.LocalName == "EntityTypeMapping" && (e.Attribute("TypeName").Value == entityTypeName || e.Attribute("TypeName").Value == $"IsTypeOf({entityTypeName})")).Elements())
				{
					if (ese != null)
					{

						string esset = ese.Attribute("StoreEntitySet").Value;

						var table = dbModel.Tables.FindByAlias(esset);

						foreach (XElement sp in ese.Elements().Where(e => e.Name.LocalName == "ScalarProperty"))
						{
							ProcessScalarProperty(sp, table, conceptualSchema, storageSchema, storageName, entity);
						}

						foreach (XElement cp in ese.Elements().Where(e => e.Name.LocalName == "ComplexProperty"))
						{
							ProcessComplexProperty(cp, table, conceptualSchema, storageSchema, storageName, entity);
						}


					}
				}
			}

			foreach (XElement a in storageSchema.ElementsLocal("Association"))
			{
				// Any exception while reading an association skips only that association.
				try
				{
					TableLink tl = new TableLink();
					var ends = a.ElementsLocal("End");
					// Only the first and last End elements are read.
					XElement end1 = ends.First();
					XElement end2 = ends.Last();

					string role1 = end1.Attribute("Role").Value.Split('.').Last();
					string role2 = end2.Attribute("Role").Value.Split('.').Last();

					string mul1 = end1.Attribute("Multiplicity").Value;
					string mul2 = end2.Attribute("Multiplicity").Value;

					XElement referentialConstraint = a.ElementLocal("ReferentialConstraint");
					XElement principal = referentialConstraint.ElementLocal("Principal");
					XElement dependent = referentialConstraint.ElementLocal("Dependent");

					// The roles are crossed: Table1 comes from the second end and Table2 from the
					// first; if either role names no table alias, the association is skipped.
					DbTable table1 = dbModel.Tables.FindByAlias(role2) as DbTable;
					DbTable table2 = dbModel.Tables.FindByAlias(role1) as DbTable;

					if (table1 == null || table2 == null)
					{
						continue;
					}

					tl.Table1 = table1;
					tl.Table2 = table2;

					var principalRefs = principal.ElementsLocal("PropertyRef").ToArray();
					var dependentRefs = dependent.ElementsLocal("PropertyRef").ToArray();

					// Principal and dependent key columns are paired by position, giving one
					// equality condition per column with the dependent column first.
					for (int i = 0; i < principalRefs.Length; i++)
					{
						tl.AddCondition(LinkCondType.Simple,
							dependentRefs[i].Attribute("Name").Value,
							principalRefs[i].Attribute("Name").Value,
							"=");
					}

					tl.LinkType = GetLinkType(mul1, mul2);

					dbModel.Links.Add(tl);

				}
				catch
				{
				}
			}


			// Runs before the fixing pass, which expects tables that share a Name to sit next to
			// each other once sorted.
			if (_options.SplitTablesOnMultiReference) {
				var splitter = new TableSplitter(dbModel);
				splitter.SplitTablesIntoAliases();
			}

			// ------- Fixing query model structure.
			string prevName = null;
			// OrderBy is stable, so among tables with one Name the earliest added keeps the
			// original entity and the rest get copies.
			foreach (var dmTable in dbModel.Tables.OrderBy(d => (d as DbTable).Name)) {
				var table = dmTable as DbTable;
				if (tableEntity.TryGetValue(table.Name, out var entity)) {
					if (table.Name == prevName) {
						// A repeat of the previous name: the entity is cloned under the prettified
						// alias, and each copied attribute is pointed at this table only.
						var newEntity = dbModel.CreateEntity(null);
						newEntity.Name = DbModelLoadingUtils.PrettifyName(table.Alias);
						newEntity.UseInConditions = entity.UseInConditions;
						newEntity.UseInResult = entity.UseInResult;
						newEntity.UseInSorting = entity.UseInSorting;

						entity.Scan(null, attr => {
							var newAttr = dbModel.CreateEntityAttr(new DbEntityAttrDescriptor { Parent = newEntity, Expression = attr.Expr });
							newAttr.CopyFrom(attr);
							// The Id is rebuilt from the new entity name and the caption so copies
							// do not collide with the original attributes.
							newAttr.Id = newEntity.Name + "." + attr.Caption;
							newAttr.Tables.Clear();
							newAttr.Tables.Add(table);
							newEntity.Attributes.Add(newAttr);
						}, true);

						dbModel.EntityRoot.SubEntities.Add(newEntity);
					}
					else {
						// A table whose alias differs from its name shows the prettified alias
						// instead of the type name.
						if (table.Name != table.Alias) {
							entity.Name = DbModelLoadingUtils.PrettifyName(table.Alias);
						}
						dbModel.EntityRoot.SubEntities.Add(entity);
					}
					prevName = table.Name;
				}
			}
		}


		/// <summary>
		/// Every filter must accept the id; with no filters every id passes.
		/// </summary>
		bool MatchesEntityFilters(string entityId)
		{
			foreach (var filter in _options.EntityFilters)
			{
				if (!filter(entityId)) return false;
			}
			return true;
		}

		/// <summary>
		/// Compares the strings exactly: "*" and "*" gives Multi, "0..1" then "*" gives One, and
		/// anything else, such as "1" then "*", gives Inner.
		/// </summary>
		static TableLinkType GetLinkType(string multiplicity1, string multiplicity2)
		{
			if (multiplicity1 == "*" && multiplicity2 == "*")
				return TableLinkType.Multi;

			if (multiplicity1 == "0..1" && multiplicity2 == "*")
				return TableLinkType.One;

			return TableLinkType.Inner;
		}


		/// <summary>
		/// entitySetType names the conceptual entity or complex type that supplies the key list and
		/// the property's data type; the attribute's expression is the mapped column name.
		/// </summary>
		void ProcessScalarProperty(XElement scalarPropertyMapping, Table table, XElement conceptualSchema, XElement storageSchema, string entitySetType, Entity parent)
		{

			string propertyName = scalarPropertyMapping.Attribute("Name").Value;

			string field = scalarPropertyMapping.Attribute("ColumnName").Value;

			var attr = dbModel.CreateEntityAttr(new DbEntityAttrDescriptor { Parent = parent, Expression = field });
			attr.Id = Utils.ComposeKey(parent.Id, propertyName);

			// A property already added through another matching mapping is dropped before any of
			// its settings are made.
			if (parent.Attributes.Any(a => a.Id == attr.Id))
				return;

			// Keys are found by type name; a hidden key stays in the model and keeps its sorting
			// setting.
			if (_options.HidePrimaryKeys && primaryKeys.TryGetValue(entitySetType, out var pkfield) && pkfield.Contains(propertyName)) {
				attr.UseInConditions = false;
				attr.UseInResult = false;
			}
			
			attr.Caption = propertyName;
			attr.PropName = Utils.ComposeKey(parent.Name, propertyName);
			// A missing Nullable attribute means nullable; a value bool.Parse cannot read throws
			// FormatException.
			attr.IsNullable = bool.Parse(scalarPropertyMapping.Attribute("Nullable")?.Value ?? "True");
			attr.Tables.Add(table);

			// Searches only the type named entitySetType itself; when no property matches,
			// DataType keeps the value it was created with.
			var conceptualProperty = (from e in conceptualSchema.Elements()
									  where (e. Name.LocalName == "EntityType" || e.Name.LocalName == "ComplexType") && e.Attribute("Name").Value == entitySetType
									  from p in e.Elements()
									  where p.Name.LocalName == "Property" && p.Attribute("Name").Value == propertyName
									  select p).FirstOrDefault();

			if (conceptualProperty != null) {
				string type = conceptualProperty.Attribute("Type").Value;
				attr.DataType = type.EdmxTypeToDataType();
				attr.IsNullable = bool.Parse(conceptualProperty.Attribute("Nullable")?.Value ?? "True");
			}

			attr.FillOperatorsWithDefaults(dbModel);

			parent.Attributes.Add(attr);
		}

		/// <summary>
		/// Turns a complex property into a sub-entity and recurses, passing the complex type's
		/// short name so nested scalars look up their types in that ComplexType definition.
		/// </summary>
		void ProcessComplexProperty(XElement complextProperty, Table table, XElement conceptualSchema, XElement storageSchema, string setType, Entity parent)
		{
			string entityName = complextProperty.Attribute("Name").Value;

			var conceptualEntityAttr = (from e in conceptualSchema.Elements()
										where (e.Name.LocalName == "EntityType" || e.Name.LocalName == "ComplexType") && e.Attribute("Name").Value == setType
										from p in e.Elements()
										where p.Name.LocalName == "Property" && p.Attribute("Name").Value == entityName
										select p).FirstOrDefault();

			// A complex property with no definition on its owning type stops the whole extraction.
			if (conceptualEntityAttr == null)
				throw new ArgumentNullException("Can't find definition for attribute " + entityName);

			string type = conceptualEntityAttr.Attribute("Type").Value.Replace(conceptualSchemaAlias + ".", conceptualSchemaNamespace + ".").Split('.').Last();

			var newEntity = dbModel.CreateEntity(null);
			newEntity.Name = entityName;
			newEntity.DbSetName = parent.DbSetName;

			// This overwrites the name set above, composing it from the parent's name when the
			// parent has one.
			newEntity.Name = parent.Name != null ? Utils.ComposeKey(parent.Name, entityName) : entityName;
			newEntity.Id = Utils.ComposeKey(parent.Id, entityName);


			foreach (XElement sp in complextProperty.ElementsLocal("ScalarProperty"))
			{
				ProcessScalarProperty(sp, table, conceptualSchema, storageSchema, type, newEntity);
			}

			foreach (XElement cp in complextProperty.ElementsLocal("ComplexProperty"))
			{
				ProcessComplexProperty(cp, table, conceptualSchema, storageSchema, type, newEntity);
			}
			// The sub-entity is attached only after its own attributes and nested entities are
			// filled.
			parent.SubEntities.Add(newEntity);
		}
	}

	public class EdmxModelExtractorOptions
	{
		public bool SplitTablesOnMultiReference { get; set; } = true;

		public bool HidePrimaryKeys { get; set; }

		/// <summary>
		/// A read-only view; filters are added only through AddEntityFilter.
		/// </summary>
		public IReadOnlyList<Func<string, bool>> EntityFilters => _entityFilters;

		List<Func<string, bool>> _entityFilters = new List<Func<string, bool>>();

		public void AddEntityFilter(Func<string, bool> filter)
		{
			_entityFilters.Add(filter);
		}
	}
}
