/*
 * Runs the PostgreSQL-specific bulk operations behind QueriesBase as hand-written SQL, sent
 * through Entity Framework contexts and repositories taken from the owning PostgreSQL object. Most
 * write methods follow one pattern. An IN list from CreateIn selects the rows. INSERT…SELECT
 * statements copy old and new values into D_InventoryItemHistory while the rows still hold their
 * old values. An UPDATE then applies the change, and all of these go out as one multi-statement
 * command. State changes cascade RecordState through child tables, and permanent deletes emit
 * ordered DELETE statements before removing external attachment files. The read methods turn LINQ
 * queries into SQL text and load the results into DataTable or DataSet objects.
 */
namespace iSiMAN5.Data.Databases
{
  using iSiMAN5.Data.Repositories;
  using iSiMAN5.Data.Models.Base;
  using iSiMAN5.Data.Models;
  using iSiMAN5.Data.Models.Lookuptables;
  using Npgsql;
  using CalroNia.Wpf.Extensions;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.Data;
  using System.Data.Common;
  using System.Data.Entity.Core.Objects;
  using System.Diagnostics;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Reflection;
  using System.Text;
  using System.Threading.Tasks;

  /// <summary>
  /// Keeps no query state between calls except the reader command in flight. Each method takes its
  /// own context or repository from _database and disposes it before returning. Every SQL text sent
  /// from here starts with a search_path statement, so table names stay unqualified throughout.
  /// </summary>
  internal class PostgreSQLQueries : QueriesBase
  {
    /// <summary>
    /// Supplies contexts, repositories, the multimedia storage settings used by the permanent
    /// deletes, and the project condition used by the lookup query.
    /// </summary>
    private readonly PostgreSQL _database;
    /// <summary>
    /// Holds the command whose reader is currently running. Only the private QueryDataAsync helpers
    /// set and clear it, so CancelQuery can stop a table or dataset read but not a RunQuery,
    /// InsertData or UpdateData command. Only one reference is kept, so when reads overlap only the
    /// latest one is reachable.
    /// </summary>
    private DbCommand _runningCommand;

    public PostgreSQLQueries(PostgreSQL database)
      : base()
    {
      _database = database;
    }

