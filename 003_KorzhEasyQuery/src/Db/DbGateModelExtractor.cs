/*
 * Rebuilds the model from the database the DbGate is connected to. It clears the model and adds
 * default operators. It reads table and foreign-key info, either for the whole database or for
 * each schema in the options. It adds a DbTable for each table that passes the filters and turns
 * the foreign keys into TableLinks, optionally splitting tables into aliases. Finally it creates
 * one entity per model table, with an attribute per filtered field and a SQL list editor for
 * fields that reference another table. Field lists are fetched through GetDbTableFields and cached
 * by schema and table name, so each table is read from the database once per Extract call.
 */
using EasyData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Korzh.EasyQuery.Db
{
    class DbGateModelExtractor
    {
        private readonly DbModel      _model;
        private readonly DbGate _dbGate;
        private readonly DbConnectionModelLoaderOptions _options;

        private readonly Dictionary<string, DbFieldInfoList> _tableFieldsCache = new Dictionary<string, DbFieldInfoList>(StringComparer.OrdinalIgnoreCase);

        public DbGateModelExtractor(DbModel model, DbGate dbGate, DbConnectionModelLoaderOptions options)
        {
            _model  = model;
            _dbGate = dbGate;
            // A null options argument falls back to default options, so _options is never null.
            _options = options ?? new DbConnectionModelLoaderOptions();
        }

        public void Extract()
        {
            // Clearing the cache makes a repeated Extract call read fresh field lists.
            _tableFieldsCache.Clear();

            _model.Clear();

            _model.AddDefaultOperators();

            DbTableInfoList tableInfoList;
            DbLinkInfoList  linkInfoList;

            // With no schemas configured, tables and links are read at database level with an
            // empty schema name.
            if (_options.Schemas.Count == 0)
            {
                tableInfoList = _dbGate.GetTables(_dbGate.Connection.Database, string.Empty);
                linkInfoList  = _dbGate.GetLinks(_dbGate.Connection.Database, string.Empty);
            }
            else
            {
                tableInfoList = new DbTableInfoList();
                linkInfoList  = new DbLinkInfoList();

                // The same table can come back for more than one listed schema; its ToString text
                // is used as the key so that it is added only once.
                var addedTables = new Dictionary<string, DbTableInfo>();

                foreach (var schemaName in _options.Schemas)
                {
                    foreach (DbTableInfo dbTableInfo in _dbGate.GetTables(_dbGate.Connection.Database, schemaName))
                    {
                        var dbInfoKey = dbTableInfo.ToString();

                        if (!addedTables.ContainsKey(dbInfoKey))
                        {
                            addedTables.Add(dbInfoKey, dbTableInfo);
                            tableInfoList.Add(dbTableInfo);
                        }
                    }

                    foreach (DbLinkInfo dbLinkInfo in _dbGate.GetLinks(_dbGate.Connection.Database, schemaName))
                    {
                        // It is OK. Links don't have schema.
                        linkInfoList.Add(dbLinkInfo);
                    }

                }
            }

            
            foreach (DbTableInfo tableInfo in tableInfoList)
            {
                
                // A table is kept only if every table filter returns true; an empty filter list
                // keeps all tables.
                if(ApplyTableFilters(_options.TableFilters, tableInfo))
                {
                    GetDbTableFields(tableInfo.DBName, tableInfo.SchemaName, tableInfo.Name);
                    DbTable tbl = new DbTable();
                    tbl.DBName     = tableInfo.DBName;
                    tbl.SchemaName = tableInfo.SchemaName;
                    tbl.Name       = tableInfo.Name;
                    // The alias starts equal to the table name and later becomes the entity name.
                    tbl.Alias      = tableInfo.Name;
                    _model.Tables.Add(tbl);
                }
            }

            foreach (DbLinkInfo link in linkInfoList)
            {
                DbTable t1 = _model.Tables.FindByName(link.Table1Name) as DbTable;
                DbTable t2 = _model.Tables.FindByName(link.Table2Name) as DbTable;

                // Links that point to a filtered-out or unknown table are dropped.
                if (t1 != null && t2 != null)
                {
                    // A link is added while the model holds at most two links for this pair, or
                    // always when splitting is on. So a third link between the same tables is
                    // still added, but a fourth is not.
                    if(_model.Links.FindByTables(t1, t2).Count() <= 2 || _options.SplitTablesOnMultiReference)
                    {
                        var table = GetDbTableFields(_dbGate.Connection.Database, t1.SchemaName, link.Table1Name);
                        var fieldInfo = table.FirstOrDefault(f => f.Name == link.Field1Name);
                        bool isOutJoin = fieldInfo.IsNullable;

                        // A nullable referencing field gives an outer link, so rows with no
                        // referenced row are not lost.
                        TableLink tbl = new TableLink() { Table1 = t1, Table2 = t2, LinkType = isOutJoin? TableLinkType.Left : TableLinkType.Inner };
                        TableLink.Condition cond = new TableLink.Condition(tbl);
                        cond.Expr1 = link.Field1Name;
                        cond.Expr2 = link.Field2Name;
                        cond.Operator = "=";
                        tbl.Conditions.Add(cond);
                        _model.Links.Add(tbl);
                    }
                }
            }

            // Splitting runs after all links exist, because it works on the links just added.
            if (_options.SplitTablesOnMultiReference)
            {
                var tableSplitter = new TableSplitter(_model);
                tableSplitter.SplitTablesIntoAliases();
            }


            foreach(var table in _model.Tables)
            {
                var modelTable = (DbTable)table;

                var schemaName = modelTable.SchemaName;
                // Each model table must have a table info with the same name and schema; First
                // throws otherwise.
                var tableInfo = tableInfoList.First(t => t.Name == modelTable.Name && t.SchemaName == schemaName);
                var fieldsOfTable = GetDbTableFields(tableInfo.DBName, tableInfo.SchemaName, tableInfo.Name);

                Entity entity = _model.CreateEntity(null);

                var entityName = modelTable.Alias;

                // Names are built in order: alias, then prettified, then made singular.
                // Singularization therefore works on the prettified text.
                if (_options.PrettifyNames)
                {
                    entityName = DbModelLoadingUtils.PrettifyName(modelTable.Alias, _dbGate.GetFormatType());
                }

                if (_options.ReplaceToSingularNames)
                {
                    entityName = DbModelLoadingUtils.MakeSingle(entityName);
                }

                entity.Name = entityName;

                // A table whose fields are all keys gets a hidden entity; an empty field list also
                // counts as all keys.
                if(IsM2MTable(fieldsOfTable))
                {
                    entity.Hide();
                }
                
                _model.EntityRoot.SubEntities.Add(entity);

                foreach (DbFieldInfo fld in fieldsOfTable)
                {
                    // Fields that fail any field filter get no attribute.
                    if(ApplyFieldFilters(_options.FieldFilters, fld))
                    {
                        DbEntityAttr entityAttr = new DbEntityAttr(entity);

                        if(_options.PrettifyNames)
                        {
                            entityAttr.Caption = DbModelLoadingUtils.PrettifyName(fld.Name, _dbGate.GetFormatType());
                        }
                        else
                        {
                            entityAttr.Caption = fld.Name;
                        }

                        // Key fields stay visible unless HideKeyFields is set.
                        if(fld.IsKey && _options.HideKeyFields)
                        {
                            entityAttr.Hide();
                        }

                        entityAttr.IsNullable = fld.IsNullable;

                        entityAttr.Tables.Add(modelTable);
                        entityAttr.Expr = fld.Name;
                        entityAttr.DataType = fld.FieldType;
                        entityAttr.Size = (int)fld.Size;

                        //check to find a referenced entity

                        var referenceTable = FindReferencedTable(fld.Name, tableInfo.Name, linkInfoList);
                        if (referenceTable != null)
                        {
                            // The caption is rebuilt from the current caption with RemoveID
                            // applied, and it is prettified even when PrettifyNames is off.
                            entityAttr.Caption = DbModelLoadingUtils.PrettifyName(DbModelLoadingUtils.RemoveID(entityAttr.Caption), _dbGate.GetFormatType());

                            // The editor ID joins the table and field names, for example
                            // VE_Orders_CustomerID.
                            var editor = new SqlListValueEditor("VE_" + modelTable.Name + "_" + fld.Name);

                            // The referenced table's fields are read with this table's schema
                            // name.
                            var refFields = GetDbTableFields(_dbGate.Connection.Database, modelTable.SchemaName, referenceTable.TableName);

                            var textFieldNames = new List<string>();
                            // Non-key string columns are the candidates for the text shown in the
                            // lookup list.
                            foreach (DbFieldInfo fld_ in refFields)
                                if (fld_.FieldType == DataType.String && !fld_.IsKey)
                                    textFieldNames.Add(fld_.Name);

                            // When the referenced table has no such column, the attribute keeps no
                            // editor and UseInConditions is not set here.
                            if (textFieldNames.Count > 0)
                            {
                                var formats = new SqlFormats();

                                formats.SetDefaultFormats(_dbGate.GetFormatType());

                                // {0} and {1} are the identifier quotes. With [ and ], key Id,
                                // table Customers and chosen field Name, this gives SELECT
                                // DISTINCT [Id], [Name] \n FROM [Customers].
                                editor.SQL = string.Format(
                                    "SELECT DISTINCT {0}" + referenceTable.PrimaryKey + "{1}, {0}"
                                    + DbModelLoadingUtils.ChooseField(textFieldNames, referenceTable.TableName)
                                    + "{1} \n FROM {0}" + referenceTable.TableName + "{1}",
                                    formats.IdentQuote1, formats.IdentQuote2);

                                entityAttr.UseInConditions = true;

                                _model.Editors.Add(editor);

                                entityAttr.SetDefaultEditorWithoutChecking(editor);
                            }
                        }

                        // Operators are filled after the data type and editor are set.
                        entityAttr.FillOperatorsWithDefaults(_model);

                        // The attribute gets its ID before it is added to the entity.
                        _model.AssignEntityAttrID(entityAttr);

                        entity.Attributes.Add(entityAttr);
                    }
                }
            }
        }

        private DbFieldInfoList GetDbTableFields(string dbName, string schemaName, string tableName)
        {
            // The first request for a schema and table name hits the database; later ones reuse
            // the stored list, whatever database is passed.
            var cacheKey = schemaName + "." + tableName;
            if(!_tableFieldsCache.TryGetValue(cacheKey, out DbFieldInfoList fieldList))
            {
                fieldList = _dbGate.GetFields(dbName, schemaName, tableName);
                _tableFieldsCache[cacheKey] = fieldList;
            }
            return fieldList;
        }

        /// <summary>
        /// Returns false at the first filter that rejects the table.
        /// </summary>
        private bool ApplyTableFilters(IEnumerable<Func<DbTableInfo, bool>> filters, DbTableInfo tableInfo)
        {
            foreach (var filter in filters)
            {
                if (!filter(tableInfo))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as ApplyTableFilters, applied to fields.
        /// </summary>
        private bool ApplyFieldFilters(IEnumerable<Func<DbFieldInfo, bool>> filters, DbFieldInfo fieldInfo)
        {
            foreach(var filter in filters)
            {
                if(!filter(fieldInfo))
                {
                    return false;
                }
            }

            return true;
        }

        #region Helpers
        /// <summary>
        /// Holds the table a field points to and the field on that side of the link.
        /// </summary>
        private class ReferencedTable
        {
            public string TableName;
            public string PrimaryKey;
        }

        /// <summary>
        /// True when no field is a non-key field, including an empty list.
        /// </summary>
        private bool IsM2MTable(DbFieldInfoList fieldsOfTable)
        {
            foreach(var fld in fieldsOfTable)
            {
                if(!fld.IsKey)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds a referenced table for the given field.
        /// </summary>
        /// <param name="FieldName">Table field name</param>
        /// <param name="TableName">Table name</param>
        /// <returns></returns>
        private ReferencedTable FindReferencedTable(string FieldName, string TableName, DbLinkInfoList links)
        {
            // Returns the first link that matches; names are compared exactly, with case.
            foreach (DbLinkInfo linkInfo in links)
            {
                if (linkInfo.Field1Name == FieldName && linkInfo.Table1Name == TableName)
                    return new ReferencedTable() { TableName = linkInfo.Table2Name, PrimaryKey = linkInfo.Field2Name };
            }

            return null;
        }

        #endregion
    }
}
