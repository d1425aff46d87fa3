/*
 * Turns an Entity Framework 6 context's mapping into a query-builder model: each concrete,
 * unfiltered entity type becomes a table, an entity and its field attributes, and each foreign key
 * becomes a join link and a condition attribute. Tables are cached by name so repeated references
 * reuse one DbTable, and entities are grouped by the table they map to. After all types are read,
 * multiply referenced tables can be split into aliases, and entities are attached to the root in
 * table-name order, copying them for extra aliases. In table-per-hierarchy mode, types sharing a
 * table get aliases filtered by their discriminator values. Attribute creation and list-editor
 * setup run per property and per foreign key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Data.Entity;

using EntityFramework.Metadata;
using EntityFramework.Metadata.Extensions;

using Korzh.EasyQuery.Db;
using EasyData;

namespace Korzh.EasyQuery.EntityFramework
{
    public class DbContextModelExtractor
    {
        /// <summary>
        /// The primary-key side of a foreign key: the referenced table and its target column,
        /// handed down so lookup editors can select key and display columns from that table.
        /// </summary>
        private struct ReferencedTable
        {
            public string TableName;
            public string PrimaryKey;
        }

        private DbModel _dbModel;

        /// <summary>
        /// One DbTable per table name, so a table reached both as an entity's own table and as a
        /// foreign-key end is added to the model once; Extract clears it.
        /// </summary>
        private Dictionary<string, DbTable> _allTables = new Dictionary<string, DbTable>();

        /// <summary>
        /// Entities in the order their types were read, grouped by mapped table name; a list with
        /// more than one entry means several entity types share one table.
        /// </summary>
        private Dictionary<string, List<Entity>> _tableEntities = new Dictionary<string, List<Entity>>();

        /// <summary>
        /// Used as-is when the constructor gets null options.
        /// </summary>
        private DbContextModelExtractorOptions _options = new DbContextModelExtractorOptions();

        public DbContextModelExtractor(DbModel model, DbContextModelExtractorOptions options = null)
        {
            _dbModel = model;
            if (options != null )
            {
                _options = options;
            }
        }

        public void Extract(DbContext context)
        {
            // Only the caches are reset here; the model passed to the constructor is added to, not
            // cleared.
            _allTables.Clear();
            _tableEntities.Clear();

            _dbModel.AddDefaultOperators();

            // Only concrete types are read; the same array is later searched to find lookup types
            // and string columns of referenced tables.
            var entityTypes = context.Db().Where(et => !et.Type.IsAbstract).ToArray();

            foreach (var entityType in entityTypes)
            {
                var eqEntityAttr = entityType.Type.GetCustomAttribute(typeof(EqEntityAttribute)) as EqEntityAttribute;
                // An ignored type gets no table, entity, attributes or links.
                if (eqEntityAttr != null && eqEntityAttr.Ignore)
                {
                    continue;
                }

                // Every configured filter must accept the type, otherwise it is skipped like an
                // ignored type.
                if (!ApplyFilters(entityType))
                {
                    continue;
                }

                var tableName = entityType.TableName;
                var schemaName = entityType.Schema;

                var table = EnsureTableAdded(tableName);
                // An empty or missing schema falls back to the default schema from the SQL
                // formats.
                table.SchemaName = !string.IsNullOrEmpty(schemaName) ? schemaName : _options.SqlFormats.DefaultSchemaName;

                // Type.Name holds no namespace, so the split usually returns the name unchanged;
                // it is the prefix of every attribute Id and editor Id of this entity.
                var entityTypeName = entityType.Type.Name.Split('.').Last();
                var entity = _dbModel.CreateEntity(null);
                entity.Id = Utils.ComposeKey(null, entityTypeName);
                entity.Name = DbModelLoadingUtils.PrettifyName(entityType.Type.Name);

                if (eqEntityAttr != null)
                {
                    if (!string.IsNullOrEmpty(eqEntityAttr.DisplayName)) entity.Name = eqEntityAttr.DisplayName;
                    entity.UseInConditions = eqEntityAttr.UseInConditions;
                    entity.UseInResult = eqEntityAttr.UseInResult;
                    entity.UseInSorting = eqEntityAttr.UseInSorting;
                    entity.Index = eqEntityAttr.Index;
                }

                entity.ObjType = entityType.Type;

                // Grouping by table name is what later lets aliases and hierarchy members find the
                // entities for a table.
                List<Entity> tableEntities;
                if ( _tableEntities.TryGetValue(tableName, out tableEntities))
                {
                    tableEntities.Add(entity);
                } else
                {
                    _tableEntities[tableName] = new List<Entity>() { entity };
                }

                // Counts every property, skipped ones included, so a default index follows the
                // mapping position; with properties Id (skipped as a foreign key) then Name, Name
                // gets index 1.
                var attrCounter = 0;
                foreach (var propType in entityType.Properties)
                {
                    var attr = CreateEntityAttribute(entityTypes, entity, entityType, propType);
                    if (attr != null)
                    {
                        attr.Tables.Add(table);
                        entity.Attributes.Add(attr);

                        // The code treats int.MaxValue as no explicit index from an attribute, so
                        // only then is the position used.
                        if (attr.Index == int.MaxValue)
                        {
                            attr.Index = attrCounter;
                        }
                    }
                    attrCounter++;
                }

                // Foreign-key columns were skipped in the property loop; they are handled here,
                // once per key, as a link plus an attribute.
                foreach (var fk in entityType.Fks)
                {
                    var fkTableName = fk.EntityMap.TableName;
                    var fkTable = EnsureTableAdded(fkTableName);

                    var pkTableName = fk.FkTargetColumn.EntityMap.TableName;
                    var pkTable = EnsureTableAdded(pkTableName);

                    var fkColumnName = fk.ColumnName;
                    var pkColumnName = fk.FkTargetColumn.ColumnName;

                    ReferencedTable? referencedTable = null;

                    //Check if we need to create a link.
                    if (fkTable != null && pkTable != null)
                    {
                        // A link with the same tables and columns already exists, so neither a
                        // link nor an attribute is added again.
                        if(_dbModel.Links.FindForeignKeyLink(fkTable, pkTable, fkColumnName, pkColumnName) == null )
                        {
                            var link = new TableLink();
                            // With splitting off, a pair of tables already joined by more than two
                            // links gets no further link or attribute; with splitting on, every
                            // key is kept and the splitter later turns repeats into aliases.
                            if (_dbModel.Links.FindByTables(fkTable, pkTable).Count() <= 2 || _options.SplitTablesOnMultiReference)
                            {
                                //Make sure we don't create links on itself.
                                if (fkTable != pkTable)
                                {
                                    link.Table1 = fkTable;
                                    link.Table2 = pkTable;
                                    // A required key joins inner, an optional one left outer, so
                                    // rows with a null key stay in results.
                                    link.LinkType = fk.IsRequired ? TableLinkType.Inner : TableLinkType.Left;
                                    link.AddCondition(LinkCondType.Simple, fkColumnName, pkColumnName, "=");
                                    _dbModel.Links.Add(link);
                                }

                                referencedTable = new ReferencedTable()
                                {
                                    TableName = pkTableName,
                                    PrimaryKey = fk.FkTargetColumn.ColumnName
                                };

                                var fkAttr = CreateEntityAttributeByForeignKey(entityTypes, entity, entityType, fk, referencedTable);
                                if (fkAttr != null)
                                {
                                    fkAttr.Tables.Add(table);
                                    entity.Attributes.Add(fkAttr);
                                    if (fkAttr.Index == int.MaxValue)
                                    {
                                        fkAttr.Index = attrCounter;
                                    }
                                }
                                // Advanced even when the attribute is ignored, keeping later
                                // default indexes tied to position.
                                attrCounter++;
                            }
                        }
                    }
                }
                // Runs after all indexes are set, whether explicit or from position.
                entity.Attributes.Reorder();
            }

            //Unwrap multi-link tables into aliases
            if (_options.SplitTablesOnMultiReference)
            {
                // Must run after every entity's links exist, since splitting decides from the full
                // set of links.
                new TableSplitter(_dbModel).SplitTablesIntoAliases();
            }

            // Tables are ordered by name so aliases that share a name sit next to each other; the
            // first keeps the original entity and each following one gets a copy.
            string prevTableName = null;
            //Init other member structures
            foreach (DbTable table in _dbModel.Tables.OrderBy(t => (t as DbTable).Name))
            {
                List<Entity> entitiesOfTable;
                foreach(var entity in _tableEntities.TryGetValue(table.Name, out entitiesOfTable) ? entitiesOfTable : new List<Entity>())
                {
                    //We don't treat first table specially
                    if (table.Name == prevTableName)
                    {
                        // The copy is named after the alias and takes the usage flags, but not the
                        // Id, Index or object type of the original.
                        var newEntity = _dbModel.CreateEntity(null);
                        newEntity.Name = DbModelLoadingUtils.PrettifyName(table.Alias);
                        newEntity.UseInConditions = entity.UseInConditions;
                        newEntity.UseInResult = entity.UseInResult;
                        newEntity.UseInSorting = entity.UseInSorting;
                        //Copy all attributes from table
                        entity.Scan(null, (attr) =>
                        {
                            var attrCopy = _dbModel.CreateEntityAttr(new DbEntityAttrDescriptor { Parent = newEntity, Expression = attr.Expr });
                            attrCopy.CopyFrom(attr);
                            // The copy's Id is built from the new entity's name and the attribute
                            // caption, not from the property name.
                            attrCopy.Id = newEntity.Name + "." + attr.Caption;                            
                            attrCopy.Tables.Clear();
                            //Set former table as its owner.
                            attrCopy.Tables.Add(table);
                            newEntity.Attributes.Add(attrCopy);
                        },
                        true);

                        _dbModel.EntityRoot.SubEntities.Add(newEntity);
                    } else
                    {
                        // for now we keep name the same as aliased table
                        if (table.Name != table.Alias)
                        {
                            // The first table of a name keeps the original entity, renamed after
                            // the alias when the splitter gave it one.
                            entity.Name = DbModelLoadingUtils.PrettifyName(table.Alias);
                        }
                        _dbModel.EntityRoot.SubEntities.Add(entity);
                    }
                }
                prevTableName = table.Name;
            }
            
            // special case code for TablePerHierarchy mode
            if (_options.TablePerHierarchy)
            {
                // for each hierarchy
                foreach(var table in _tableEntities)
                {
                    // at least two types in the hierarchy
                    if(table.Value.Count > 1)
                    {
                        // Only tables holding two or more entity types are treated as hierarchies;
                        // the first type keeps the base table, the rest get new aliases.
                        var baseTable = _dbModel.Tables.FindByName(table.Key) as DbTable;

                        for (int i = 0; i < table.Value.Count; i++)
                        {
                            var tableAlias = baseTable;

                            // get entity from metadata
                            var entity = table.Value[i];
                            // get entity map
                            IEntityMap entityMap = context.Db().First(et => et.Type == entity.ObjType);

                            // only alias secondary tables
                            if (i > 0)
                            {
                                // add table
                                tableAlias = _dbModel.CreateTableAlias(baseTable, entityMap.Type.Name);

                                // create a new attribute
                                entity.Scan(null, (attr) =>
                                {
                                    (attr as DbEntityAttr).Tables.Clear();
                                    (attr as DbEntityAttr).Tables.Add(tableAlias);
                                },
                                true);
                            } else
                            {
                                // The base table is renamed after the first type so each hierarchy
                                // member is shown under its own type name.
                                baseTable.Alias = entityMap.Type.Name;
                            }

                            List<string> constraints = new List<string>();

                            // get the constraints
                            foreach (var discriminator in entityMap.Discriminators)
                            {
                                // String defaults are quoted, others written as is; for alias
                                // Dogs, column Kind and default "Dog" this gives the alias SQL,
                                // then .Kind = 'Dog', while an int default 2 gives .Kind = 2.
                                string constraint = tableAlias.GetSqlExpr(_options.SqlFormats) + "." + discriminator.ColumnName + " = " + (discriminator.DefaultValue.GetType() == typeof(string) ? "'" + discriminator.DefaultValue.ToString() + "'" : discriminator.DefaultValue.ToString());
                                constraints.Add(constraint);
                            }

                            // Several discriminators are joined with AND; with none the condition
                            // is an empty string.
                            tableAlias.ExtraCondition = string.Join(" AND ", constraints);
                        }
                    }
                }
            }
            
            // Sub-entities were added in table order, so both lists are reordered by their indexes
            // at the end.
            _dbModel.EntityRoot.SubEntities.Reorder();
            _dbModel.EntityRoot.Attributes.Reorder();
        }

        /// <summary>
        /// Builds a field for one plain mapped property, or returns null when it is ignored, a
        /// foreign-key column or a navigation property, since foreign keys get their own attribute
        /// from the key loop.
        /// </summary>
        private DbEntityAttr CreateEntityAttribute(IEntityMap[] entityTypes, Entity entity, IEntityMap entityType, IPropertyMap property)
        {
            var entityTypeName = entityType.Type.Name.Split('.').Last();
            var tableName = entityType.TableName;
            var propertyName = property.PropertyName;
            var columnName = property.ColumnName;

            var propInfo = entityType.Type.GetProperty(propertyName);

            // The CLR property can be missing from the type, in which case the attribute settings,
            // captions and list editors from attributes are all skipped.
            var eqEntityAttr = propInfo != null && propInfo.IsDefined(typeof(EqEntityAttrAttribute))
                ? propInfo.GetCustomAttribute(typeof(EqEntityAttrAttribute)) as EqEntityAttrAttribute : null;

            if (eqEntityAttr != null && eqEntityAttr.Ignore)
            {
                return null;
            }

            if (property.IsFk || property.IsNavigationProperty)
            {
                return null;
            }

            // A property with no type is treated as a string for the data type.
            var propertyType = property.Type ?? typeof(string);

            var attr = _dbModel.CreateEntityAttr(new DbEntityAttrDescriptor { Parent = entity, Expression = columnName });
            // The Id uses the short type name and property name, for example Order.Total.
            attr.Id = entityTypeName + "." + propertyName;
            attr.Caption = propertyName;
            attr.DataType = DataUtils.GetDataTypeBySystemType(propertyType);
            attr.IsQuoted = true;

            // Hidden keys stay in the entity but are not offered to the user.
            if (property.IsPk && _options.HidePrimaryKeys)
            {
                attr.Hide();
            }

            // One Id pattern, VE_ followed by type and property, is shared by every editor this
            // property may get.
            var valueEditorId = "VE_" + entityTypeName + "_" + propertyName;

            //we'll create value editor here if attribute is enum
            if (propertyType.IsEnum)
            {
                var valueEditorConst = new ConstListValueEditor(valueEditorId);
                // value__ is the enum's hidden instance field, so only the named constants remain;
                // for enum Color { Red = 1 } the list holds key "1" with text "Red".
                foreach (var field in property.Type.GetFields().Where(f => !f.Name.Equals("value__")))
                {
                    valueEditorConst.Values.Add(field.GetRawConstantValue().ToString(), field.Name);
                }
                attr.DefaultEditor = valueEditorConst;
                attr.DisplayFormat = DataUtils.ComposeDisplayFormatForEnum(property.Type);
            }

            // Settings from attributes run last, so they can replace the caption, flags and the
            // enum editor set above.
            ConfigureEntityAttr(attr, entityTypes, propInfo, valueEditorId, tableName, columnName, eqEntityAttr);

            return attr;
        }

        /// <summary>
        /// Builds the condition field for one foreign key; its value is the key column, and the
        /// referenced table lets it get a lookup list of the target rows.
        /// </summary>
        private DbEntityAttr CreateEntityAttributeByForeignKey(IEntityMap[] entityTypes, Entity entity, IEntityMap entityType,
            IPropertyMap foreignKey,
            ReferencedTable? referencedTable)
        {
            var entityTypeName = entityType.Type.Name.Split('.').Last();
            var tableName = entityType.TableName;
            var propertyName = foreignKey.PropertyName;
            var columnName = foreignKey.ColumnName;

            // Attribute settings are read from the navigation property, since the key column may
            // have no CLR property of its own.
            var propertyInfo = foreignKey.NavigationPropertyName != null ? entityType.Type.GetProperty(foreignKey.NavigationPropertyName) : null;
            var eqEntityAttr = propertyInfo != null && propertyInfo.IsDefined(typeof(EqEntityAttrAttribute))
                ? propertyInfo.GetCustomAttribute(typeof(EqEntityAttrAttribute)) as EqEntityAttrAttribute : null;

            if (eqEntityAttr != null && eqEntityAttr.Ignore)
            {
                return null;
            }

            var attr = _dbModel.CreateEntityAttr(new DbEntityAttrDescriptor { Parent = entity, Expression = columnName });
            attr.Id = entityTypeName + "." + propertyName;
            // Without a navigation property the caption comes from the column name with its ID
            // part removed and then prettified.
            attr.Caption = foreignKey.NavigationPropertyName
                ?? DbModelLoadingUtils.PrettifyName( DbModelLoadingUtils.RemoveID(columnName));
            attr.DataType = DataUtils.GetDataTypeBySystemType(foreignKey.Type);
            attr.IsQuoted = true;

            // Key fields are meant for conditions only, unless an attribute on the navigation
            // property says otherwise.
            attr.UseInResult = false;
            attr.UseInSorting = false;

            var valueEditorId = "VE_" + entityTypeName + "_" + propertyName;

            ConfigureEntityAttr(attr, entityTypes, propertyInfo, valueEditorId, tableName, columnName, eqEntityAttr, referencedTable);

            return attr;
        }

        /// <summary>
        /// Applies attribute settings and then picks a value editor and operator set;
        /// referencedTable is given only for foreign keys.
        /// </summary>
        private void ConfigureEntityAttr(DbEntityAttr entityAttr, IEntityMap[] entityTypes, PropertyInfo propInfo, string valueEditorId, string tableName, string columnName,
            EqEntityAttrAttribute eqEntityAttrAttr = null, ReferencedTable? referencedTable = null)
        {
            //if attr with [EqEntityAttr]
            if (eqEntityAttrAttr != null)
            {
                if (!string.IsNullOrEmpty(eqEntityAttrAttr.DisplayName))
                {
                    // An empty DisplayName keeps the caption set by the caller.
                    entityAttr.Caption = eqEntityAttrAttr.DisplayName;
                }
                entityAttr.DisplayFormat = eqEntityAttrAttr.DisplayFormat;
                entityAttr.UseInResult = eqEntityAttrAttr.UseInResult;
                entityAttr.UseInConditions = eqEntityAttrAttr.UseInConditions;
                entityAttr.UseInSorting = eqEntityAttrAttr.UseInSorting;
                entityAttr.Index = eqEntityAttrAttr.Index;
            }

            var listValueSet = false;
            if (propInfo != null)
            {
                var displayAttr = propInfo.GetCustomAttribute(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute)) as System.ComponentModel.DataAnnotations.DisplayAttribute;
                // A Display attribute wins over the EqEntityAttr display name set above; without
                // it the caption is prettified.
                if (displayAttr != null)
                {
                    entityAttr.Caption = displayAttr.Name;
                }
                else
                {
                    entityAttr.Caption = DbModelLoadingUtils.PrettifyName(entityAttr.Caption);
                }

                //Value Editor support
                if (propInfo.IsDefined(typeof(EqListValueEditorAttribute)))
                {
                    listValueSet = true;
                    var valueEditorAttr = propInfo.GetCustomAttribute(typeof(EqListValueEditorAttribute)) as EqListValueEditorAttribute;

                    // Editor choice goes by priority: a named custom list, then a lookup display
                    // property, then a SQL query given in the attribute or built from the column's
                    // own values.
                    if (!string.IsNullOrEmpty(valueEditorAttr.ListName))
                    {
                        //we'll use standard editor
                        var customListVE = new CustomListValueEditor(valueEditorId, valueEditorAttr.ListName, "MENU");
                        entityAttr.DefaultEditor = customListVE;
                        _dbModel.Editors.Add(customListVE);
                    }
                    else if(!string.IsNullOrEmpty(valueEditorAttr.LookupDisplayProperty))
                    {
                        if (referencedTable != null)
                        {
                            //we'll construct a SQL based editor (lookup table)
                            var lookupType = entityTypes.Where(ent => ent.Type == propInfo.PropertyType).FirstOrDefault();
                            if (lookupType != null)
                            {
                                var lookupPropType = lookupType.Prop(valueEditorAttr.LookupDisplayProperty);
                                if (lookupPropType == null)
                                {
                                    // A display property that is not mapped or not a string stops
                                    // the whole extraction, since the lookup list needs a text
                                    // column.
                                    throw new DbContextModelExtractorException("Property " + valueEditorAttr.LookupDisplayProperty + " is not found in type " + lookupType.Type.Name);
                                } else if(lookupPropType.Type != typeof(string))
                                {
                                    throw new DbContextModelExtractorException("Property " + valueEditorAttr.LookupDisplayProperty + " is not of type System.String");
                                }

                                //lookup table columns
                                var lookupTableKeyColumn = _options.SqlFormats.QuoteIdentifier(referencedTable.Value.PrimaryKey);
                                var lookupTableDisplayColumn = _options.SqlFormats.QuoteIdentifier(lookupPropType.ColumnName);
                                var lookupTableName = _options.SqlFormats.QuoteIdentifier(referencedTable.Value.TableName);
                                // The editor selects key and display columns, so list entries
                                // store the key and show the text.
                                string sqlExpression = $"SELECT DISTINCT {lookupTableKeyColumn}, {lookupTableDisplayColumn} FROM {lookupTableName}";

                                //NOTE: this ordering has nothing to do with ordering of the list in the editor
                                if (valueEditorAttr.LookupDisplayOrder == SortDirection.Ascending)
                                {
                                    // Position 2 is the display column, so the query sorts by
                                    // shown text.
                                    sqlExpression += " ORDER BY 2 ASC";
                                }
                                else if (valueEditorAttr.LookupDisplayOrder == SortDirection.Descending)
                                {
                                    sqlExpression += " ORDER BY 2 DESC";
                                }

                                entityAttr.UseInConditions = true;
                                var sqlEditor = new SqlListValueEditor(valueEditorId, sqlExpression);
                                entityAttr.DefaultEditor = sqlEditor;
                                _dbModel.Editors.Add(sqlEditor);
                            }
                        }
                    } else
                    {
                        var sqlExpr = valueEditorAttr.SQL;
                        if (string.IsNullOrEmpty(sqlExpr))
                        {
                            //we'll construct a SQL based editor (use value of the column)
                            var columnNameQuoted = _options.SqlFormats.QuoteIdentifier(columnName);
                            var tableNameQuoted = _options.SqlFormats.QuoteIdentifier(tableName);
                            // With no SQL given, the column is selected twice so each distinct
                            // value is both key and text, sorted by value.
                            sqlExpr = $"SELECT DISTINCT { columnNameQuoted }, { columnNameQuoted } FROM { tableNameQuoted } ORDER BY 1";
                        }

                        var sqlEditor = new SqlListValueEditor(valueEditorId, sqlExpr);
                        entityAttr.DefaultEditor = sqlEditor;
                        _dbModel.Editors.Add(sqlEditor);
                    }
                    // List editors get a fixed set of equality, list and null operators instead of
                    // the defaults.
                    entityAttr.Operations.AddByIDs(_dbModel, "Equal,InList,NotEqual,NotInList,IsNull,IsNotNull");
                }
            }
            // A foreign key without a list attribute tries to build a lookup from the referenced
            // table.
            if (!listValueSet && referencedTable != null)
            {
                if (!string.IsNullOrEmpty(referencedTable.Value.TableName))
                {
                    //we'll Build up list editor based on referenced table.
                    var columnsInTables = new List<string>();
                    //here we find all text (varchar) columns in the tables and use the first one.
                    foreach (var entType in entityTypes)
                    {
                        if (entType.TableName == referencedTable.Value.TableName)
                        {
                            foreach(var prop in entType.Properties)
                            {
                                // Only plain string columns count as display candidates; keys,
                                // foreign keys and navigation properties are left out.
                                if (prop.Type == typeof(string) && !prop.IsFk && !prop.IsPk && !prop.IsNavigationProperty)
                                {
                                    columnsInTables.Add(prop.ColumnName);
                                }
                            }
                        }
                    }

                    if (columnsInTables.Count > 0)
                    {
                        var lookupTableKeyColumn = _options.SqlFormats.QuoteIdentifier(referencedTable.Value.PrimaryKey);
                        // ChooseField picks one of the candidates for the referenced table as the
                        // shown text.
                        var lookupTableDisplayColumn = _options.SqlFormats.QuoteIdentifier(DbModelLoadingUtils.ChooseField(columnsInTables, referencedTable.Value.TableName));
                        var lookupTableName = _options.SqlFormats.QuoteIdentifier(referencedTable.Value.TableName);
                        // Here the list is sorted by the key column, not by the shown text.
                        var sqlExpr = $"SELECT DISTINCT { lookupTableKeyColumn }, { lookupTableDisplayColumn } FROM { lookupTableName } ORDER BY 1";


                        entityAttr.UseInConditions = true;
                        var sqlEditor = new SqlListValueEditor(valueEditorId, sqlExpr);
                        entityAttr.DefaultEditor = sqlEditor;
                        _dbModel.Editors.Add(sqlEditor);
                        entityAttr.Operations.AddByIDs(_dbModel, "Equal,InList,NotEqual,NotInList,IsNull,IsNotNull");
                        return;
                    }
                } else
                {
                    entityAttr.FillOperatorsWithDefaults(_dbModel);
                    return;
                }
            }
            // Also reached when a referenced table has no string columns, leaving the key field
            // with default operators and no lookup list.
            entityAttr.FillOperatorsWithDefaults(_dbModel);
        }

        /// <summary>
        ///  Check all supplied filers and only add if value remains true for all.
        /// </summary>
        /// <param name="entityType"></param>
        /// <returns></returns>
        private bool ApplyFilters(IEntityMap entityType)
        {
            foreach(var filterFunc in _options.Filters)
            {
                // Stops at the first filter that rejects; with no filters every type passes.
                if (!filterFunc.Invoke(entityType)) return false;
            }
            return true;
        }

        /// <summary>
        /// Lookup table, create if not exists.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private Table EnsureTableAdded(string tableName)
        {
            DbTable table;
            if (!_allTables.TryGetValue(tableName, out table))
            {
                // A new table has only its name; its schema is set only when an entity type mapped
                // to it is read, so a table reached only through a foreign key keeps none.
                table = new DbTable { Name = tableName };
                _dbModel.Tables.Add(table);
                _allTables[tableName] = table;
                return table;
            }
            return table;
        }

    }
}