    /// <summary>
    /// Sets inspection date and inspector on the listed items that are in the Normal state, and
    /// writes one history row for each property that actually changes. The two history INSERTs must
    /// come before the UPDATE. They read the current column as OldValue and select only rows that
    /// still differ from the new value, so after the update they would find nothing. The current
    /// user is both the history Author and the new Inspector. An item whose date already matches
    /// but whose inspector differs therefore still gets an Inspector history row and is updated.
    /// </summary>
    public override void InspectionDate(IList<Guid> inventoryItemsGuids, DateTime? inspectionDate)
    {
      var ids = CreateIn(inventoryItemsGuids);
      // The EntityState and RecordState numbers are written into the SQL text as literals, while
      // every changing value travels as a parameter. {Guid()} becomes a per-row key expression
      // rather than one fixed value.
      var sql = $@"
INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	,""Date""
	,""Author""
	,""InventoryItemGuid""
	,""EntityType""
	,""EntityState""
	,""PropertyName""
	,""OldValue""
	,""NewValue"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""Guid"",
	""Type"",
	{(int)EntityState.Modified},
	'InspectionDate',
	""InspectionDate"",
  @InspectionDateString
FROM ""D_InventoryItem""
WHERE 
	""Guid"" IN ({ids}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  ""InspectionDate"" IS DISTINCT FROM @InspectionDate
	;

INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	,""Date""
	,""Author""
	,""InventoryItemGuid""
	,""EntityType""
	,""EntityState""
	,""PropertyName""
	,""OldValue""
	,""NewValue"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""Guid"",
	""Type"",
	{(int)EntityState.Modified},
	'Inspector',
	""Inspector"",
  @Inspector
FROM ""D_InventoryItem""
WHERE 
	""Guid"" IN ({ids}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  ""Inspector"" IS DISTINCT FROM @Inspector
	;

UPDATE ""D_InventoryItem"" SET
	""InspectionDate"" = @InspectionDate,
	""Inspector"" = @Inspector,
	""LastChange"" = @LastChange
WHERE 
	""Guid"" IN ({ids}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  (""InspectionDate"" IS DISTINCT FROM @InspectionDate OR ""Inspector"" IS DISTINCT FROM @Inspector)
;";
      // The date is sent twice. The typed value is used for the comparison and the update, and the
      // ToInvariantString form is used as the NewValue of the date history row. LastChange is read
      // once, so history Date and item LastChange carry the same timestamp.
      RunQuery(sql,
        new NpgsqlParameter("InspectionDate", (object)inspectionDate ?? DBNull.Value),
        new NpgsqlParameter("InspectionDateString", (object)inspectionDate.ToInvariantString() ?? DBNull.Value),
        new NpgsqlParameter("Inspector", Configuration.UsernameHandler()),
        new NpgsqlParameter("LastChange", System.DateTime.Now));
    }

    /// <summary>
    /// Works like InspectionDate but selects items by LevelGuid. Only items placed directly on the
    /// given levels change, because no level hierarchy is walked here.
    /// </summary>
    public override void InspectionDateLevel(IList<Guid> levelGuids, DateTime? inspectionDate)
    {
      var ids = CreateIn(levelGuids);
      var sql = $@"
INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	,""Date""
	,""Author""
	,""InventoryItemGuid""
	,""EntityType""
	,""EntityState""
	,""PropertyName""
	,""OldValue""
	,""NewValue"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""Guid"",
	""Type"",
	{(int)EntityState.Modified},
	'InspectionDate',
	""InspectionDate"",
  @InspectionDateString
FROM ""D_InventoryItem""
WHERE 
	""LevelGuid"" IN ({ids}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  ""InspectionDate"" IS DISTINCT FROM @InspectionDate
	;

INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	,""Date""
	,""Author""
	,""InventoryItemGuid""
	,""EntityType""
	,""EntityState""
	,""PropertyName""
	,""OldValue""
	,""NewValue"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""Guid"",
	""Type"",
	{(int)EntityState.Modified},
	'Inspector',
	""Inspector"",
  @Inspector
FROM ""D_InventoryItem""
WHERE 
	""LevelGuid"" IN ({ids}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  ""Inspector"" IS DISTINCT FROM @Inspector
	;

UPDATE ""D_InventoryItem"" SET
	""InspectionDate"" = @InspectionDate,
	""Inspector"" = @Inspector,
	""LastChange"" = @LastChange
WHERE 
	""LevelGuid"" IN ({ids}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  (""InspectionDate"" IS DISTINCT FROM @InspectionDate OR ""Inspector"" IS DISTINCT FROM @Inspector)
;";
      RunQuery(sql,
        new NpgsqlParameter("InspectionDate", (object)inspectionDate ?? DBNull.Value),
        new NpgsqlParameter("InspectionDateString", (object)inspectionDate.ToInvariantString() ?? DBNull.Value),
        new NpgsqlParameter("Inspector", Configuration.UsernameHandler()),
        new NpgsqlParameter("LastChange", System.DateTime.Now));
    }

    /// <summary>
    /// Assigns an inspection cycle to Normal items and logs both the cycle descriptions (OldValue
    /// and NewValue, looked up in L_InspectionCycle) and the raw guids (OldValueGuid and
    /// NewValueGuid). The extra IS NULL test is needed because comparing a NULL column with !=
    /// yields NULL in SQL. Without it, items that had no cycle yet would never be selected.
    /// </summary>
    public override void InspectionCycle(IList<Guid> inventoryItemsGuids, Guid inspectionCycleGuid)
    {
      var ids = CreateIn(inventoryItemsGuids);
      // The OldValue subquery compares against the row's own InspectionCycleGuid column, so each
      // item logs its own previous description. It is NULL for an item that had no cycle.
      var sql = $@"
INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	,""Date""
	,""Author""
	,""InventoryItemGuid""
	,""EntityType""
	,""EntityState""
	,""PropertyName""
	,""OldValue""
	,""OldValueGuid""
	,""NewValue""
	,""NewValueGuid"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""Guid"",
	""Type"",
	{(int)EntityState.Modified},
	'InspectionCycleGuid',
	(SELECT ""Description"" FROM ""L_InspectionCycle"" WHERE ""Guid""=""InspectionCycleGuid""),
	""InspectionCycleGuid"",
	(SELECT ""Description"" FROM ""L_InspectionCycle"" WHERE ""Guid""=@InspectionCycleGuid),
  @InspectionCycleGuid
FROM ""D_InventoryItem""
WHERE 
	""Guid"" IN ({ids}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  (""InspectionCycleGuid"" != @InspectionCycleGuid OR ""InspectionCycleGuid"" IS NULL)
	;

UPDATE ""D_InventoryItem"" SET
	""InspectionCycleGuid"" = @InspectionCycleGuid,
	""LastChange"" = @LastChange
WHERE 
	""Guid"" IN ({ids}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  (""InspectionCycleGuid"" != @InspectionCycleGuid OR ""InspectionCycleGuid"" IS NULL)
;";
      RunQuery(sql,
        new NpgsqlParameter("InspectionCycleGuid", inspectionCycleGuid),
        new NpgsqlParameter("Inspector", Configuration.UsernameHandler()),
        new NpgsqlParameter("LastChange", System.DateTime.Now));
    }

    /// <summary>
    /// Works like InspectionCycle but picks items through LevelGuid, so only items directly on the
    /// listed levels are changed and logged.
    /// </summary>
    public override void InspectionCycleLevel(IList<Guid> levelGuids, Guid inspectionCycleGuid)
    {
      var ids = CreateIn(levelGuids);
      var sql = $@"
INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	,""Date""
	,""Author""
	,""InventoryItemGuid""
	,""EntityType""
	,""EntityState""
	,""PropertyName""
	,""OldValue""
	,""OldValueGuid""
	,""NewValue""
	,""NewValueGuid"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""Guid"",
	""Type"",
	{(int)EntityState.Modified},
	'InspectionCycleGuid',
	(SELECT ""Description"" FROM ""L_InspectionCycle"" WHERE ""Guid""=""InspectionCycleGuid""),
	""InspectionCycleGuid"",
	(SELECT ""Description"" FROM ""L_InspectionCycle"" WHERE ""Guid""=@InspectionCycleGuid),
  @InspectionCycleGuid
FROM ""D_InventoryItem""
WHERE 
	""LevelGuid"" IN ({ids}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  (""InspectionCycleGuid"" != @InspectionCycleGuid OR ""InspectionCycleGuid"" IS NULL)
	;

UPDATE ""D_InventoryItem"" SET
	""InspectionCycleGuid"" = @InspectionCycleGuid,
	""LastChange"" = @LastChange
WHERE 
	""LevelGuid"" IN ({ids}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  (""InspectionCycleGuid"" != @InspectionCycleGuid OR ""InspectionCycleGuid"" IS NULL)
;";
      RunQuery(sql,
        new NpgsqlParameter("InspectionCycleGuid", inspectionCycleGuid),
        new NpgsqlParameter("Inspector", Configuration.UsernameHandler()),
        new NpgsqlParameter("LastChange", System.DateTime.Now));
    }

    /// <summary>
    /// Moves Normal items to another level and logs the old and new level names from D_Level
    /// together with their guids. Only LevelGuid and LastChange change; number and tag stay as they
    /// are.
    /// </summary>
    public override void ChangeLevel(IList<Guid> inventoryItemsGuids, Guid levelGuid)
    {
      var ids = CreateIn(inventoryItemsGuids);
      var sql = $@"
INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	,""Date""
	,""Author""
	,""InventoryItemGuid""
	,""EntityType""
	,""EntityState""
	,""PropertyName""
	,""OldValue""
	,""OldValueGuid""
	,""NewValue""
	,""NewValueGuid"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""Guid"",
	""Type"",
	{(int)EntityState.Modified},
	'LevelGuid',
	(SELECT ""Name"" FROM ""D_Level"" WHERE ""Guid""=""LevelGuid""),
	""LevelGuid"",
	(SELECT ""Name"" FROM ""D_Level"" WHERE ""Guid""=@LevelGuid),
  @LevelGuid
FROM ""D_InventoryItem""
WHERE 
	""Guid"" IN ({ids}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  (""LevelGuid"" != @LevelGuid OR ""LevelGuid"" IS NULL)
	;

UPDATE ""D_InventoryItem"" SET
	""LevelGuid"" = @LevelGuid,
	""LastChange"" = @LastChange
WHERE 
	""Guid"" IN ({ids}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  (""LevelGuid"" != @LevelGuid OR ""LevelGuid"" IS NULL)
;";
      RunQuery(sql,
        new NpgsqlParameter("LevelGuid", levelGuid),
        new NpgsqlParameter("Inspector", Configuration.UsernameHandler()),
        new NpgsqlParameter("LastChange", System.DateTime.Now));
    }

    /// <summary>
    /// Attaches works to a work order, prices them, and returns the row count reported by RunQuery.
    /// Only Normal works that are on no order yet and have no DoneDate qualify. Works already
    /// assigned elsewhere or already finished are skipped and not counted. Cost is Quantity times
    /// the technology cost, so quantity 3 with a technology cost of 25 gives 75. A work with no
    /// matching L_Technology row gets a NULL cost. No history rows are written for works.
    /// </summary>
    public override int AddToWorkOrder(IList<Guid> workGuids, Guid workOrderGuid)
    {
      var ids = CreateIn(workGuids);
      var sql = $@"
UPDATE ""D_Work"" SET
	""{nameof(Work.WorkOrderGuid)}"" = @{nameof(Work.WorkOrderGuid)},
  ""{nameof(Work.Cost)}"" = ""{nameof(Work.Quantity)}"" * (SELECT ""{nameof(Technology.Cost)}"" FROM ""L_Technology"" WHERE ""L_Technology"".""Guid""=""D_Work"".""TechnologyGuid""),
	""{nameof(Work.LastChange)}"" = @{nameof(Work.LastChange)}
WHERE 
	""Guid"" IN ({ids}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  ""{nameof(Work.WorkOrderGuid)}"" IS NULL AND
  ""{nameof(Work.DoneDate)}"" IS NULL
;";
      return RunQuery(sql,
        new NpgsqlParameter(nameof(Work.WorkOrderGuid), workOrderGuid),
        new NpgsqlParameter(nameof(Work.LastChange), System.DateTime.Now));
    }

    /// <summary>
    /// Detaches works only if they currently point at the given order, and clears both
    /// WorkOrderGuid and Cost. RecordState is not checked, so works in any state on that order are
    /// detached. Returns the number of rows changed.
    /// </summary>
    public override int RemoveFromWorkOrder(IList<Guid> workGuids, Guid workOrderGuid)
    {
      var ids = CreateIn(workGuids);
      var sql = $@"
UPDATE ""D_Work"" SET
	""{nameof(Work.WorkOrderGuid)}"" = null,
  ""{nameof(Work.Cost)}"" = null,
	""{nameof(Work.LastChange)}"" = @{nameof(Work.LastChange)}
WHERE 
	""Guid"" IN ({ids}) AND
  ""{nameof(Work.WorkOrderGuid)}"" = @{nameof(Work.WorkOrderGuid)}
;";
      return RunQuery(sql,
        new NpgsqlParameter(nameof(Work.WorkOrderGuid), workOrderGuid),
        new NpgsqlParameter(nameof(Work.LastChange), System.DateTime.Now));
    }

    /// <summary>
    /// Clears the order reference and cost from every work pointing at the order, in any record
    /// state, and returns how many were detached.
    /// </summary>
    public override int RemoveAllFromWorkOrder(Guid workOrderGuid)
    {
      var sql = $@"
UPDATE ""D_Work"" SET
	""{nameof(Work.WorkOrderGuid)}"" = null,
  ""{nameof(Work.Cost)}"" = null,
	""{nameof(Work.LastChange)}"" = @{nameof(Work.LastChange)}
WHERE 
  ""{nameof(Work.WorkOrderGuid)}"" = @{nameof(Work.WorkOrderGuid)}
;";
      return RunQuery(sql,
        new NpgsqlParameter(nameof(Work.WorkOrderGuid), workOrderGuid),
        new NpgsqlParameter(nameof(Work.LastChange), System.DateTime.Now));
    }

    public override void ModifyNumbers(Guid levelGuid, int startNumber, int difference)
    {
      var sql = $@"
INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	,""Date""
	,""Author""
	,""InventoryItemGuid""
	,""EntityType""
	,""EntityState""
	,""PropertyName""
	,""OldValue""
	,""NewValue"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""Guid"",
	""Type"",
	{(int)EntityState.Modified},
	'{nameof(InventoryItem.Number)}',
	""{nameof(InventoryItem.Number)}"",
  ""{nameof(InventoryItem.Number)}"" + @Difference
FROM ""D_InventoryItem""
WHERE 
	""LevelGuid"" = @LevelGuid  AND
	""RecordState"" = {(int)RecordStates.Active} AND
  ""{nameof(InventoryItem.Number)}"" >= @StartNumber
	;

UPDATE ""D_InventoryItem"" SET
	""{nameof(InventoryItem.Number)}"" = ""{nameof(InventoryItem.Number)}"" + @Difference,
	""{nameof(InventoryItem.LastChange)}"" = @LastChange
WHERE 
	""LevelGuid"" = @LevelGuid  AND
	""RecordState"" = {(int)RecordStates.Active} AND
  ""{nameof(InventoryItem.Number)}"" >= @StartNumber
;";
      RunQuery(sql,
        new NpgsqlParameter("LevelGuid", levelGuid),
        new NpgsqlParameter("StartNumber", startNumber),
        new NpgsqlParameter("Difference", difference),
        new NpgsqlParameter("Inspector", Configuration.UsernameHandler()),
        new NpgsqlParameter("LastChange", System.DateTime.Now));
    }

    /// <summary>
    /// Renumbers all Normal items on a level consecutively from startNumber and keeps their current
    /// order by Number. The temporary table fixes each item's old and new number before anything is
    /// written, so the history INSERT and the UPDATE both work from the pre-update numbering. For
    /// example, numbers 1, 2 and 5 with startNumber 1 become 1, 2 and 3. Only the third item is
    /// logged and updated, because the others already match.
    /// </summary>
    public override async Task ResetNumbers(Guid levelGuid, int startNumber)
    {
      // DROP IF EXISTS lets the CREATE succeed if an earlier run on the same session left the
      // table behind. The table is dropped again at the end of the same command.
      var sql = $@"
DROP TABLE IF EXISTS ""Tmp_ResetNumbers""
;

CREATE TEMPORARY TABLE ""Tmp_ResetNumbers"" AS
SELECT ""Guid"",
	""{nameof(InventoryItem.Number)}"",
	""Type"",
	row_number() over (order by ""{nameof(InventoryItem.Number)}"") + @StartNumber - 1 as ""NewNumber""
FROM
""D_InventoryItem"" 
WHERE 
	""LevelGuid"" = @LevelGuid  AND
	""RecordState"" = {(int)RecordStates.Active}
ORDER BY ""{nameof(InventoryItem.Number)}""
;

INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	,""Date""
	,""Author""
	,""InventoryItemGuid""
	,""EntityType""
	,""EntityState""
	,""PropertyName""
	,""OldValue""
	,""NewValue"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""Guid"",
	""Type"",
	{(int)EntityState.Modified},
	'{nameof(InventoryItem.Number)}',
	""{nameof(InventoryItem.Number)}"",
  ""NewNumber""
FROM ""Tmp_ResetNumbers"" 
WHERE ""{nameof(InventoryItem.Number)}"" != ""NewNumber""
;

UPDATE ""D_InventoryItem"" SET
	""{nameof(InventoryItem.Number)}"" = (SELECT ""NewNumber"" FROM ""Tmp_ResetNumbers"" WHERE ""Tmp_ResetNumbers"".""Guid"" = ""D_InventoryItem"".""Guid""),
	""{nameof(InventoryItem.LastChange)}"" = @LastChange
WHERE 
	""Guid"" IN (SELECT ""Guid"" FROM ""Tmp_ResetNumbers"") AND ""{nameof(InventoryItem.Number)}"" != (SELECT ""NewNumber"" FROM ""Tmp_ResetNumbers"" WHERE ""Tmp_ResetNumbers"".""Guid"" = ""D_InventoryItem"".""Guid"")
;

DROP TABLE ""Tmp_ResetNumbers""
;
";
      await RunQueryAsync(sql,
        new NpgsqlParameter("LevelGuid", levelGuid),
        new NpgsqlParameter("StartNumber", startNumber),
        new NpgsqlParameter("Inspector", Configuration.UsernameHandler()),
        new NpgsqlParameter("LastChange", System.DateTime.Now));
    }

    /// <summary>
    /// Rewrites the tags of Normal items on a level as consecutive numbers from startTag, stored as
    /// text. Items are ordered by Number, not by their current tags. Items numbered 3, 8 and 9 with
    /// startTag 100 get the tags "100", "101" and "102". The sequence matches ResetNumbers: a
    /// temporary table first, then history, then update, touching only items whose tag text
    /// changes.
    /// </summary>
    public override async Task ResetTags(Guid levelGuid, int startTag)
    {
      var sql = $@"
DROP TABLE IF EXISTS ""Tmp_ResetTags""
;

CREATE TEMPORARY TABLE ""Tmp_ResetTags"" AS
SELECT ""Guid"",
	""{nameof(InventoryItem.Tag)}"",
	""Type"",
	cast(row_number() over (order by ""{nameof(InventoryItem.Number)}"") + @StartTag - 1 as text) as ""NewTag""
FROM
""D_InventoryItem"" 
WHERE 
	""LevelGuid"" = @LevelGuid  AND
	""RecordState"" = {(int)RecordStates.Active}
ORDER BY ""{nameof(InventoryItem.Number)}""
;

INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	,""Date""
	,""Author""
	,""InventoryItemGuid""
	,""EntityType""
	,""EntityState""
	,""PropertyName""
	,""OldValue""
	,""NewValue"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""Guid"",
	""Type"",
	{(int)EntityState.Modified},
	'{nameof(InventoryItem.Tag)}',
	""{nameof(InventoryItem.Tag)}"",
  ""NewTag""
FROM ""Tmp_ResetTags""
WHERE ""{nameof(InventoryItem.Tag)}"" != ""NewTag""
;

UPDATE ""D_InventoryItem"" SET
	""{nameof(InventoryItem.Tag)}"" = (SELECT ""NewTag"" FROM ""Tmp_ResetTags"" WHERE ""Tmp_ResetTags"".""Guid"" = ""D_InventoryItem"".""Guid""),
	""{nameof(InventoryItem.LastChange)}"" = @LastChange
WHERE 
	""Guid"" IN (SELECT ""Guid"" FROM ""Tmp_ResetTags"") AND ""{nameof(InventoryItem.Tag)}"" != (SELECT ""NewTag"" FROM ""Tmp_ResetTags"" WHERE ""Tmp_ResetTags"".""Guid"" = ""D_InventoryItem"".""Guid"")
;

DROP TABLE ""Tmp_ResetTags""
;
";
      await RunQueryAsync(sql,
        new NpgsqlParameter("LevelGuid", levelGuid),
        new NpgsqlParameter("StartTag", startTag),
        new NpgsqlParameter("Inspector", Configuration.UsernameHandler()),
        new NpgsqlParameter("LastChange", System.DateTime.Now));
    }

    /// <summary>
    /// An empty list returns before any SQL is built. Otherwise the IN list goes to the private
    /// string overload, which runs the whole cascade.
    /// </summary>
    public override async Task InventoryItemChangeState(List<Guid> inventoryItemGuids, RecordStates newState)
    {
      if (inventoryItemGuids.Count == 0)
      {
        return;
      }

      var inventoryItemIn = CreateIn(inventoryItemGuids);
      await InventoryItemChangeState(inventoryItemIn, newState);
    }

    /// <summary>
    /// Auto-archives items through the listed works. The filter restricts the join inside the
    /// private overload to these work rows. An item is archived only when one of these works is
    /// done and its technology has AutoArchive set. An empty list does nothing.
    /// </summary>
    public override async Task InventoryItemAutoArchive(List<Guid> workGuids)
    {
      if (workGuids.Count == 0)
      {
        return;
      }

      var filter = $@"""D_Work"".""{nameof(Work.Guid)}"" IN ({CreateIn(workGuids)})";
      await InventoryItemAutoArchive(filter);
    }

    /// <summary>
    /// Auto-archives every qualifying item in the project. The project guid is written into the
    /// filter as a quoted literal rather than sent as a parameter.
    /// </summary>
    public override async Task InventoryItemAutoArchive(Guid projectGuid)
    {
      var filter = $@"""D_InventoryItem"".""{nameof(InventoryItem.ProjectGuid)}"" = '{projectGuid}'";
      await InventoryItemAutoArchive(filter);
    }

    /// <summary>
    /// Soft-deletes or restores levels together with everything beneath them. A restore only brings
    /// back rows in the ParentRemoved state. A child that was deleted on its own before its parent
    /// therefore stays deleted when the parent returns.
    /// </summary>
    public override async Task LevelChangeState(List<Guid> levelGuids, RecordStates newState)
    {
      // The old and new state pairs below assume a level moves between Normal and the requested
      // state and its children between Normal and ParentRemoved. These two targets are refused
      // before any SQL is built.
      if (newState == RecordStates.ParentRemoved || newState == RecordStates.Archived)
      {
        throw new InvalidOperationException("Cannot change state to ParentRemoved or Archived.");
      }

      if (levelGuids.Count == 0)
      {
        return;
      }

      var levelIn = CreateIn(levelGuids);

      // A delete (newState Deleted) moves chosen levels from Normal to Deleted and their children
      // from Normal to ParentRemoved. A restore (newState Normal) moves chosen levels from Deleted
      // to Normal and their children from ParentRemoved to Normal.
      var newChildState = newState == RecordStates.Active ? RecordStates.Active : RecordStates.ParentRemoved;
      var oldState = newState == RecordStates.Active ? RecordStates.Deleted : RecordStates.Active;
      var oldChildState = newState == RecordStates.Active ? RecordStates.ParentRemoved : RecordStates.Active;

      // The recursive CTE starts from the chosen levels in any state and descends only through
      // child levels in OldChildState. A subtree below a child that is in another state is not
      // walked. DISTINCT and the primary key keep each level once in Tmp_Levels.
      var sql = $@"
DROP TABLE IF EXISTS ""Tmp_Levels""
;

CREATE TEMPORARY TABLE ""Tmp_Levels"" (
 ""Guid"" uuid PRIMARY KEY
)
;

WITH RECURSIVE
  levels AS (
     SELECT ""Guid"" FROM ""D_Level"" WHERE ""Guid"" IN ({levelIn})
     UNION ALL
     SELECT ""D_Level"".""Guid"" FROM ""D_Level"", levels
     WHERE ""D_Level"".""ParentGuid""=levels.""Guid"" AND ""D_Level"".""{nameof(Level.RecordState)}"" = @OldChildState
  )
  INSERT INTO ""Tmp_Levels"" SELECT DISTINCT ""Guid"" FROM levels 
  ;
";

      // Chosen levels change only if they are in OldState. On a delete, a level that is already
      // deleted is left untouched. On a restore, a level that is already Normal is left untouched.
      sql += $@"
UPDATE ""D_Level""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewState
WHERE
	""Guid"" IN ({levelIn}) AND ""RecordState"" = @OldState
;";

      // Descendant levels, excluding the chosen ones, take the child state.
      sql += $@"
UPDATE ""D_Level""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""Guid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"") AND ""Guid"" NOT IN ({levelIn}) AND ""RecordState"" = @OldChildState
;";

      // The remaining statements cascade to rows tied to every collected level, including the
      // chosen ones. These are level attachments and UDF data, then item notes, item UDF data,
      // work attachments, works, pathogens, group species and item attachments, with the items
      // themselves last. The item subqueries filter only by LevelGuid, not by RecordState. That is
      // why the items can be updated last without hiding their children from the earlier
      // statements.
      sql += @"
UPDATE ""D_Attachment""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"") AND
	""RecordState"" = @OldChildState
;";

      sql += @"
UPDATE ""D_UdfData""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"") AND
	""RecordState"" = @OldChildState
;";

      sql += @"
UPDATE ""D_InventoryItemNote""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"")) AND
	""RecordState"" = @OldChildState
;";

      sql += @"
UPDATE ""D_UdfData""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"")) AND
	""RecordState"" = @OldChildState
;";

      sql += @"
UPDATE ""D_Attachment""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""WorkGuid"" IN (SELECT ""Guid"" FROM ""D_Work"" WHERE ""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels""))) AND
	""RecordState"" = @OldChildState
;";

      sql += @"
UPDATE ""D_Work""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"")) AND
	""RecordState"" = @OldChildState
;";

      sql += @"
UPDATE ""D_TreePathogen""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"")) AND
	""RecordState"" = @OldChildState
;";

      sql += @"
UPDATE ""D_InventoryItemGroupSpecies""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"")) AND
	""RecordState"" = @OldChildState
;";

