/*
 * Maps a DataTable onto the model. It reuses or adds a DbTable with the same name, then adds an
 * attribute for every column, either to a new entity for the table or straight to the root entity.
 */
using EasyData;
using System.Data;

namespace Korzh.EasyQuery.Db
{
    class DbTableModelExtractor
    {
        private readonly DbModel      _model;

        public DbTableModelExtractor(DbModel model)
        {
            _model  = model;
        }

        public void Extract(DataTable dataTable, bool createEntity)
        {
            // An existing table with this name is reused; a table of another type would fail the
            // DbTable cast.
            DbTable tbl = (DbTable)_model.Tables.FindByName(dataTable.TableName);
            if (tbl == null)
            {
                tbl = new DbTable();
                tbl.Name = dataTable.TableName;
                _model.Tables.Add(tbl);
            }

            Entity entity;

            // When no entity is requested, the column attributes are added to the root entity
            // itself.
            if (createEntity)
            {
                entity = _model.CreateEntity(_model.EntityRoot);
                entity.Name = tbl.Name;
                _model.EntityRoot.SubEntities.Add(entity);
            }
            else
            {
                entity = _model.EntityRoot;
            }
            foreach (DataColumn column in dataTable.Columns)
            {
                DbEntityAttr entityAttr = new DbEntityAttr(entity);
                entityAttr.Caption = column.ColumnName;
                entityAttr.Tables.Add(tbl);
                entityAttr.Expr = column.ColumnName;
                entityAttr.DataType = DataUtils.GetDataTypeBySystemType(column.DataType);
                // DataColumn.MaxLength is -1 for columns with no set length, and that value is
                // copied as is.
                entityAttr.Size = column.MaxLength;
                
                entityAttr.FillOperatorsWithDefaults(_model);

                _model.AssignEntityAttrID(entityAttr);

                entity.Attributes.Add(entityAttr);
            }
        }
    }
}