      sql += @"
UPDATE ""D_Attachment""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"")) AND
	""RecordState"" = @OldChildState
;";

      sql += @"
UPDATE ""D_InventoryItem""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""Guid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"")) AND
	""RecordState"" = @OldChildState
;";

      sql += @"
DROP TABLE ""Tmp_Levels""
;
";

      // All state values are sent as their integer codes, matching how RecordState is compared in
      // every statement above.
      await RunQueryAsync(sql,
        new NpgsqlParameter("Inspector", Configuration.UsernameHandler()),
        new NpgsqlParameter("LastChange", System.DateTime.Now),
        new NpgsqlParameter("NewState", (int)newState),
        new NpgsqlParameter("NewChildState", (int)newChildState),
        new NpgsqlParameter("OldState", (int)oldState),
        new NpgsqlParameter("OldChildState", (int)oldChildState));
    }

    /// <summary>
    /// Applies the same state mapping as LevelChangeState to projects and their whole tree. This
    /// covers settings, level settings, UDF settings and options, levels, level and item data,
    /// works, work orders and attachments. Project settings are matched by the project's own guid,
    /// and level settings and project-level UDF settings by ProjectSettingsGuid against the project
    /// guids, so a project and its settings share one guid. No recursion is needed, because levels
    /// are reached through their level settings rather than through ParentGuid.
    /// </summary>
    public override async Task ProjectChangeState(List<Guid> projectGuids, RecordStates newState)
    {
      if (newState == RecordStates.ParentRemoved || newState == RecordStates.Archived)
      {
        throw new InvalidOperationException("Cannot change state to ParentRemoved or Archived.");
      }

      if (projectGuids.Count == 0)
      {
        return;
      }

      var projectIn = CreateIn(projectGuids);

      var newChildState = newState == RecordStates.Active ? RecordStates.Active : RecordStates.ParentRemoved;
      var oldState = newState == RecordStates.Active ? RecordStates.Deleted : RecordStates.Active;
      var oldChildState = newState == RecordStates.Active ? RecordStates.ParentRemoved : RecordStates.Active;

      var sql = $@"
UPDATE ""D_Project""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewState
WHERE
	""Guid"" IN ({projectIn}) AND ""RecordState"" = @OldState
;";

      // The project row itself takes NewState, while its settings rows take the child state, as in
      // the level cascade.
      sql += $@"
UPDATE ""D_ProjectSettings""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""Guid"" IN ({projectIn}) AND ""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_LevelSettings""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""ProjectSettingsGuid"" IN ({projectIn}) AND ""RecordState"" = @OldChildState
;";

      // UDF settings and their options are handled twice: once through level settings and once
      // attached directly to the project settings.
      sql += $@"
UPDATE ""D_UdfSettings""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""LevelSettingsGuid"" IN (SELECT ""Guid"" FROM ""D_LevelSettings"" WHERE ""ProjectSettingsGuid"" IN ({projectIn})) AND ""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_UdfOption""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""UdfSettingsGuid"" IN (
			SELECT ""Guid"" FROM ""D_UdfSettings"" 
			WHERE ""LevelSettingsGuid"" IN (
				SELECT ""Guid"" FROM ""D_LevelSettings"" 
				WHERE ""ProjectSettingsGuid"" IN ({projectIn})
			)
	) AND ""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_UdfSettings""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""ProjectSettingsGuid"" IN ({projectIn}) AND ""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_UdfOption""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""UdfSettingsGuid"" IN (
			SELECT ""Guid"" FROM ""D_UdfSettings"" 
			WHERE ""ProjectSettingsGuid"" IN ({projectIn})
	) AND ""RecordState"" = @OldChildState
;";

      // Levels are matched through their level settings, so every level of the project changes at
      // once, whatever its depth.
      sql += $@"
UPDATE ""D_Level""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""LevelSettingsGuid"" IN (SELECT ""Guid"" FROM ""D_LevelSettings"" WHERE ""ProjectSettingsGuid"" IN ({projectIn})) AND ""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_Attachment""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""LevelGuid"" IN (SELECT ""Guid"" FROM ""D_Level"" WHERE ""LevelSettingsGuid"" IN (SELECT ""Guid"" FROM ""D_LevelSettings"" WHERE ""ProjectSettingsGuid"" IN ({projectIn}))) AND
	""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_UdfData""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""LevelGuid"" IN (SELECT ""Guid"" FROM ""D_Level"" WHERE ""LevelSettingsGuid"" IN (SELECT ""Guid"" FROM ""D_LevelSettings"" WHERE ""ProjectSettingsGuid"" IN ({projectIn}))) AND
	""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_InventoryItemNote""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN ({projectIn})) AND
	""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_UdfData""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN ({projectIn})) AND
	""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_Attachment""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""WorkGuid"" IN (SELECT ""Guid"" FROM ""D_Work"" WHERE ""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN ({projectIn}))) AND
	""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_Work""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN ({projectIn})) AND
	""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_TreePathogen""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN ({projectIn})) AND
	""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_InventoryItemGroupSpecies""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN ({projectIn})) AND
	""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_Attachment""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN ({projectIn})) AND
	""RecordState"" = @OldChildState
;";

      // Items take the child state only after their notes, UDF data, works, pathogens, group
      // species and attachments. Those statements find their rows by ProjectGuid, with no state
      // filter on the items.
      sql += $@"
UPDATE ""D_InventoryItem""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""ProjectGuid"" IN ({projectIn}) AND
	""RecordState"" = @OldChildState
;";

      // Next come the project's work orders, then their attachments, and finally attachments
      // linked directly to the project.
      sql += $@"
UPDATE ""D_WorkOrder""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""ProjectGuid"" IN ({projectIn}) AND ""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_Attachment""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""WorkOrderGuid"" IN (SELECT ""Guid"" FROM ""D_WorkOrder"" WHERE ""ProjectGuid"" IN ({projectIn})) AND
	""RecordState"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_Attachment""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""ProjectGuid"" IN ({projectIn}) AND
	""RecordState"" = @OldChildState
;";

      await RunQueryAsync(sql,
        new NpgsqlParameter("Inspector", Configuration.UsernameHandler()),
        new NpgsqlParameter("LastChange", System.DateTime.Now),
        new NpgsqlParameter("NewState", (int)newState),
        new NpgsqlParameter("NewChildState", (int)newChildState),
        new NpgsqlParameter("OldState", (int)oldState),
        new NpgsqlParameter("OldChildState", (int)oldChildState));
    }

    /// <summary>
    /// Writes one history row per project item that an import touched, with the given EntityState
    /// and no property details. An item counts as touched when its own LastChange equals lastChange
    /// exactly, or when that of any of its UDF data, pathogens, group species or works does. The
    /// import must therefore stamp every row it writes with this same value before calling. An item
    /// matched through several tables still gets one row, because the SELECT runs over
    /// D_InventoryItem.
    /// </summary>
    public override async Task SetImportHistory(Guid projectGuid, DateTime lastChange, EntityState state)
    {
      var sql = $@"
INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	,""Date""
	,""Author""
	,""InventoryItemGuid""
	,""EntityType""
	,""EntityState"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Author,
	""Guid"",
	""Type"",
	{(int)state}
FROM ""D_InventoryItem"" i
WHERE ""ProjectGuid"" = @ProjectGuid AND 
	(""LastChange"" = @LastChange OR
		 EXISTS(SELECT ""Guid"" FROM ""D_UdfData"" u WHERE i.""Guid""=u.""InventoryItemGuid"" AND u.""LastChange"" = @LastChange) OR
		 EXISTS(SELECT ""Guid"" FROM ""D_TreePathogen"" p WHERE i.""Guid""=p.""InventoryItemGuid"" AND p.""LastChange"" = @LastChange) OR 
		 EXISTS(SELECT ""Guid"" FROM ""D_InventoryItemGroupSpecies"" gs WHERE i.""Guid""=gs.""InventoryItemGuid"" AND gs.""LastChange"" = @LastChange) OR
		 EXISTS(SELECT ""Guid"" FROM ""D_Work"" w WHERE i.""Guid""=w.""InventoryItemGuid"" AND w.""LastChange"" = @LastChange)
	)
;
";

      await RunQueryAsync(sql,
        new NpgsqlParameter("ProjectGuid", projectGuid),
        new NpgsqlParameter("Author", Configuration.UsernameHandler()),
        new NpgsqlParameter("LastChange", lastChange));
    }

    /// <summary>
    /// Bulk-inserts or upserts rows into targetTable with one prepared command reused for every
    /// element, all inside one transaction. The mapping keys are the column names; each entry gives
    /// a value getter and the CLR type used to type the parameter. Progress climbs toward 98 while
    /// rows are sent, is set to 98 after the loop and to 100 after the commit. If any row fails,
    /// Commit is never reached, and disposing the transaction rolls back every row sent so far.
    /// </summary>
    public override async Task InsertData<T>(IEnumerable<T> data, string targetTable, Dictionary<string, (Func<T, dynamic?>, Type)> mapping, bool upsert = false, string? upsertCondition = null, IProgress<int>? progress = null)
    {
      // Count() enumerates data once here and the loop enumerates it again, so a lazy sequence is
      // evaluated twice. An empty sequence returns before any connection or transaction is opened.
      var totalCount = data.Count();

      if (totalCount == 0)
      {
        return;
      }

      using (var repo = _database.GetRepository())
      using (var transaction = repo.Context.Database.BeginTransaction())
      using (var command = repo.Context.Database.Connection.CreateCommand())
      {
        // Sets the search path through the context after the transaction has opened its
        // connection. The command below runs on that same connection and transaction, so its
        // unqualified table name resolves under this setting.
        await repo.Context.Database.ExecuteSqlCommandAsync("SET search_path TO isiman,public;");

        // Binds the raw command to the Entity Framework transaction, so its inserts commit or roll
        // back together with it.
        command.Transaction = transaction.UnderlyingTransaction;

        var columns = new List<string>(mapping.Keys);
        // A column whose name ends in "Guid" is always typed uuid, even if the mapping declares
        // another type such as string. The row loop then converts string values for these columns.
        foreach (var fieldName in columns)
        {
          var t = mapping[fieldName].Item2;
          if (fieldName.EndsWith("Guid") && t != typeof(System.Guid))
          {
            t = typeof(Guid);
          }

          // GetType maps the CLR type to an Npgsql type, and types it does not list become
          // Unknown. Parameters are named after the columns, so the row loop can look them up by
          // field name.
          var p = new NpgsqlParameter(fieldName, GetType(t));
          command.Parameters.Add(p);
        }

        // Keys Guid and Name, for example, give INSERT INTO "T" ("Guid","Name") VALUES
        // (@Guid,@Name), with every identifier double-quoted to keep its case.
        command.CommandText = $@"INSERT INTO ""{targetTable}"" ({string.Join(",", columns.Select(x => $@"""{x}""")) }) VALUES ({string.Join(",", columns.Select(x => $@"@{x}")) })";
        if (upsert)
        {
          if (string.IsNullOrEmpty(upsertCondition))
          {
            // Without a custom condition, a conflict on Guid overwrites all mapped columns, but
            // only when some column other than LastChange differs. IS DISTINCT FROM also treats
            // two NULLs as equal and NULL versus a value as different. An incoming row that
            // matches apart from LastChange therefore leaves the stored row as it was.
            command.CommandText += $@" ON CONFLICT(""Guid"") DO UPDATE SET {string.Join(",", columns.Select(x => $@"""{x}""=""excluded"".""{x}""")) } WHERE {string.Join(" OR ", columns.Except(new List<string> { "LastChange" }).Select(x => $@"""{targetTable}"".""{x}"" IS DISTINCT FROM excluded.""{x}""")) }";
          }
          else
          {
            // A caller's upsertCondition replaces that comparison verbatim and can refer to the
            // target table and to excluded.
            command.CommandText += $@" ON CONFLICT(""Guid"") DO UPDATE SET {string.Join(",", columns.Select(x => $@"""{x}""=""excluded"".""{x}""")) } WHERE {upsertCondition}";
          }
        }
        // The statement is prepared once; afterwards each row only swaps parameter values.
        command.Prepare();

        // Progress steps once per reportAmount rows, and the step size uses integer division of
        // the counts. With 1000 rows, reportAmount is 200, 1000/200 gives 5 and the step is 19.6,
        // so rows 200 to 1000 report 20, 40, 59, 79 and 98. With 450 rows the step is 98/2 = 49,
        // reported at rows 200 and 400. With fewer than 200 rows there is a single step of 98 at
        // the last row.
        var reportAmount = Math.Min(200, totalCount);
        decimal progressIncrement = 98m / (totalCount / reportAmount);
        decimal currentProgress = 0;
        int lastReportedProgress = 0;

        int i = 0;
        foreach (var x in data)
        {
          // The counter only advances when a progress sink exists, so without one no arithmetic is
          // done per row.
          if (progress != null)
          {
            i += 1;
            if (i % reportAmount == 0)
            {
              currentProgress += progressIncrement;
              var currentProgressInt = (int)Math.Ceiling(currentProgress);
              if (lastReportedProgress != currentProgressInt)
              {
                progress.Report(currentProgressInt);
                lastReportedProgress = currentProgressInt;
              }
            }
          }

          foreach (var fieldName in columns)
          {
            var paramId = command.Parameters[fieldName];
            dynamic value = mapping[fieldName].Item1(x);
            // A string value for a uuid parameter is parsed with new Guid. Text that is not a
            // valid guid throws, which aborts and rolls back the whole import.
            if (value != null && paramId.DbType == DbType.Guid)
            {
              if (value is string valueGuid)
              {
                value = new Guid(valueGuid);
              }
            }
            paramId.Value = value;
          }

          // ParametersNullToDbNull runs after all of the row's values are set and before each
          // execution, because every row replaces the values.
          command.ParametersNullToDbNull();
          await command.ExecuteNonQueryAsync();
        }

        // 98 is reported explicitly, because the stepped values may end below it when the row
        // count is not a multiple of reportAmount.
        progress?.Report(98);

        transaction.Commit();

        progress?.Report(100);
      }
    }

    /// <summary>
    /// Applies a list of single-column updates, each as its own UPDATE on one reused command inside
    /// one transaction. Each tuple gives a table, a column, a new value and conditions that
    /// CreateCondition turns into WHERE text. An empty condition text produces an UPDATE with no
    /// WHERE, which changes every row of the table. Progress reporting, commit and rollback work as
    /// in InsertData.
    /// </summary>
    public override async Task UpdateData(List<(string targetTable, string column, object value, List<(string column, dynamic value)> conditions)> updates, IProgress<int>? progress = null)
    {
      var totalCount = updates.Count;

      if (totalCount == 0)
      {
        return;
      }

      using (var repo = _database.GetRepository())
      using (var transaction = repo.Context.Database.BeginTransaction())
      using (var command = repo.Context.Database.Connection.CreateCommand())
      {
        await repo.Context.Database.ExecuteSqlCommandAsync("SET search_path TO isiman,public;");

        command.Transaction = transaction.UnderlyingTransaction;

        // LastChange is read once before the loop, so every row changed by this call carries the
        // same timestamp.
        command.Parameters.Add(new NpgsqlParameter("LastChange", DateTime.Now));
        // The Value parameter is declared as uuid and keeps that type for every update in the
        // list, so each new value is sent as a uuid.
        command.Parameters.Add(new NpgsqlParameter("Value", NpgsqlTypes.NpgsqlDbType.Uuid));

        var reportAmount = Math.Min(200, totalCount);
        decimal progressIncrement = 98m / (totalCount / reportAmount);
        decimal currentProgress = 0;
        int lastReportedProgress = 0;

        int i = 0;
        foreach (var update in updates)
        {
          var (table, column, value, conditions) = update;
          if (progress != null)
          {
            i += 1;
            if (i % reportAmount == 0)
            {
              currentProgress += progressIncrement;
              var currentProgressInt = (int)Math.Ceiling(currentProgress);
              if (lastReportedProgress != currentProgressInt)
              {
                progress.Report(currentProgressInt);
                lastReportedProgress = currentProgressInt;
              }
            }
          }

          var where = CreateCondition(conditions);

          // The parameters stay attached to the command, and only the value and the command text
          // change per update, because the table and column differ from tuple to tuple.
          command.Parameters["Value"].Value = value;
          command.CommandText = $@"UPDATE ""{table}"" 
											SET ""LastChange"" = @LastChange,
                        ""{column}"" = @Value{(string.IsNullOrEmpty(where) ? "" : " WHERE " + where )}";

          await command.ExecuteNonQueryAsync();
        }

        progress?.Report(98);

        transaction.Commit();

        progress?.Report(100);
      }
    }

    /// <summary>
    /// Returns the distinct values of one column, optionally filtered by CreateCondition. DISTINCT
    /// yields NULL at most once, and the loop drops it, so the list holds only real values.
    /// </summary>
    public override async Task<List<dynamic>> GetUniqueData(string table, string column, List<(string, dynamic)>? conditions)
    {
      var where = CreateCondition(conditions);
      var sql = $@"SELECT DISTINCT ""{column}"" FROM ""{table}""" + (string.IsNullOrEmpty(where) ? "" : " WHERE " + where);

      var ret = new List<dynamic>();
      // Casting null to the tuple-list type selects the public overload instead of the params
      // object[] one.
      using (var dt = await QueryDataAsync(sql, (List<(string column, dynamic value)>)null))
      {
        foreach (var x in dt.Rows)
        {
          var xValue = ((DataRow)x)[0];
          if (xValue != DBNull.Value)
          {
            ret.Add(xValue);
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// Permanently removes items and every row tied to them, then deletes their external attachment
    /// files. Entries are listed children first and D_InventoryItem last, and GenerateDelete writes
    /// one DELETE per entry in the order the dictionary enumerates them. Files are removed only
    /// after the delete command returns, so an exception from RunQueryAsync leaves them in place.
    /// </summary>
    public override async Task InventoryItemDeleteForever(Project project, List<Guid> inventoryItemGuids)
    {
      if (inventoryItemGuids.Count == 0)
      {
        return;
      }

      var inventoryItemIn = CreateIn(inventoryItemGuids);

      var tables = new Dictionary<string, string>
      {
        { "D_InventoryItemNote", $@"""InventoryItemGuid"" IN ({inventoryItemIn})" },
        { "D_UdfData", $@"""InventoryItemGuid"" IN ({inventoryItemIn})" },
        { "D_Attachment", $@"""InventoryItemGuid"" IN ({inventoryItemIn}) OR 
														""WorkGuid"" IN (SELECT ""Guid"" FROM ""D_Work"" WHERE ""InventoryItemGuid"" IN ({inventoryItemIn}))"
        },
        { "D_Work", $@"""InventoryItemGuid"" IN ({inventoryItemIn})" },
        { "D_TreePathogen", $@"""InventoryItemGuid"" IN ({inventoryItemIn})" },
        { "D_InventoryItemGroupSpecies", $@"""InventoryItemGuid"" IN ({inventoryItemIn})" },
        { "D_InventoryItemHistory", $@"""InventoryItemGuid"" IN ({inventoryItemIn})" },
        { "D_InventoryItem", $@"""Guid"" IN ({inventoryItemIn})" },
      };

      var query = GenerateDelete(tables);

      List<string> attachments = new List<string>();
      // File names are collected only for external storage, and they must be read before the
      // DELETE removes the rows holding them. With other storage an empty list is passed on.
      if (_database.Multimedia.StorageType == MultimediaStorage.StorageTypes.External)
      {
        var sqlAttachments = $@"SELECT DISTINCT ""{nameof(Attachment.DiskStorageFileName)}"" FROM ""D_Attachment"" WHERE " + tables["D_Attachment"];
        foreach (DataRow row in (await QueryDataAsync(sqlAttachments, (List<(string column, dynamic value)>)null)).Rows)
        {
          attachments.Add(row[0] as string);
        }
      }

      await RunQueryAsync(query);

      _database.Multimedia.DeleteExternalData(project, attachments);
    }

    /// <summary>
    /// Permanently deletes levels and all their descendant levels in any record state. It also
    /// removes their items with all item data, plus level UDF data and attachments, and then
    /// deletes the external files. Unlike LevelChangeState, the recursive CTE walks ParentGuid with
    /// no state filter, so sub-levels that were already soft-deleted go as well. Item-related
    /// tables come before D_InventoryItem and D_Level comes last, because their conditions find
    /// rows through D_InventoryItem and Tmp_Levels.
    /// </summary>
    public override async Task LevelDeleteForever(Project project, List<Guid> levelGuids)
    {
      if (levelGuids.Count == 0)
      {
        return;
      }

      var levelIn = CreateIn(levelGuids);

      var query = $@"
DROP TABLE IF EXISTS ""Tmp_Levels""
;

CREATE TEMPORARY TABLE ""Tmp_Levels"" (
 ""Guid"" uuid PRIMARY KEY
)
;

WITH RECURSIVE
  levels AS (
     SELECT ""Guid"" FROM ""D_Level"" WHERE ""Guid"" IN ({levelIn})
     UNION ALL
     SELECT ""D_Level"".""Guid"" FROM ""D_Level"", levels
     WHERE ""D_Level"".""ParentGuid""=levels.""Guid""
  )
  INSERT INTO ""Tmp_Levels"" SELECT DISTINCT ""Guid"" FROM levels 
  ;
";

      var tables = new Dictionary<string, string>
      {
        { "D_InventoryItemNote", @"""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels""))" },
        { "D_UdfData", $@"""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"") OR 
												 ""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels""))" },
        { "D_Attachment", $@"""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"") OR 
														""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"")) OR 
														""WorkGuid"" IN (SELECT ""Guid"" FROM ""D_Work"" WHERE ""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"")))" },
        { "D_Work", @"""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels""))" },
        { "D_TreePathogen", @"""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels""))" },
        { "D_InventoryItemGroupSpecies", @"""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels""))" },
        { "D_InventoryItemHistory", @"""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels""))" },
        { "D_InventoryItem", @"""Guid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""LevelGuid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels""))" },
        { "D_Level", @"""Guid"" IN (SELECT ""Guid"" FROM ""Tmp_Levels"")" },
      };

      List<string> attachments = new List<string>();
      if (_database.Multimedia.StorageType == MultimediaStorage.StorageTypes.External)
      {
        // The lookup repeats the temporary-table prelude. It runs as its own command on its own
        // context and must fill Tmp_Levels itself before selecting the file names.
        var sqlAttachments = query + $@"SELECT DISTINCT ""{nameof(Attachment.DiskStorageFileName)}"" FROM ""D_Attachment"" WHERE " + tables["D_Attachment"] + ";";
        foreach (DataRow row in (await QueryDataAsync(sqlAttachments, (List<(string column, dynamic value)>)null)).Rows)
        {
          attachments.Add(row[0] as string);
        }
      }

      // The delete statements and the final DROP are appended to the same prelude, so the whole
      // delete runs as one command that builds and uses its own Tmp_Levels.
      query += GenerateDelete(tables);
      query += @"
DROP TABLE ""Tmp_Levels""
;
";

      await RunQueryAsync(query);

      _database.Multimedia.DeleteExternalData(project, attachments);
    }

    /// <summary>
    /// Permanently deletes whole projects. This covers item data and items, work orders, levels,
    /// UDF options and settings, level and project settings, the I_ tables, every project-scoped L_
    /// lookup table and, last, D_Project. Entries are ordered so that rows a later condition reads
    /// through are still present when it runs. D_UdfOption comes before D_UdfSettings, which comes
    /// before D_LevelSettings, and D_Level comes after the item tables. External storage is cleared
    /// per project after the delete command, without collecting file names first.
    /// </summary>
    public override async Task ProjectDeleteForever(List<Project> projects)
    {
      if (projects.Count == 0)
      {
        return;
      }

      // One IN list of project guids is shared by every condition, including those matching
      // ProjectSettingsGuid, because project settings carry the project's guid.
      var projectIn = CreateIn(projects.Select(x => x.Guid));

      var tables = new Dictionary<string, string>
      {
        { "D_InventoryItemNote", @"""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN (" + projectIn + "))" },
        { "D_UdfData", @"""LevelGuid"" IN (SELECT ""Guid"" FROM ""D_Level"" WHERE ""LevelSettingsGuid"" IN (SELECT ""Guid"" FROM ""D_LevelSettings"" WHERE ""ProjectSettingsGuid"" IN ("+ projectIn +"))) OR " +
												@" ""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN ("+ projectIn +"))" },
        { "D_Attachment", @"""LevelGuid"" IN (SELECT ""Guid"" FROM ""D_Level"" WHERE ""LevelSettingsGuid"" IN (SELECT ""Guid"" FROM ""D_LevelSettings"" WHERE ""ProjectSettingsGuid"" IN ("
												+ projectIn + "))) OR" + @"
														""WorkGuid"" IN (SELECT ""Guid"" FROM ""D_Work"" WHERE ""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN ("
												+ projectIn + "))) OR " + @" ""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN (" + projectIn + ")) OR " +
                                                @" ""WorkOrderGuid"" IN (SELECT ""Guid"" FROM ""D_WorkOrder"" WHERE ""ProjectGuid"" IN ("
												+ projectIn + ")) OR " + @" ""ProjectGuid"" IN (" + projectIn + ")" },

        { "D_Work", @"""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN ("+ projectIn +"))" },
        { "D_TreePathogen", @"""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN ("+ projectIn +"))"},
        { "D_InventoryItemGroupSpecies", @"""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN ("+ projectIn +"))" },
        { "D_InventoryItemHistory", @"""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" IN ("+ projectIn +"))" },
        { "D_InventoryItem", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "D_WorkOrder", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "D_Level", @"""LevelSettingsGuid"" IN (SELECT ""Guid"" FROM ""D_LevelSettings"" WHERE ""ProjectSettingsGuid"" IN ("+ projectIn +"))" },
        { "D_UdfOption", @"""UdfSettingsGuid"" IN (
														SELECT ""Guid"" FROM ""D_UdfSettings"" 
														WHERE ""LevelSettingsGuid"" IN (
															SELECT ""Guid"" FROM ""D_LevelSettings"" 
															WHERE ""ProjectSettingsGuid"" IN ("+ projectIn +@")
														)
													) OR
													""UdfSettingsGuid"" IN (
															SELECT ""Guid"" FROM ""D_UdfSettings"" 
															WHERE ""ProjectSettingsGuid"" IN ("+ projectIn +@")
														)" },
        { "D_UdfSettings", @"""LevelSettingsGuid"" IN (SELECT ""Guid"" FROM ""D_LevelSettings"" WHERE ""ProjectSettingsGuid"" IN ("+ projectIn +@")) OR 
														 ""ProjectSettingsGuid"" IN ("+ projectIn +")" },
        { "D_LevelSettings", @"""ProjectSettingsGuid"" IN ("+ projectIn +")" },
        { "I_BrinonorService", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "I_Chart", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "I_Query", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "D_ProjectSettings", @"""Guid"" IN ("+ projectIn +")" },

        { "L_AbioticDamage", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Access", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_AgeClass", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_AmenityValue", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Bark", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_BioticDamage", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Branches", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_BudQuantity", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Codominants", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_CodominantsDescription", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Compaction", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Contractor", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_CrownLevel", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_CrownSector", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_CrownShape", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_DamageDegree", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Deadwood", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Defoliation", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_EcoValue", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Execution", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_GroupType", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Habitat", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_HabitatValue", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_HealthHazard", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_HistoricalValue", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_InspectionCycle", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Location", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Longevity", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Neighborhood", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Owner", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Pathogen", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_PathogenDirection", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_PathogenImpact", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_PathogenLocation", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_PathogenType", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_PlantSpecies", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Priority", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_ProtectionStatus", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_ReducedStability", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_RootSystem", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_SafetyExpectation", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_ShootGrowth", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_ShootLength", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_ShootPattern", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_ShrubDamage", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_ShrubHeightClass", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_ShrubType", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_StemFlux", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_StemGrowth", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_StemSprecles", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_SurfaceSealing", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Technology", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_ToolAdvice", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_TotalResult", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_TrafficFrequency", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_TreeAssociate", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_TreeSite", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Vigor", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_Vitality", @"""ProjectGuid"" IN ("+ projectIn +")" },
        { "L_WorkLimitations", @"""ProjectGuid"" IN ("+ projectIn +")" },

        { "D_Project", @"""Guid"" IN ("+ projectIn +")" }
      };

      // All DELETE statements go out as a single command, so an error stops the sequence before
      // any external data is touched.
      var query = GenerateDelete(tables);

      await RunQueryAsync(query);

      foreach (var x in projects)
      {
        _database.Multimedia.DeleteExternalData(x);
      }
    }

    /// <summary>
    /// Runs VACUUM ANALYZE over the database. PostgreSQL refuses VACUUM inside a transaction block,
    /// so Entity Framework is told not to wrap the command in one.
    /// </summary>
    public override async Task Vacuum()
    {
      using (var ctx = _database.GetContext())
      {
        await ctx.Database.ExecuteSqlCommandAsync(System.Data.Entity.TransactionalBehavior.DoNotEnsureTransaction, "VACUUM ANALYZE;");
      }
    }

    /// <summary>
    /// Builds a DataSet with a D_InventoryItem table and optional child tables for works,
    /// pathogens, group species and attachments, linked by DataRelations. Item rows come from the
    /// SQL generated for inventoryItemQuery, optionally intersected with queryFilter. Child rows
    /// use the same item set, and works are further limited by workQuery when one is given. Each
    /// (table, column, alias) entry in columns is turned into SQL according to its table in the
    /// switch below.
    /// </summary>
    public override async Task<DataSet> GetInventoryItemTableData(IQueryable<Guid> inventoryItemQuery,
                                                           IQueryable<Guid> workQuery,
                                                           (string query, List<(string param, dynamic value)> parameters)? queryFilter,
                                                           IList<(string table, string column, string alias)> columns,
                                                           bool recordStateFilterEnabled = true)
    {
      // GetQuery returns the generated SQL and its parameters. The item parameter list is the one
      // sent with the final command, so queryFilter's parameters are appended to it.
      var inventoryItemCondition = GetQuery(inventoryItemQuery, recordStateFilterEnabled);
      var inventoryItemSql = inventoryItemCondition.sql;
      var inventoryItemParams = inventoryItemCondition.parameters;

      var (workSql, workParams) = GetQuery(workQuery, recordStateFilterEnabled, "Work_");

      if (workParams != null)
      {
        inventoryItemParams.AddRange(workParams);
      }

      if (queryFilter != null)
      {
        // INTERSECT requires queryFilter's query to return a single guid column, like the
        // generated item query.
        inventoryItemSql += " INTERSECT " + queryFilter.Value.query;

        if (queryFilter.Value.parameters != null)
        {
          foreach (var x in queryFilter.Value.parameters)
          {
            var paramName = x.param;
            var paramValue = x.value;
            inventoryItemParams.Add(new NpgsqlParameter(paramName, paramValue));
          }
        }
      }

      if (columns.Any(x => x.table == "D_InventoryItem"))
      {
        // The Guid and InventoryItemGuid columns are added to the caller's own list, so the caller
        // sees the extra entries afterwards. They are the parent and child keys of the
        // DataRelations built at the end.
        if (!columns.Any(x => x.table == "D_InventoryItem" && x.column == "Guid"))
        {
          // we need this to be able to create relations
          columns.Add(("D_InventoryItem", "Guid", "Guid"));
        }
      }

      string[] tables = new string[] { "D_Work", "D_TreePathogen", "D_InventoryItemGroupSpecies", "D_Attachment" };
      for (int i = 0; i < tables.Length; i++)
      {
        string table = tables[i];
        if (columns.Any(x => x.table == table))
        {
          // we need this to be able to create relations
          if (!columns.Any(x => x.table == table && x.column == "InventoryItemGuid"))
          {
            columns.Add((table, "InventoryItemGuid", "InventoryItemGuid"));
          }
        }
      }

      var selectColumns = new List<string>();
      var joins = new List<string>();
      var workColumns = new List<string>();
      var treePathogenColumns = new List<string>();
      var groupSpeciesColumns = new List<string>();
      var attachmentColumns = new List<string>();
      foreach (var x in columns)
      {
        var table = x.table;
        var column = x.column;
        var alias = x.alias;

        switch (table)
        {
          case "D_InventoryItem":
            selectColumns.Add($@"""{table}"".""{column}"" AS ""{alias}""");
            break;
          case "D_UdfData":
            // For UDF data, the Head part of column names the D_UdfData column to read, and the
            // Tail part is compared with UdfSettingsGuid. Each UDF column is a scalar subquery per
            // item row, and PostgreSQL raises an error when such a subquery returns more than one
            // row.
            var udfSettingsGuid = column.Head("_");
            var udfDataColumn = column.Tail("_");

            // The record-state check reuses DynamicFilterParam_000001, which GetQuery placed in
            // the item parameter list.
            selectColumns.Add($@"(SELECT ""{udfSettingsGuid}"" FROM ""D_UdfData"" WHERE ""InventoryItemGuid""=""D_InventoryItem"".""Guid"" AND ""UdfSettingsGuid""='{udfDataColumn}'" +
              (recordStateFilterEnabled ?  @" AND ""RecordState"" = @DynamicFilterParam_000001" : "") +
              $@") AS ""{alias}""");
            break;
          case "D_Level":
            // For levels, the Head part is the column read from V_LevelLeaf and the Tail part is
            // the LevelSettingsGuid. The join alias is built from that guid, so several columns
            // from the same level settings share one join text, and joins.Distinct keeps a single
            // copy.
            var levelColumn = column.Head("_");
            var levelSettingsGuid = column.Tail("_");
            var levelAlias = $"Level{levelSettingsGuid}";

            selectColumns.Add($@"""{levelAlias}"".""{levelColumn}"" AS ""{alias}""");
            joins.Add($@"LEFT JOIN ""V_LevelLeaf"" AS ""{levelAlias}"" ON (""{levelAlias}"".""LeafGuid""  = ""D_InventoryItem"".""{nameof(InventoryItem.LevelGuid)}"" ) AND (""{levelAlias}"".""LevelSettingsGuid""  = '{levelSettingsGuid}')");
            break;
          case "D_Work":
            workColumns.Add($@"""{table}"".""{column}"" AS ""{alias}""");
            break;
          case "D_TreePathogen":
            treePathogenColumns.Add($@"""{table}"".""{column}"" AS ""{alias}""");
            break;
          case "D_InventoryItemGroupSpecies":
            groupSpeciesColumns.Add($@"""{table}"".""{column}"" AS ""{alias}""");
            break;
          case "D_Attachment":
            attachmentColumns.Add($@"""{table}"".""{column}"" AS ""{alias}""");
            break;
        }
      }

      // The order of tablesToReturn must match the order in which the SELECT statements are
      // appended below, because DataSet.Load names the result sets by position.
      var tablesToReturn = new List<string> { "D_InventoryItem" };
      string sql = $@"SELECT {string.Join(",", selectColumns)}
FROM ""D_InventoryItem"" {( joins.Count > 0 ? Environment.NewLine + string.Join(Environment.NewLine, joins.Distinct() ) : "" )}
WHERE ""D_InventoryItem"".""Guid"" IN ({inventoryItemSql})
;";

      if (workColumns.Count > 0)
      {
        // Child SELECTs repeat the item subquery text and therefore rely on the same parameters.
        // Works are additionally limited to workSql when a work query was given.
        sql += $@"SELECT {string.Join(",", workColumns)}
FROM ""D_Work""
WHERE ""D_Work"".""{nameof(Work.InventoryItemGuid)}"" IN ({inventoryItemSql}) " + (workSql != null ? $@"AND ""D_Work"".""Guid"" IN({workSql})" : "") + 
(recordStateFilterEnabled ? " AND \"D_Work\".\"RecordState\" = @DynamicFilterParam_000001" : "") + @"
;";
        tablesToReturn.Add("D_Work");
      }

      if (treePathogenColumns.Count > 0)
      {
        sql += $@"SELECT {string.Join(",", treePathogenColumns)}
FROM ""D_TreePathogen""
WHERE ""D_TreePathogen"".""{nameof(TreePathogen.InventoryItemGuid)}"" IN ({inventoryItemSql})" +
(recordStateFilterEnabled ? " AND \"D_TreePathogen\".\"RecordState\" = @DynamicFilterParam_000001" : "") + @"
;";
        tablesToReturn.Add("D_TreePathogen");
      }

      if (groupSpeciesColumns.Count > 0)
      {
        sql += $@"SELECT {string.Join(",", groupSpeciesColumns)}
FROM ""D_InventoryItemGroupSpecies""
WHERE ""D_InventoryItemGroupSpecies"".""{nameof(InventoryItemGroupSpecies.InventoryItemGuid)}"" IN ({inventoryItemSql})" +
(recordStateFilterEnabled ? " AND \"D_InventoryItemGroupSpecies\".\"RecordState\" = @DynamicFilterParam_000001" : "") + @"
;";
        tablesToReturn.Add("D_InventoryItemGroupSpecies");
      }

      if (attachmentColumns.Count > 0)
      {
        sql += $@"SELECT {string.Join(",", attachmentColumns)}
FROM ""D_Attachment""
WHERE ""D_Attachment"".""{nameof(InventoryItemAttachment.InventoryItemGuid)}"" IN ({inventoryItemSql})" +
(recordStateFilterEnabled ? " AND \"D_Attachment\".\"RecordState\" = @DynamicFilterParam_000001" : "") + @"
;";
        tablesToReturn.Add("D_Attachment");
      }

      // Relations.Add with these arguments also creates constraints, so every child row's
      // InventoryItemGuid must appear among the item rows. Both sides are selected from the same
      // item set.
      var ret = await QueryDataAsync(sql, tablesToReturn, inventoryItemParams.ToArray());

      if (ret.Tables.Contains("D_Work"))
      {
        ret.Relations.Add("Work", ret.Tables["D_InventoryItem"].Columns["Guid"], ret.Tables["D_Work"].Columns["InventoryItemGuid"]);
      }
      if (ret.Tables.Contains("D_TreePathogen"))
      {
        ret.Relations.Add("Pathogen", ret.Tables["D_InventoryItem"].Columns["Guid"], ret.Tables["D_TreePathogen"].Columns["InventoryItemGuid"]);
      }
      if (ret.Tables.Contains("D_InventoryItemGroupSpecies"))
      {
        ret.Relations.Add("GroupPlantSpecies", ret.Tables["D_InventoryItem"].Columns["Guid"], ret.Tables["D_InventoryItemGroupSpecies"].Columns["InventoryItemGuid"]);
      }
      if (ret.Tables.Contains("D_Attachment"))
      {
        ret.Relations.Add("Attachment", ret.Tables["D_InventoryItem"].Columns["Guid"], ret.Tables["D_Attachment"].Columns["InventoryItemGuid"]);
      }
      return ret;
    }

    /// <summary>
    /// Returns sorted, distinct, non-null values for a lookup list addressed by an itemId of the
    /// form "Table.Column". "Udf.&lt;settings guid&gt;" reads D_UdfData.Value for that UDF setting
    /// across all projects. "Level&lt;depth&gt;.&lt;x&gt;" reads the names of Normal levels whose
    /// settings have that Depth, so "Level2.Name" gives depth 2; a non-numeric depth makes
    /// int.Parse throw. Any other table reads the named column of its Normal rows. Values are
    /// converted to string.
    /// </summary>
    public override async Task<List<string>> GetDatabaseItemLookupData(string itemId, Guid? projectGuid)
    {
      string query;
      bool isProjectRelated = true;
      var table = itemId.Head(".");
      string tableSettings = null;
      var column = itemId.Tail(".");

      if (table == "Udf")
      {
        isProjectRelated = false;

        var udfSettingGuid = column;
        table = "D_UdfData";
        column = nameof(UdfData.Value);

        // Single quotes in the settings guid text are doubled before it is placed inside the SQL
        // literal.
        query = $@"SELECT DISTINCT ""{column}"" FROM ""D_UdfData"" WHERE ""RecordState"" = {(int)RecordStates.Active} AND ""UdfSettingsGuid"" = '{udfSettingGuid?.Replace("'", "''")}'";
      }
      else if (table.StartsWith("Level"))
      {
        var levelSettingsDepth = table.Replace("Level", "");
        table = "D_Level";
        tableSettings = "D_LevelSettings";

        column = nameof(Level.Name);

        // The join also requires the level and its settings to share a RecordState, and the depth
        // number is written into the SQL as an integer literal.
        query = $@"SELECT DISTINCT ""D_Level"".""{column}"" FROM ""D_Level"" INNER JOIN ""D_LevelSettings"" ON ""D_Level"".""{nameof(Level.LevelSettingsGuid)}"" = ""D_LevelSettings"".""Guid"" AND ""D_Level"".""RecordState"" = ""D_LevelSettings"".""RecordState"" WHERE ""D_Level"".""RecordState"" = {(int)RecordStates.Active} AND ""D_LevelSettings"".""{nameof(LevelSettings.Depth)}"" = {int.Parse(levelSettingsDepth)}";
      }
      else
      {
        query = $@"SELECT DISTINCT ""{column}"" FROM ""{table}"" WHERE ""RecordState"" = {(int)RecordStates.Active}";
        tableSettings = table;
      }

      // For non-UDF lists with a project given, GetProjectCondition supplies the expression
      // compared with the project guid. For level lists it is asked about D_LevelSettings. An
      // empty result leaves the query unfiltered.
      if (isProjectRelated && projectGuid.HasValue)
      {
        var projectCondition = _database.GetProjectCondition(tableSettings);
        if (!string.IsNullOrEmpty(projectCondition))
        {
          query += $@" AND {projectCondition} = '{projectGuid}'";
        }
      }

      // ORDER BY uses the table and column after the rewrites above; for UDF lists these are
      // D_UdfData and Value.
      query += $@" ORDER BY ""{table}"".""{column}""";

      var ret = new List<string>();
      using (var dt = await QueryDataAsync(query, (List<(string column, dynamic value)>)null))
      {
        foreach (var x in dt.Rows)
        {
          var xValue = ((DataRow)x)[0];
          if (xValue != DBNull.Value)
          {
            ret.Add(((DataRow)x)[0].Convert<string>());
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// Converts (name, value) tuples to NpgsqlParameters and runs the query into a DataTable. A
    /// null list sends no parameters.
    /// </summary>
    public override async Task<DataTable> QueryDataAsync(string sql, List<(string name, dynamic value)> parameters = null)
    {
      var parms = new List<NpgsqlParameter>();
      if (parameters != null)
      {
        foreach (var x in parameters)
        {
          var paramKey = x.name;
          var paramValue = x.value;
          parms.Add(new NpgsqlParameter(paramKey, paramValue));
        }
      }

      return await QueryDataAsync(sql, parms.ToArray());
    }

    /// <summary>
    /// Cancels the reader command tracked in _runningCommand, if one is set. Every exception is
    /// swallowed, so calling this when nothing runs, or just as a command finishes, has no visible
    /// effect.
    /// </summary>
    public override void CancelQuery()
    {
      try
      {
        if (_runningCommand != null)
        {
          _runningCommand.Cancel();
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Returns one flat DataTable for charting, built from the same inputs as
    /// GetInventoryItemTableData. Child-table columns come in through LEFT JOINs whose ON clauses
    /// match each child row to its own item and carry the work filter and the record-state
    /// parameter. D_Attachment and any
    /// other table are ignored, because the switch has no case for them.
    /// </summary>
    public override async Task<DataTable> GetChartSeriesData(IQueryable<Guid> inventoryItemQuery,
                                                           IQueryable<Guid> workQuery,
                                                           (string query, List<(string param, dynamic value)> parameters)? queryFilter,
                                                           IList<(string table, string column, string alias)> columns,
                                                           bool recordStateFilterEnabled = true)
    {
      var inventoryItemCondition = GetQuery(inventoryItemQuery, recordStateFilterEnabled);
      var inventoryItemSql = inventoryItemCondition.sql;
      var inventoryItemParams = inventoryItemCondition.parameters;

      var (workSql, workParams) = GetQuery(workQuery, recordStateFilterEnabled, "Work_");

      if (workParams != null)
      {
        inventoryItemParams.AddRange(workParams);
      }

      if (queryFilter != null)
      {
        inventoryItemSql += " INTERSECT " + queryFilter.Value.query;

        if (queryFilter.Value.parameters != null)
        {
          foreach (var x in queryFilter.Value.parameters)
          {
            var paramName = x.param;
            var paramValue = x.value;
            inventoryItemParams.Add(new NpgsqlParameter(paramName, paramValue));
          }
        }
      }

      var selectColumns = new List<string>();
      var joins = new List<string>();
      foreach (var x in columns)
      {
        var table = x.table;
        var column = x.column;
        var alias = x.alias;

        switch (table)
        {
          case "D_InventoryItem":
            selectColumns.Add($@"""{table}"".""{column}"" AS ""{alias}""");
            break;
          case "D_UdfData":
            var udfSettingsGuid = column.Head("_");
            var udfDataColumn = column.Tail("_");

            // The UDF subquery here compares RecordState with DynamicFilterParam_000001 whatever
            // recordStateFilterEnabled is.
            selectColumns.Add($@"(SELECT ""{udfSettingsGuid}"" FROM ""D_UdfData"" WHERE ""InventoryItemGuid""=""D_InventoryItem"".""Guid"" AND ""UdfSettingsGuid""='{udfDataColumn}' AND ""RecordState""=@DynamicFilterParam_000001) AS ""{alias}""");
            break;
          case "D_Level":
            var levelColumn = column.Head("_");
            var levelSettingsGuid = column.Tail("_");
            var levelAlias = $"Level{levelSettingsGuid}";

            selectColumns.Add($@"""{levelAlias}"".""{levelColumn}"" AS ""{alias}""");
            joins.Add($@"LEFT JOIN ""V_LevelLeaf"" AS ""{levelAlias}"" ON (""{levelAlias}"".""LeafGuid""  = ""D_InventoryItem"".""{nameof(InventoryItem.LevelGuid)}"" ) AND (""{levelAlias}"".""LevelSettingsGuid""  = '{levelSettingsGuid}')");
            break;
          case "D_Work":
            selectColumns.Add($@"""{table}"".""{column}"" AS ""{alias}""");
            // The join text for a child table is the same for all of its columns, so
            // joins.Distinct keeps a single join per table.
            joins.Add($@"LEFT JOIN ""D_Work"" ON (""D_Work"".""{nameof(Work.InventoryItemGuid)}"" = ""D_InventoryItem"".""Guid"" {(workSql != null ? $@"AND ""D_Work"".""Guid"" IN({workSql})" : "")} AND ""D_Work"".""{nameof(Work.RecordState)}"" = @DynamicFilterParam_000001)");
            break;
          case "D_TreePathogen":
            selectColumns.Add($@"""{table}"".""{column}"" AS ""{alias}""");
            joins.Add($@"LEFT JOIN ""D_TreePathogen"" ON (""D_TreePathogen"".""{nameof(TreePathogen.InventoryItemGuid)}"" = ""D_InventoryItem"".""Guid"" AND ""D_TreePathogen"".""{nameof(TreePathogen.RecordState)}"" = @DynamicFilterParam_000001)");
            break;
          case "D_InventoryItemGroupSpecies":
            selectColumns.Add($@"""{table}"".""{column}"" AS ""{alias}""");
            joins.Add($@"LEFT JOIN ""D_InventoryItemGroupSpecies"" ON (""D_InventoryItemGroupSpecies"".""{nameof(InventoryItemGroupSpecies.InventoryItemGuid)}"" = ""D_InventoryItem"".""Guid"" AND ""D_InventoryItemGroupSpecies"".""{nameof(InventoryItemGroupSpecies.RecordState)}"" = @DynamicFilterParam_000001)");
            break;
        }
      }

      string sql = $@"SELECT {string.Join(",", selectColumns)}
FROM ""D_InventoryItem"" {( joins.Count > 0 ? Environment.NewLine + string.Join(Environment.NewLine, joins.Distinct() ) : "" )}
WHERE ""D_InventoryItem"".""Guid"" IN ({inventoryItemSql})
;";

      return await QueryDataAsync(sql, inventoryItemParams.ToArray());
    }

    /// <summary>
    /// Creates a copy of work for each listed item that is Normal and whose Type is in
    /// inventoryItemTypes, and returns the count from the private overload.
    /// </summary>
    public override async Task<int> TreeWork(List<Guid> inventoryItemGuids, Work work, List<InventoryItemTypes> inventoryItemTypes)
    {
      return await TreeWork(nameof(InventoryItem.Guid), inventoryItemGuids, work, inventoryItemTypes); 
    }

    /// <summary>
    /// Same as TreeWork, but items are chosen by LevelGuid, so only items placed directly on the
    /// listed levels receive the work.
    /// </summary>
    public override async Task<int> TreeWorkLevel(List<Guid> levelGuids, Work work, List<InventoryItemTypes> inventoryItemTypes)
    {
      return await TreeWork(nameof(InventoryItem.LevelGuid), levelGuids, work, inventoryItemTypes);
    }

    /// <summary>
    /// Searches project names, level names and item tags with case-insensitive LIKE and returns one
    /// table. Each row identifies a project, a level and an item, with the unused parts NULL. A
    /// contains search wraps the text in %, so "oak" becomes "%oak%". An equals search passes the
    /// text unchanged, but any % or _ inside it still acts as a LIKE wildcard. Only the matched
    /// table's RecordState is checked, not that of the related project or level.
    /// </summary>
    public override async Task<DataTable> SearchData(string searchText, bool isEqualsSearch)
    {
      var searchTextWithPercent = searchText;
      if (!isEqualsSearch)
      {
        searchTextWithPercent = "%" + searchText + "%";
      }

      // The null::uuid casts give the NULL columns the uuid type used by the other UNION ALL
      // branches, which need matching column types.
      var sql = $@"
SELECT * FROM (
	SELECT ""Guid"" as ""ProjectGuid"", ""Name"" as ""ProjectName"", null::uuid as ""LevelGuid"", null as ""LevelName"", null::uuid as ""InventoryItemGuid"", null as ""InventoryItemTag""
	FROM ""D_Project""
	WHERE ""{nameof(Project.RecordState)}"" = {(int)RecordStates.Active} AND LOWER(""{nameof(Project.Name)}"") LIKE LOWER(@SearchText)

	UNION ALL

	SELECT ""D_Project"".""Guid"" as ""ProjectGuid"", ""D_Project"".""Name"" as ""ProjectName"", ""D_Level"".""Guid"" as ""LevelGuid"", ""D_Level"".""Name"" as ""LevelName"",
			 null::uuid as ""InventoryItemGuid"", null as ""InventoryItemTag""
	FROM ""D_Level""
	INNER JOIN ""D_LevelSettings"" ON ""D_Level"".""LevelSettingsGuid"" = ""D_LevelSettings"".""Guid""
	INNER JOIN ""D_Project"" ON ""D_LevelSettings"".""ProjectSettingsGuid"" = ""D_Project"".""Guid""
	WHERE ""D_Level"".""RecordState"" = {(int)RecordStates.Active} AND LOWER(""D_Level"".""Name"") LIKE LOWER(@SearchText)

	UNION ALL

	SELECT ""D_Project"".""Guid"" as ""ProjectGuid"", ""D_Project"".""Name"" as ""ProjectName"", ""D_Level"".""Guid"" as ""LevelGuid"", ""D_Level"".""Name"" as ""LevelName"",
			 ""D_InventoryItem"".""Guid"" as ""InventoryItemGuid"", ""D_InventoryItem"".""{nameof(InventoryItem.Tag)}"" as ""InventoryItemTag""
	FROM ""D_InventoryItem""
	INNER JOIN ""D_Level"" ON ""D_InventoryItem"".""LevelGuid"" = ""D_Level"".""Guid""
	INNER JOIN ""D_Project"" ON ""D_InventoryItem"".""ProjectGuid"" = ""D_Project"".""Guid""
	WHERE ""D_InventoryItem"".""RecordState"" = {(int)RecordStates.Active} AND LOWER(""D_InventoryItem"".""{nameof(InventoryItem.Tag)}"") LIKE LOWER(@SearchText)
) as t
; ";

      return await QueryDataAsync(sql, new NpgsqlParameter("SearchText", searchTextWithPercent));
    }

    /// <summary>
    /// Proposes the next numeric tag for a new item. A tag's leading digits after trimming count as
    /// its number, and a tag that starts with a non-digit counts as 0. MaxLevelTag is the highest
    /// such number on the level, MaxProjectTag the highest in the project. The level maximum plus
    /// one is used unless a Normal item in the project already has exactly that tag text; then the
    /// project maximum plus one is used. With a level maximum of 12 and a project maximum of 40,
    /// the result is "13" if unused, otherwise "41".
    /// </summary>
    public override async Task<string> GetNextTag(Guid projectGuid, Guid levelGuid)
    {
      var sql = $@"
SELECT
	CASE
		WHEN NOT EXISTS(SELECT ""{nameof(InventoryItem.Guid)}"" FROM ""D_InventoryItem"" WHERE ""{nameof(InventoryItem.Tag)}"" = (""MaxLevelTag""+1)::text AND ""{nameof(InventoryItem.RecordState)}"" = {(int)RecordStates.Active} AND ""{nameof(InventoryItem.ProjectGuid)}"" = @ProjectGuid)
		THEN ""MaxLevelTag"" + 1
		ELSE ""MaxProjectTag"" + 1
		END AS ""NextTag""
FROM
(SELECT
	(SELECT COALESCE(MAX(CASE WHEN length(substring(trim(""{nameof(InventoryItem.Tag)}"") from '[0-9]*')) > 0 THEN substring(trim(""{nameof(InventoryItem.Tag)}"") from '[0-9]*')::integer ELSE 0 END), 0)
	FROM ""D_InventoryItem""
	WHERE ""RecordState"" = {(int)RecordStates.Active} AND ""{nameof(InventoryItem.LevelGuid)}"" = @LevelGuid) as ""MaxLevelTag"",
	(SELECT COALESCE(MAX(CASE WHEN length(substring(trim(""{nameof(InventoryItem.Tag)}"") from '[0-9]*')) > 0 THEN substring(trim(""{nameof(InventoryItem.Tag)}"") from '[0-9]*')::integer ELSE 0 END), 0)
	FROM ""D_InventoryItem""
	WHERE ""RecordState"" = {(int)RecordStates.Active} AND ""{nameof(InventoryItem.ProjectGuid)}"" = @ProjectGuid) as ""MaxProjectTag""
) AS ""t""
; ";

      var ret = await QueryDataAsync(sql, 
        new NpgsqlParameter("ProjectGuid", projectGuid), 
        new NpgsqlParameter("LevelGuid", levelGuid));
      // A single non-NULL value is returned as text; any other result gives null.
      if (ret.Rows.Count == 1 && ret.Rows[0][0] != DBNull.Value)
      {
        return ret.Rows[0][0].ToString();
      }
      return null;
    }

    /// <summary>
    /// Runs a non-query command on a fresh context after prefixing the search-path statement, and
    /// returns what ExecuteSqlCommand reports. Every caller in this class passes NpgsqlParameter
    /// objects.
    /// </summary>
    private protected override int RunQuery(string sql, params object[] parameters)
    {
      sql = "SET search_path TO isiman,public;" + Environment.NewLine + sql;
      using (var ctx = _database.GetContext())
      {
        return ctx.Database.ExecuteSqlCommand(sql, parameters);
      }
    }

    /// <summary>
    /// The async twin of RunQuery, with the same search-path prefix and a context disposed after
    /// the command.
    /// </summary>
    private protected override async Task<int> RunQueryAsync(string sql, params object[] parameters)
    {
      sql =  "SET search_path TO isiman,public;" + Environment.NewLine + sql; 
      using (var ctx = _database.GetContext())
      {
        return await ctx.Database.ExecuteSqlCommandAsync(sql, parameters);
      }
    }

    /// <summary>
    /// Lets QueriesBase build parameters without knowing the provider type.
    /// </summary>
    private protected override object CreateParameter(string name, object value)
    {
      return new NpgsqlParameter(name, value);
    }

    /// <summary>
    /// Opens a fresh context for a single DataTable read and disposes it once the rows are loaded.
    /// </summary>
    private protected override async Task<DataTable> QueryDataAsync(string sql, params object[] parameters)
    {
      using (var ctx = _database.GetContext())
      {
        return await QueryDataAsync(ctx, sql, parameters);
      }
    }

    /// <summary>
    /// Returns SQL text, not a value. In an INSERT…SELECT, gen_random_uuid() is evaluated once per
    /// selected row, so every history or work row gets its own key.
    /// </summary>
    private protected override string Guid() => "gen_random_uuid()";

    /// <summary>
    /// Maps only exact CLR types. A nullable type such as int? does not match typeof(int) and falls
    /// through to Unknown, like every type not listed.
    /// </summary>
    private NpgsqlTypes.NpgsqlDbType GetType(Type type)
    {
      if (type == typeof(string))
        return NpgsqlTypes.NpgsqlDbType.Text;
      if (type == typeof(System.Guid))
        return NpgsqlTypes.NpgsqlDbType.Uuid;
      if (type == typeof(Int32))
        return NpgsqlTypes.NpgsqlDbType.Integer;
      if (type == typeof(decimal))
        return NpgsqlTypes.NpgsqlDbType.Numeric;
      if (type == typeof(DateTime))
        return NpgsqlTypes.NpgsqlDbType.Timestamp;
      if (type == typeof(bool))
        return NpgsqlTypes.NpgsqlDbType.Boolean;
      if (type == typeof(byte[]))
        return NpgsqlTypes.NpgsqlDbType.Bytea;
      return NpgsqlTypes.NpgsqlDbType.Unknown;
    }

    /// <summary>
    /// Writes one DELETE per key in the order the dictionary enumerates them. A null or empty
    /// condition produces a DELETE with no WHERE, which empties the table.
    /// </summary>
    private string GenerateDelete(Dictionary<string, string> tables)
    {
      var ret = new StringBuilder();
      foreach (var table in tables.Keys)
      {
        var condition = tables[table];
        ret.AppendLine($@"DELETE FROM ""{table}""" + (string.IsNullOrEmpty(condition) ? "" : " WHERE " + condition ) + ";");
      }
      return ret.ToString();
    }

    /// <summary>
    /// Opens the context's connection if needed, runs the search-path-prefixed SQL and loads the
    /// reader into a DataTable, with the command exposed to CancelQuery while it runs. A
    /// ConstraintException from Load is ignored, and the table is returned as it stands. Any other
    /// exception writes the SQL text to the debug output and is rethrown. The finally block clears
    /// the tracked command and closes the connection in every case.
    /// </summary>
    private async Task<DataTable> QueryDataAsync(IContext context, string sql, params object[] parameters)
    {
      var dt = new DataTable();

      DbConnection conn = context.Database.Connection;
      try
      {
        if (conn.State != ConnectionState.Open)
        {
          conn.Open();
        }

        using (DbCommand cmd = conn.CreateCommand())
        {
          _runningCommand = cmd;
          cmd.CommandText = "SET search_path TO isiman,public;" + Environment.NewLine + sql;
          // The parameters are added as given, so they must be provider parameters, which every
          // caller here supplies.
          cmd.Parameters.AddRange(parameters);
          using (DbDataReader reader = await cmd.ExecuteReaderAsync())
          {
            try
            {
              dt.Load(reader);
            }
            catch (ConstraintException)
            {
            }
          }
        }
      }
      catch (Exception)
      {
        Debug.WriteLine(sql);
        throw;
      }
      finally
      {
        _runningCommand = null;
        if (conn.State != ConnectionState.Closed)
        {
          conn.Close();
        }
      }

      return dt;
    }

    /// <summary>
    /// Opens a fresh context for a multi-result read and disposes it after the DataSet is filled.
    /// </summary>
    private async Task<DataSet> QueryDataAsync(string sql, IList<string> tables, object[] parameters)
    {
      using (var ctx = _database.GetContext())
      {
        return await QueryDataAsync(ctx, sql, tables, parameters);
      }
    }

    /// <summary>
    /// Works like the DataTable helper but loads several result sets into a DataSet. The names in
    /// tables label the results by position, and OverwriteChanges applies the incoming rows as
    /// unchanged data.
    /// </summary>
    private async Task<DataSet> QueryDataAsync(IContext context, string sql, IList<string> tables, object[] parameters)
    {
      var ds = new DataSet();

      DbConnection conn = context.Database.Connection;
      try
      {
        if (conn.State != ConnectionState.Open)
        {
          conn.Open();
        }

        using (DbCommand cmd = conn.CreateCommand())
        {
          _runningCommand = cmd;
          cmd.CommandText = "SET search_path TO isiman,public;" + Environment.NewLine + sql;
          cmd.Parameters.AddRange(parameters);
          using (DbDataReader reader = await cmd.ExecuteReaderAsync())
          {
            ds.Load(reader, LoadOption.OverwriteChanges, tables.ToArray());
          }
        }
      }
      catch (Exception)
      {
        Debug.WriteLine(sql);
        throw;
      }
      finally
      {
        _runningCommand = null;
        if (conn.State != ConnectionState.Closed)
        {
          conn.Close();
        }
      }

      return ds;
    }

    /// <summary>
    /// Turns a LINQ query into the SQL that Entity Framework would send (ToTraceString) and
    /// recreates its parameters as NpgsqlParameters. A null query gives (null, null), and the
    /// callers then skip the work filter. DynamicFilters parameters that the SQL text references
    /// but the query did not supply are added here. DynamicFilterParam_000001 gets the integer 0.
    /// DynamicFilterParam_000002 becomes a boolean that is DBNull when the record-state filter is
    /// on and true when it is off. A prefix renames every parameter and its placeholders through
    /// PrefixParameters.
    /// </summary>
    private (string sql, List<NpgsqlParameter> parameters) GetQuery<T>(IQueryable<T> query, bool recordStateFilterEnabled, string prefix = null)
    {
      if (query != null)
      {
        var objQuery = query.GetObjectQueryFromQueryable();
        var dbParameters = new List<NpgsqlParameter>();

        var sql = objQuery.ToTraceString();
        foreach (var x in objQuery.Parameters)
        {
          dbParameters.Add(new NpgsqlParameter(x.Name, x.Value));
        }

        if (sql.Contains("DynamicFilterParam_000001"))
        {
          if (!dbParameters.Exists(x => x.ParameterName == "DynamicFilterParam_000001"))
          {
            int val = 0;
            dbParameters.Add(new NpgsqlParameter("DynamicFilterParam_000001", val));
          }
        }

        if (sql.Contains("DynamicFilterParam_000002"))
        {
          if (!dbParameters.Exists(x => x.ParameterName == "DynamicFilterParam_000002"))
          {
            dbParameters.Add(new NpgsqlParameter("DynamicFilterParam_000002", NpgsqlTypes.NpgsqlDbType.Boolean) { Value = recordStateFilterEnabled ? DBNull.Value : (object)true });
          }
        }

        if (prefix != null)
        {
          sql = PrefixParameters(sql, dbParameters, prefix);
        }

        return (sql, dbParameters);
      }
      else
      {
        return (null, null);
      }
    }

    private async Task<int> TreeWork(string conditionColumn, List<Guid> guids, Work work, List<InventoryItemTypes> inventoryItemTypes)
    {
      int cnt;

      using (var repo = _database.GetRepository())
      {
        repo.Attach(work);
         
        var guidIn = CreateIn(guids);
        // Item types are converted to their integer codes for the Type IN list.
        var inventoryItemTypesIn = CreateIn(inventoryItemTypes.Cast<int>());

        var p = new List<NpgsqlParameter>
        {
          new NpgsqlParameter("LastChange", DateTime.Now),
          new NpgsqlParameter("Inspector", Configuration.UsernameHandler())
        };

        var values = new Dictionary<string, dynamic?>();
        List<PropertyInfo> workProperties = typeof(Work).GetPropertiesInfo();
        foreach (var prop in workProperties)
        {
          // NotMapped properties have no column, so they are skipped, and Attachments is left out
          // explicitly. Null values are also omitted, so those columns stay NULL in the new rows.
          if (!Attribute.IsDefined(prop, typeof(NotMappedAttribute)))
          {
            if (prop.Name == nameof(Work.Attachments))
            {
              continue;
            }

            var val = prop.GetValue(work);
            if (val != null)
            {
              if (prop.Name == nameof(Work.Guid))
              {
                values[prop.Name] = Guid();
              }
              else if (prop.Name == nameof(Work.InventoryItemGuid))
              {
                values[prop.Name] = "\"" + nameof(InventoryItem.Guid) + "\"";
              }
              else if (prop.Name == nameof(Work.LastChange))
              {
                values[prop.Name] = "@LastChange";
              }
              else
              {
                p.Add(new NpgsqlParameter(prop.Name, val));
                values[prop.Name] = "@" + prop.Name;
              }
            }
          }
        }

        // Inside this interpolated string the doubled braces come out as {0}, {1} and {2}, which
        // string.Format later fills with the property name, the NewValue expression and the
        // NewValueGuid expression. Each history row takes the new work's Guid from Tmp_Work as
        // RelatedEntityGuid.
        var historyInsertWithWorkTemplate = $@"
INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	,""Date""
	,""Author""
	,""InventoryItemGuid""
	,""RelatedEntityGuid""
	,""EntityType""
	,""EntityState""
	,""PropertyName""
	,""NewValue""
	,""NewValueGuid"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""{nameof(Work.InventoryItemGuid)}"",
	""{nameof(Work.Guid)}"",
	{(int)EntityType.Work},
	{(int)EntityState.Added},
	'{{0}}',
  {{1}},
	{{2}}
FROM ""Tmp_Work""
;
";
        string historyInsertWithWork = "";
        // One INSERT…SELECT is appended for each column the context does not exclude, so three
        // logged columns give three history rows per created work. A property ending in "Guid"
        // that has a history entry logs that entry's text as NewValue and the guid parameter as
        // NewValueGuid. Other properties log the parameter value itself.
        foreach (string prop in values.Keys)
        {
          if (repo.Context.IsExcludedFromHistory(prop))
          {
            continue;
          }

          string propParameter = "@" + prop;
          string propGuidParameter = "NULL";
          if (prop.EndsWith("Guid"))
          {
            var historyEntry = repo.Context.GetHistoryEntry(work, prop, work.GetPropertyValue(prop));
            if (historyEntry != null)
            {
              p.Add(new NpgsqlParameter(prop + "_HistoryEntry", historyEntry));
              propParameter = "@" + prop + "_HistoryEntry";
              propGuidParameter = "@" + prop;
            }
          }

          historyInsertWithWork += string.Format(historyInsertWithWorkTemplate, prop, propParameter, propGuidParameter);
        }

        // Keys and Values of an unchanged dictionary enumerate in matching order, so each value
        // expression lands in its own column.
        var columnsIn = string.Join(",", values.Keys.Select(x => $@"""{x}"""));
        var valuesIn = string.Join(",", values.Values);

        // CREATE … AS SELECT … LIMIT 0 copies D_Work's column layout with no rows, so INSERT INTO
        // "D_Work" SELECT * matches the columns by position. Columns absent from values stay NULL.
        // The history statements read Tmp_Work before it is dropped.
        var sql = $@"
DROP TABLE IF EXISTS ""Tmp_Work"";

CREATE TEMP TABLE ""Tmp_Work"" AS SELECT * FROM ""D_Work"" LIMIT 0;

INSERT INTO ""Tmp_Work""
	({columnsIn})
SELECT 
	{valuesIn}
FROM ""D_InventoryItem""
WHERE 
	""{conditionColumn}"" IN ({guidIn}) AND
	""{nameof(InventoryItem.RecordState)}"" = {(int)RecordStates.Active} AND
	""{nameof(InventoryItem.Type)}"" IN ({inventoryItemTypesIn});
	
INSERT INTO ""D_Work"" SELECT * FROM ""Tmp_Work"";

{historyInsertWithWork}

DROP TABLE ""Tmp_Work"";
";

        // The count is whatever RunQueryAsync reports for the whole multi-statement command.
        cnt = await RunQueryAsync(sql, p.ToArray());

        // The Technology navigation must be set on work for this check. When it is null, no
        // auto-archive runs, even for a done work.
        if (work.DoneDate.HasValue && work.Technology != null && work.Technology.AutoArchive)
        {
          var filter = $@"""D_InventoryItem"".""{conditionColumn}"" IN ({guidIn})";
          await InventoryItemAutoArchive(filter);
        }
      }

      return cnt;
    }

    /// <summary>
    /// Cascades a record-state change to items given as IN-list text, either guid literals or a
    /// subquery. A restore (Normal) brings back items that are Deleted or Archived and children
    /// that are ParentRemoved. Any other target moves Normal items to that state and their Normal
    /// children to ParentRemoved. History gets one row per changed item, with EntityState
    /// Restored for a restore, Deleted for a delete and Archived otherwise.
    /// </summary>
    private async Task InventoryItemChangeState(string inventoryItemIn, RecordStates newState)
    {
      if (newState == RecordStates.ParentRemoved)
      {
        throw new InvalidOperationException("Cannot change state to ParentRemoved.");
      }

      // Empty IN-list text would produce invalid SQL, so nothing is run.
      if (String.IsNullOrEmpty(inventoryItemIn))
      {
        return;
      }

      var newChildState = newState == RecordStates.Active ? RecordStates.Active : RecordStates.ParentRemoved;
      var oldState = newState == RecordStates.Active ? RecordStates.Deleted : RecordStates.Active;
      // OldState1 and OldState2 let a single restore cover both deleted and archived items. For a
      // delete or an archive, both are Normal.
      var oldState2 = newState == RecordStates.Active ? RecordStates.Archived : RecordStates.Active;
      var oldChildState = newState == RecordStates.Active ? RecordStates.ParentRemoved : RecordStates.Active;

      var entityState = newState == RecordStates.Active ? EntityState.Restored : (newState == RecordStates.Deleted ? EntityState.Deleted : EntityState.Archived);

      // Children are updated first. Their conditions look only at InventoryItemGuid and the
      // child's own state, so the order relative to the items does not change which rows match.
      var sql = $@"
UPDATE ""D_InventoryItemNote""
SET ""{nameof(InventoryItemNote.LastChange)}"" = @LastChange, ""{nameof(InventoryItemNote.RecordState)}"" = @NewChildState
WHERE
	""{nameof(InventoryItemNote.InventoryItemGuid)}"" IN ({inventoryItemIn}) AND
	""{nameof(InventoryItemNote.RecordState)}"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_UdfData""
SET ""{nameof(UdfData.LastChange)}"" = @LastChange, ""{nameof(UdfData.RecordState)}"" = @NewChildState
WHERE
	""{nameof(InventoryItemUdfData.InventoryItemGuid)}"" IN ({inventoryItemIn}) AND
	""{nameof(UdfData.RecordState)}"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_Attachment""
SET ""{nameof(Attachment.LastChange)}"" = @LastChange, ""{nameof(Attachment.RecordState)}"" = @NewChildState
WHERE
	""{nameof(WorkAttachment.WorkGuid)}"" IN (SELECT ""Guid"" FROM ""D_Work"" WHERE ""InventoryItemGuid"" IN ({inventoryItemIn})) AND
	""{nameof(Attachment.RecordState)}"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_Work""
SET ""{nameof(Work.LastChange)}"" = @LastChange, ""{nameof(Work.RecordState)}"" = @NewChildState
WHERE
	""{nameof(Work.InventoryItemGuid)}"" IN ({inventoryItemIn}) AND
	""{nameof(Work.RecordState)}"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_TreePathogen""
SET ""{nameof(TreePathogen.LastChange)}"" = @LastChange, ""{nameof(TreePathogen.RecordState)}"" = @NewChildState
WHERE
	""{nameof(TreePathogen.InventoryItemGuid)}"" IN ({inventoryItemIn}) AND
	""{nameof(TreePathogen.RecordState)}"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_InventoryItemGroupSpecies""
SET ""{nameof(InventoryItemGroupSpecies.LastChange)}"" = @LastChange, ""{nameof(InventoryItemGroupSpecies.RecordState)}"" = @NewChildState
WHERE
	""{nameof(InventoryItemGroupSpecies.InventoryItemGuid)}"" IN ({inventoryItemIn}) AND
	""{nameof(InventoryItemGroupSpecies.RecordState)}"" = @OldChildState
;";

      sql += $@"
UPDATE ""D_Attachment""
SET ""{nameof(Attachment.LastChange)}"" = @LastChange, ""{nameof(Attachment.RecordState)}"" = @NewChildState
WHERE
	""{nameof(InventoryItemAttachment.InventoryItemGuid)}"" IN ({inventoryItemIn}) AND
	""{nameof(Attachment.RecordState)}"" = @OldChildState
;";

      // The history INSERT must precede the item UPDATE, because both select items by their old
      // state, and after the update nothing would match.
      sql += $@"
INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	,""Date""
	,""Author""
	,""InventoryItemGuid""
	,""EntityType""
	,""EntityState"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""Guid"",
	""Type"",
	@EntityState
FROM ""D_InventoryItem""
WHERE 
	""Guid"" IN ({inventoryItemIn}) AND
	(""RecordState"" = @OldState1 OR ""RecordState"" = @OldState2)
;";

      sql += $@"
UPDATE ""D_InventoryItem""
SET ""{nameof(InventoryItem.LastChange)}"" = @LastChange, ""{nameof(InventoryItem.RecordState)}"" = @NewState
WHERE
	""Guid"" IN ({inventoryItemIn}) AND
	(""RecordState"" = @OldState1 OR ""RecordState"" = @OldState2)
;";

      await RunQueryAsync(sql,
        new NpgsqlParameter("Inspector", Configuration.UsernameHandler()),
        new NpgsqlParameter("LastChange", DateTime.Now),
        new NpgsqlParameter("NewState", (int)newState),
        new NpgsqlParameter("NewChildState", (int)newChildState),
        new NpgsqlParameter("OldState1", (int)oldState),
        new NpgsqlParameter("OldState2", (int)oldState2),
        new NpgsqlParameter("OldChildState", (int)oldChildState),
        new NpgsqlParameter("EntityState", (int)entityState));
    }

    /// <summary>
    /// Archives items of type Tree or Shrub that are Normal and have at least one done work
    /// whose technology has AutoArchive set, narrowed by filter, a SQL condition over
    /// D_InventoryItem or D_Work. FellingDate is first set to the latest qualifying DoneDate and
    /// logged. The same condition text is then passed to InventoryItemChangeState, which archives
    /// the items and cascades to their children.
    /// </summary>
    private async Task InventoryItemAutoArchive(string filter)
    {
      // The condition is a subquery returning item guids. An item with several qualifying works
      // appears several times, which IN tolerates.
      var condition = $@"
SELECT ""D_InventoryItem"".""{nameof(InventoryItem.Guid)}"" 
FROM ""D_InventoryItem""
JOIN ""D_Work"" ON ""D_Work"".""{nameof(Work.InventoryItemGuid)}"" = ""D_InventoryItem"".""{nameof(InventoryItem.Guid)}""
JOIN ""L_Technology"" ON ""D_Work"".""{nameof(Work.TechnologyGuid)}"" = ""L_Technology"".""{nameof(Technology.Guid)}""
WHERE ""D_InventoryItem"".""{nameof(InventoryItem.Type)}"" IN ({(int)InventoryItemTypes.Shrub},{(int)InventoryItemTypes.Tree}) 
  AND {filter}
  AND ""D_InventoryItem"".""{nameof(InventoryItem.RecordState)}"" = {(int)RecordStates.Active} 
  AND ""{nameof(Work.DoneDate)}"" IS NOT NULL 
  AND ""L_Technology"".""{nameof(Technology.AutoArchive)}"" = True
";

      // FellingDate takes the most recent qualifying DoneDate, formatted as DD.MM.YYYY text. An
      // item with works done on two dates gets the later one. The history row is written first, so
      // OldValue still holds the previous FellingDate.
      var sql = $@"
INSERT INTO ""D_InventoryItemHistory""
	(""Guid""
	, ""Date""
	, ""Author""
	, ""InventoryItemGuid""
	, ""EntityType""
	, ""EntityState""
	, ""PropertyName""
	, ""OldValue""
	, ""NewValue"")
SELECT
	{Guid()}, 
	@LastChange,
	@Inspector,
	""Guid"",
  ""Type"",
	{(int)EntityState.Modified},
	'{nameof(InventoryItem.FellingDate)}',
	""{nameof(InventoryItem.FellingDate)}"",
  (SELECT to_char(""D_Work"".""{nameof(Work.DoneDate)}"",'DD.MM.YYYY') FROM ""D_Work"" JOIN ""L_Technology"" ON ""D_Work"".""{nameof(Work.TechnologyGuid)}"" = ""L_Technology"".""{nameof(Technology.Guid)}"" WHERE ""{nameof(Work.InventoryItemGuid)}"" = ""D_InventoryItem"".""{nameof(InventoryItem.Guid)}"" AND  ""{nameof(Work.DoneDate)}"" IS NOT NULL AND ""L_Technology"".""{nameof(Technology.AutoArchive)}"" = True ORDER BY ""{nameof(Work.DoneDate)}"" DESC LIMIT 1)
FROM ""D_InventoryItem""
WHERE
	""Guid"" IN ({condition})
;

UPDATE ""D_InventoryItem"" SET
	""{nameof(InventoryItem.FellingDate)}"" = (SELECT to_char(""D_Work"".""{nameof(Work.DoneDate)}"",'DD.MM.YYYY') FROM ""D_Work"" JOIN ""L_Technology"" ON ""D_Work"".""{nameof(Work.TechnologyGuid)}"" = ""L_Technology"".""{nameof(Technology.Guid)}"" WHERE ""{nameof(Work.InventoryItemGuid)}"" = ""D_InventoryItem"".""{nameof(InventoryItem.Guid)}"" AND  ""{nameof(Work.DoneDate)}"" IS NOT NULL AND ""L_Technology"".""{nameof(Technology.AutoArchive)}"" = True ORDER BY ""{nameof(Work.DoneDate)}"" DESC LIMIT 1),
	""{nameof(InventoryItem.LastChange)}"" = @LastChange
WHERE
	""Guid"" IN ({condition})
; ";
      await RunQueryAsync(sql, 
        new NpgsqlParameter("LastChange", System.DateTime.Now),
        new NpgsqlParameter("Inspector", Configuration.UsernameHandler()));

      // The condition is evaluated again in this second command. The FellingDate update does not
      // affect it and the items are still Normal, so the same items are archived.
      await InventoryItemChangeState(condition, RecordStates.Archived);
    }
  }
}
