/*
 * Implements the SQLite side of the data layer by composing raw SQL batches and running them on
 * short-lived Entity Framework contexts from the SQLite database object. Edits to inventory items
 * write history rows first, while the old values are still present, and only then update. State
 * changes cascade a new record state from projects, levels or items down to their dependent rows,
 * and permanent deletes remove children before parents and then the external attachment files.
 * Each call gets its own context, so temporary tables are created and dropped within one batch.
 * Reader queries register their command in _runningCommand so CancelQuery can stop them.
 */
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using IsolationLevel = System.Data.IsolationLevel;

namespace iSiMAN5.Data.Databases
{
	/// <summary>
	/// Every public member overrides QueriesBase and builds its IN lists and WHERE clauses with the
	/// CreateIn and CreateCondition helpers it calls. The protected overrides in the Utils region
	/// supply the SQLite-specific execution, parameter and Guid-expression pieces those members
	/// rely on.
	/// </summary>
	internal class SQLiteQueries : QueriesBase
	{
		/// <summary>
		/// Source of the per-call contexts and repositories, of the multimedia store used for
		/// attachment files, and of the project-condition lookup.
		/// </summary>
		private readonly SQLite _database;
		/// <summary>
		/// Command currently executing in one of the reader-based QueryDataAsync overloads, or
		/// null. It is set just before execution and cleared in their finally blocks. RunQuery and
		/// RunQueryAsync never register here, so CancelQuery cannot stop non-query batches. One
		/// field serves the whole instance, so with overlapping queries it holds whichever started
		/// last.
		/// </summary>
		private DbCommand _runningCommand;
		


		/// <summary>
		/// The database object is kept for all later calls; no connection is opened here.
		/// </summary>
		public SQLiteQueries(SQLite database) : base()
		{
			_database = database;
		}

		/// <summary>
		/// Sets the inspection date and the inspector on the given intact items, writing one
		/// history row per changed property per item. The two history INSERTs must run before the
		/// UPDATE: they read the current column as OldValue and select only rows whose value
		/// differs, and after the UPDATE both would find nothing. The UPDATE touches only rows
		/// where the date or the inspector actually changes, so LastChange stays as it was on items
		/// that are already up to date.
		/// </summary>
		public override void InspectionDate(IList<Guid> inventoryItemsGuids, DateTime? inspectionDate)
		{
			// The Guid list rendered by CreateIn is spliced into all three statements, so every
			// statement targets the same rows.
			var guidIn = CreateIn(inventoryItemsGuids);
			var sql = $@"
INSERT INTO [D_InventoryItemHistory]
	([Guid]
	,[Date]
	,[Author]
	,[InventoryItemGuid]
	,[EntityType]
	,[EntityState]
	,[PropertyName]
	,[OldValue]
	,[NewValue])
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	[Guid],
	[Type],
	1,
	'InspectionDate',
	[InspectionDate],
  @InspectionDateString
FROM [D_InventoryItem]
WHERE 
	[Guid] IN ({guidIn}) AND
	[RecordState] = {(int)RecordStates.Active} AND
  [InspectionDate] IS NOT @InspectionDate
	;

INSERT INTO [D_InventoryItemHistory]
	([Guid]
	,[Date]
	,[Author]
	,[InventoryItemGuid]
	,[EntityType]
	,[EntityState]
	,[PropertyName]
	,[OldValue]
	,[NewValue])
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	[Guid],
	[Type],
	1,
	'Inspector',
	[Inspector],
  @Inspector
FROM [D_InventoryItem]
WHERE 
	[Guid] IN ({guidIn}) AND
	[RecordState] = {(int)RecordStates.Active} AND
  [Inspector] IS NOT @Inspector
	;

UPDATE [D_InventoryItem] SET
	[InspectionDate] = @InspectionDate,
	[Inspector] = @Inspector,
	[LastChange] = @LastChange
WHERE 
	[Guid] IN ({guidIn}) AND
	[RecordState] = {(int)RecordStates.Active} AND
  ([InspectionDate] IS NOT @InspectionDate OR [Inspector] IS NOT @Inspector)
;";
			// The date is passed twice: as a DateTime for the column and the comparison, and as
			// text from ToInvariantString for the history NewValue. The inspector is whatever
			// Configuration.UsernameHandler returns, used both as history author and as the new
			// Inspector value. All history rows and the items share the one LastChange timestamp
			// taken here.
			RunQuery(sql,
				new SQLiteParameter("InspectionDate", inspectionDate),
				new SQLiteParameter("InspectionDateString", inspectionDate.ToInvariantString()),
				new SQLiteParameter("Inspector", Configuration.UsernameHandler()),
				new SQLiteParameter("LastChange", DateTime.Now)
			);
		}

		/// <summary>
		/// Same three-step batch as InspectionDate, but rows are chosen by LevelGuid, so every
		/// intact item directly on one of the given levels is affected. Items on child levels are
		/// not included, because nothing here walks the level tree.
		/// </summary>
		public override void InspectionDateLevel(IList<Guid> levelGuids, DateTime? inspectionDate)
		{
			var guidIn = CreateIn(levelGuids);
			var sql = $@"
INSERT INTO [D_InventoryItemHistory]
	([Guid]
	,[Date]
	,[Author]
	,[InventoryItemGuid]
	,[EntityType]
	,[EntityState]
	,[PropertyName]
	,[OldValue]
	,[NewValue])
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	[Guid],
	[Type],
	1,
	'InspectionDate',
	[InspectionDate],
  @InspectionDateString
FROM [D_InventoryItem]
WHERE 
	[LevelGuid] IN ({guidIn}) AND
	[RecordState] = {(int)RecordStates.Active} AND
  [InspectionDate] IS NOT @InspectionDate
	;

INSERT INTO [D_InventoryItemHistory]
	([Guid]
	,[Date]
	,[Author]
	,[InventoryItemGuid]
	,[EntityType]
	,[EntityState]
	,[PropertyName]
	,[OldValue]
	,[NewValue])
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	[Guid],
	[Type],
	1,
	'Inspector',
	[Inspector],
  @Inspector
FROM [D_InventoryItem]
WHERE 
	[LevelGuid] IN ({guidIn}) AND
	[RecordState] = {(int)RecordStates.Active} AND
  [Inspector] IS NOT @Inspector
	;

UPDATE [D_InventoryItem] SET
	[InspectionDate] = @InspectionDate,
	[Inspector] = @Inspector,
	[LastChange] = @LastChange
WHERE 
	[LevelGuid] IN ({guidIn}) AND
	[RecordState] = {(int)RecordStates.Active} AND
  ([InspectionDate] IS NOT @InspectionDate OR [Inspector] IS NOT @Inspector)
;";
			RunQuery(sql,
				new SQLiteParameter("InspectionDate", inspectionDate),
				new SQLiteParameter("InspectionDateString", inspectionDate.ToInvariantString()),
				new SQLiteParameter("Inspector", Configuration.UsernameHandler()),
				new SQLiteParameter("LastChange", DateTime.Now)
			);
		}

		/// <summary>
		/// Assigns an inspection cycle to the given intact items. The history row stores the cycle
		/// descriptions from L_InspectionCycle as old and new values next to the raw Guids. The
		/// extra IS NULL test is needed because a NULL compared with != is not true in SQL; without
		/// it, items that never had a cycle would get neither the history row nor the update.
		/// History is inserted before the UPDATE for the same reason as in InspectionDate.
		/// </summary>
		public override void InspectionCycle(IList<Guid> inventoryItemsGuids, Guid inspectionCycleGuid)
		{
			var guidIn = CreateIn(inventoryItemsGuids);
			var sql = $@"
INSERT INTO [D_InventoryItemHistory]
	([Guid]
	,[Date]
	,[Author]
	,[InventoryItemGuid]
	,[EntityType]
	,[EntityState]
	,[PropertyName]
	,[OldValue]
	,[OldValueGuid]
	,[NewValue]
	,[NewValueGuid])
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	[Guid],
	[Type],
	1,
	'InspectionCycleGuid',
	(SELECT [Description] FROM [L_InspectionCycle] WHERE [Guid]=[InspectionCycleGuid]),
	[InspectionCycleGuid],
	(SELECT [Description] FROM [L_InspectionCycle] WHERE [Guid]=@InspectionCycleGuid),
  @InspectionCycleGuid
FROM [D_InventoryItem]
WHERE 
	[Guid] IN ({guidIn}) AND
	[RecordState] = {(int)RecordStates.Active} AND
  ([InspectionCycleGuid] != @InspectionCycleGuid OR [InspectionCycleGuid] IS NULL)
	;

UPDATE [D_InventoryItem] SET
	[InspectionCycleGuid] = @InspectionCycleGuid,
	[LastChange] = @LastChange
WHERE 
	[Guid] IN ({guidIn}) AND
	[RecordState] = {(int)RecordStates.Active} AND
  ([InspectionCycleGuid] != @InspectionCycleGuid OR [InspectionCycleGuid] IS NULL)
;";
			// No text form of the value is passed here; the textual old and new values come from
			// the description subqueries.
			RunQuery(sql,
				new SQLiteParameter("InspectionCycleGuid", inspectionCycleGuid),
				new SQLiteParameter("Inspector", Configuration.UsernameHandler()),
				new SQLiteParameter("LastChange", DateTime.Now)
			);
		}

		/// <summary>
		/// Level-based variant of InspectionCycle: it targets every intact item whose LevelGuid is
		/// in the list, without descending into child levels.
		/// </summary>
		public override void InspectionCycleLevel(IList<Guid> levelGuids, Guid inspectionCycleGuid)
		{
			var guidIn = CreateIn(levelGuids);
			var sql = $@"
INSERT INTO [D_InventoryItemHistory]
	([Guid]
	,[Date]
	,[Author]
	,[InventoryItemGuid]
	,[EntityType]
	,[EntityState]
	,[PropertyName]
	,[OldValue]
	,[OldValueGuid]
	,[NewValue]
	,[NewValueGuid])
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	[Guid],
	[Type],
	1,
	'InspectionCycleGuid',
	(SELECT [Description] FROM [L_InspectionCycle] WHERE [Guid]=[InspectionCycleGuid]),
	[InspectionCycleGuid],
	(SELECT [Description] FROM [L_InspectionCycle] WHERE [Guid]=@InspectionCycleGuid),
  @InspectionCycleGuid
FROM [D_InventoryItem]
WHERE 
	[LevelGuid] IN ({guidIn}) AND
	[RecordState] = {(int)RecordStates.Active} AND
  ([InspectionCycleGuid] != @InspectionCycleGuid OR [InspectionCycleGuid] IS NULL)
	;

UPDATE [D_InventoryItem] SET
	[InspectionCycleGuid] = @InspectionCycleGuid,
	[LastChange] = @LastChange
WHERE 
	[LevelGuid] IN ({guidIn}) AND
	[RecordState] = {(int)RecordStates.Active} AND
  ([InspectionCycleGuid] != @InspectionCycleGuid OR [InspectionCycleGuid] IS NULL)
;";
			RunQuery(sql,
				new SQLiteParameter("InspectionCycleGuid", inspectionCycleGuid),
				new SQLiteParameter("Inspector", Configuration.UsernameHandler()),
				new SQLiteParameter("LastChange", DateTime.Now)
			);
		}

		/// <summary>
		/// Moves the given intact items to another level. The history row records the names of the
		/// old and new level from D_Level together with their Guids; when the old LevelGuid is
		/// NULL, its name subquery yields NULL. The IS NULL branch lets items without a level be
		/// moved too, and items already on the target level are skipped entirely.
		/// </summary>
		public override void ChangeLevel(IList<Guid> inventoryItemsGuids, Guid levelGuid)
		{
			var guidIn = CreateIn(inventoryItemsGuids);
			var sql = $@"
INSERT INTO [D_InventoryItemHistory]
	([Guid]
	,[Date]
	,[Author]
	,[InventoryItemGuid]
	,[EntityType]
	,[EntityState]
	,[PropertyName]
	,[OldValue]
	,[OldValueGuid]
	,[NewValue]
	,[NewValueGuid])
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	[Guid],
	[Type],
	1,
	'LevelGuid',
	(SELECT [Name] FROM [D_Level] WHERE [Guid]=[LevelGuid]),
	[LevelGuid],
	(SELECT [Name] FROM [D_Level] WHERE [Guid]=@LevelGuid),
  @LevelGuid
FROM [D_InventoryItem]
WHERE 
	[Guid] IN ({guidIn}) AND
	[RecordState] = {(int)RecordStates.Active} AND
  ([LevelGuid] != @LevelGuid OR [LevelGuid] IS NULL)
	;

UPDATE [D_InventoryItem] SET
	[LevelGuid] = @LevelGuid,
	[LastChange] = @LastChange
WHERE 
	[Guid] IN ({guidIn}) AND
	[RecordState] = {(int)RecordStates.Active} AND
  ([LevelGuid] != @LevelGuid OR [LevelGuid] IS NULL)
;";
			RunQuery(sql,
				new SQLiteParameter("LevelGuid", levelGuid),
				new SQLiteParameter("Inspector", Configuration.UsernameHandler()),
				new SQLiteParameter("LastChange", DateTime.Now)
			);
		}

		/// <summary>
		/// Attaches works to a work order and prices them. Only intact works that belong to no
		/// order and have no DoneDate are taken; any others in the list are skipped, and the
		/// returned row count of the single UPDATE tells the caller how many were added. Cost is
		/// Quantity times the technology's Cost: Quantity 3 with a technology cost of 120 gives
		/// 360. A missing technology or Quantity makes Cost NULL.
		/// </summary>
		public override int AddToWorkOrder(IList<Guid> workGuids, Guid workOrderGuid)
		{
			var guidIn = CreateIn(workGuids);
			var sql = $@"
UPDATE ""D_Work"" SET
	""WorkOrderGuid"" = @WorkOrderGuid,
  ""Cost"" = ""Quantity"" * (SELECT ""Cost"" FROM ""L_Technology"" WHERE ""L_Technology"".""Guid""=""D_Work"".""TechnologyGuid""),
	""LastChange"" = @LastChange
WHERE 
	""Guid"" IN ({guidIn}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
  ""WorkOrderGuid"" IS NULL AND
  ""DoneDate"" IS NULL
;";
			return RunQuery(sql,
				new SQLiteParameter("WorkOrderGuid", workOrderGuid),
				new SQLiteParameter("LastChange", DateTime.Now)
			);
		}

		/// <summary>
		/// Takes the listed works out of the given order and clears their cost. Works that belong
		/// to a different order are left alone because of the WorkOrderGuid match. No RecordState
		/// filter is applied, so works in any state are released. Returns the number of rows
		/// updated.
		/// </summary>
		public override int RemoveFromWorkOrder(IList<Guid> workGuids, Guid workOrderGuid)
		{
			var guidIn = CreateIn(workGuids);
			var sql = $@"
UPDATE ""D_Work"" SET
	""WorkOrderGuid"" = null,
  ""Cost"" = null,
	""LastChange"" = @LastChange
WHERE 
	""Guid"" IN ({guidIn}) AND
  ""WorkOrderGuid"" = @WorkOrderGuid
;";
			return RunQuery(sql,
				new SQLiteParameter("WorkOrderGuid", workOrderGuid),
				new SQLiteParameter("LastChange", DateTime.Now)
			);
		}

		/// <summary>
		/// Empties a work order: every work pointing at it, whatever its record state, loses the
		/// order link and its cost. Returns the number of works released.
		/// </summary>
		public override int RemoveAllFromWorkOrder(Guid workOrderGuid)
		{
			var sql = @"
UPDATE ""D_Work"" SET
	""WorkOrderGuid"" = null,
  ""Cost"" = null,
	""LastChange"" = @LastChange
WHERE 
  ""WorkOrderGuid"" = @WorkOrderGuid
;";
			return RunQuery(sql,
				new SQLiteParameter("WorkOrderGuid", workOrderGuid),
				new SQLiteParameter("LastChange", DateTime.Now)
			);
		}

		/// <summary>
		/// Shifts the Number of every intact item on one level at or above startNumber by
		/// difference, recording each change. Example: startNumber 5 and difference 2 turn numbers
		/// 5, 6 and 9 into 7, 8 and 11, while 4 stays; a negative difference moves them down. The
		/// history INSERT computes NewValue as Number + difference and must precede the UPDATE,
		/// which would otherwise shift the base it reads from.
		/// </summary>
		public override void ModifyNumbers(Guid levelGuid, int startNumber, int difference)
		{
			var sql = $@"
INSERT INTO [D_InventoryItemHistory]
	([Guid]
	,[Date]
	,[Author]
	,[InventoryItemGuid]
	,[EntityType]
	,[EntityState]
	,[PropertyName]
	,[OldValue]
	,[NewValue])
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	[Guid],
	[Type],
	1,
	'Number',
	[Number],
  [Number] + @Difference
FROM [D_InventoryItem]
WHERE 
	[LevelGuid] = @LevelGuid  AND
	[RecordState] = {(int)RecordStates.Active} AND
  [Number] >= @StartNumber
	;

UPDATE [D_InventoryItem] SET
	[Number] = [Number] + @Difference,
	[LastChange] = @LastChange
WHERE 
	[LevelGuid] = @LevelGuid  AND
	[RecordState] = {(int)RecordStates.Active} AND
  [Number] >= @StartNumber
;";
			RunQuery(sql,
				new SQLiteParameter("LevelGuid", levelGuid),
				new SQLiteParameter("StartNumber", startNumber),
				new SQLiteParameter("Difference", difference),
				new SQLiteParameter("Inspector", Configuration.UsernameHandler()),
				new SQLiteParameter("LastChange", DateTime.Now)
			);
		}

		/// <summary>
		/// Renumbers all intact items on a level consecutively from startNumber, keeping their
		/// current order. The temporary table receives the rows in Number order, so its
		/// AUTOINCREMENT Id runs 1, 2, 3 in that order, and NewNumber = startNumber + Id - 1.
		/// Example: startNumber 10 with current numbers 3, 7 and 8 gives 10, 11 and 12. History and
		/// the UPDATE cover only rows whose number actually changes. The whole sequence runs in one
		/// batch because the temporary table exists only on this call's connection.
		/// </summary>
		public override async Task ResetNumbers(Guid levelGuid, int startNumber)
		{
			var sql = $@"
DROP TABLE IF EXISTS [Tmp_ResetNumbers]
;

CREATE TEMPORARY TABLE Tmp_ResetNumbers (
 Id INTEGER PRIMARY KEY AUTOINCREMENT,
 Guid TEXT NOT NULL,
 Number INTEGER NOT NULL,
 Type INTEGER NOT NULL,
 NewNumber INTEGER NOT NULL
)
;

INSERT INTO Tmp_ResetNumbers (Guid, Number, Type, NewNumber)
SELECT [Guid],
	[Number],
	[Type],
	@StartNumber as [NewNumber]
FROM
[D_InventoryItem] 
WHERE 
	[LevelGuid] = @LevelGuid AND
	[RecordState] = {(int)RecordStates.Active}
ORDER BY [Number]
;

UPDATE Tmp_ResetNumbers SET [NewNumber] = [NewNumber] + [Id] - 1
;

INSERT INTO [D_InventoryItemHistory]
	([Guid]
	,[Date]
	,[Author]
	,[InventoryItemGuid]
	,[EntityType]
	,[EntityState]
	,[PropertyName]
	,[OldValue]
	,[NewValue])
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	[Guid],
	[Type],
	1,
	'Number',
	[Number],
  [NewNumber]
FROM [Tmp_ResetNumbers] 
WHERE [Number] != [NewNumber]
;

UPDATE [D_InventoryItem] SET
	[Number] = (SELECT [NewNumber] FROM [Tmp_ResetNumbers] WHERE [Tmp_ResetNumbers].[Guid] = [D_InventoryItem].[Guid]),
	[LastChange] = @LastChange
WHERE 
	[Guid] IN (SELECT [Guid] FROM [Tmp_ResetNumbers]) AND [Number] != (SELECT [NewNumber] FROM [Tmp_ResetNumbers] WHERE [Tmp_ResetNumbers].[Guid] = [D_InventoryItem].[Guid])
;

DROP TABLE [Tmp_ResetNumbers]
;
";
			await RunQueryAsync(sql,
				new SQLiteParameter("LevelGuid", levelGuid),
				new SQLiteParameter("StartNumber", startNumber),
				new SQLiteParameter("Inspector", Configuration.UsernameHandler()),
				new SQLiteParameter("LastChange", DateTime.Now)
			);
		}

		/// <summary>
		/// Assigns consecutive tags from startTag to all intact items on a level, ordered by their
		/// Number rather than by their current Tag. Example: startTag 100 with three items numbered
		/// 1, 2 and 5 gives tags 100, 101 and 102. The mechanics match ResetNumbers: the Id order
		/// from the ordered INSERT drives the sequence, and only rows whose tag differs get a
		/// history row and an update.
		/// </summary>
		public override async Task ResetTags(Guid levelGuid, int startTag)
		{
			var sql = $@"
DROP TABLE IF EXISTS [Tmp_ResetTags]
;

CREATE TEMPORARY TABLE Tmp_ResetTags (
 Id INTEGER PRIMARY KEY AUTOINCREMENT,
 Guid TEXT NOT NULL,
 Tag TEXT NOT NULL,
 Type INTEGER NOT NULL,
 NewTag INTEGER NOT NULL
)
;

INSERT INTO Tmp_ResetTags (Guid, Tag, Type, NewTag)
SELECT [Guid],
	[Tag],
	[Type],
	@StartTag as [NewTag]
FROM
[D_InventoryItem] 
WHERE 
	[LevelGuid] = @LevelGuid AND
	[RecordState] = {(int)RecordStates.Active}
ORDER BY [Number]
;

UPDATE Tmp_ResetTags SET [NewTag] = [NewTag] + [Id] - 1
;

INSERT INTO [D_InventoryItemHistory]
	([Guid]
	,[Date]
	,[Author]
	,[InventoryItemGuid]
	,[EntityType]
	,[EntityState]
	,[PropertyName]
	,[OldValue]
	,[NewValue])
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	[Guid],
	[Type],
	1,
	'Tag',
	[Tag],
  [NewTag]
FROM [Tmp_ResetTags] 
WHERE [Tag] != [NewTag]
;

UPDATE [D_InventoryItem] SET
	[Tag] = (SELECT [NewTag] FROM [Tmp_ResetTags] WHERE [Tmp_ResetTags].[Guid] = [D_InventoryItem].[Guid]),
	[LastChange] = @LastChange
WHERE 
	[Guid] IN (SELECT [Guid] FROM [Tmp_ResetTags]) AND [Tag] != (SELECT [NewTag] FROM [Tmp_ResetTags] WHERE [Tmp_ResetTags].[Guid] = [D_InventoryItem].[Guid])
;

DROP TABLE [Tmp_ResetTags]
;
";
			await RunQueryAsync(sql,
				new SQLiteParameter("LevelGuid", levelGuid),
				new SQLiteParameter("StartTag", startTag),
				new SQLiteParameter("Inspector", Configuration.UsernameHandler()),
				new SQLiteParameter("LastChange", DateTime.Now)
			);
		}

		/// <summary>
		/// Deletes, archives or restores the given items and their dependent rows through the
		/// private string overload. An empty list returns before CreateIn, so no statement with an
		/// empty IN list is built.
		/// </summary>
		public override async Task InventoryItemChangeState(List<Guid> inventoryItemGuids, RecordStates newState)
		{
			if (inventoryItemGuids.Count == 0)
				return;
			var guidIn = CreateIn(inventoryItemGuids);
			await InventoryItemChangeState(guidIn, newState);
		}

		/// <summary>
		/// Archives items through the listed works only. The filter restricts the join in the
		/// private overload to those works, so an item qualifies only when one of the given works
		/// is done and uses an auto-archiving technology.
		/// </summary>
		public override async Task InventoryItemAutoArchive(List<Guid> workGuids)
		{
			if (workGuids.Count == 0)
				return;
			var filter = "\"D_Work\".\"Guid\" IN (" + CreateIn(workGuids) + ")";
			await InventoryItemAutoArchive(filter);
		}

		/// <summary>
		/// Auto-archives every qualifying item of one project; the project Guid is written into the
		/// filter as a quoted literal.
		/// </summary>
		public override async Task InventoryItemAutoArchive(Guid projectGuid)
		{
			var filter = "\"D_InventoryItem\".\"ProjectGuid\" = '" + projectGuid + "'";
			await InventoryItemAutoArchive(filter);
		}

		/// <summary>
		/// Deletes or restores levels together with their whole subtree. Archived and ParentRemoved
		/// are refused. With Deleted, the selected levels go from Intact to Deleted and everything
		/// below goes from Intact to ParentRemoved. With Intact, the selected levels go from
		/// Deleted back to Intact and only rows in ParentRemoved are brought back, so rows that
		/// were deleted on their own before the level stay deleted.
		/// </summary>
		public override async Task LevelChangeState(List<Guid> levelGuids, RecordStates newState)
		{
			if (newState == RecordStates.ParentRemoved || newState == RecordStates.Archived)
				throw new InvalidOperationException("Cannot change state to ParentRemoved or Archived.");
			if (levelGuids.Count == 0)
				return;
			var guidIn = CreateIn(levelGuids);
			// The three derived states pair the target with the state a row must currently have.
			// Every UPDATE below changes only rows in the expected old state, so repeating the
			// call changes nothing further.
			var newChildState = newState == RecordStates.Active ? RecordStates.Active : RecordStates.ParentRemoved;
			var oldState = newState != RecordStates.Active ? RecordStates.Active : RecordStates.Deleted;
			var oldChildState = newState == RecordStates.Active ? RecordStates.ParentRemoved : RecordStates.Active;
			// The recursive CTE walks D_Level downward from the selected levels through
			// ParentGuid, following only children in OldChildState. When deleting, a subtree below
			// a level that is already deleted is therefore not collected; when restoring, only
			// ParentRemoved levels are. DISTINCT is required because UNION ALL yields a level
			// twice when both it and one of its ancestors are selected, and Tmp_Levels has Guid as
			// its primary key.
			var sql = $@"
DROP TABLE IF EXISTS [Tmp_Levels]
;

CREATE TEMPORARY TABLE [Tmp_Levels] (
 [Guid] TEXT PRIMARY KEY
)
;

WITH RECURSIVE
  levels AS (
     SELECT [Guid] FROM [D_Level] WHERE [Guid] IN ({guidIn})
     UNION ALL
     SELECT [D_Level].[Guid] FROM [D_Level], levels
     WHERE [D_Level].[ParentGuid]=levels.[Guid] AND [D_Level].[RecordState] = @OldChildState
  )
  INSERT INTO [Tmp_Levels] SELECT DISTINCT [Guid] FROM levels 
  ;
";
			// The selected levels themselves change to NewState, and only if they are currently in
			// OldState.
			sql += $@"
UPDATE [D_Level]
SET [LastChange] = @LastChange, [RecordState] = @NewState
WHERE
	[Guid] IN ({guidIn}) AND [RecordState] = @OldState
;";
			// Descendants get the child state. The NOT IN excludes the selected levels, which are
			// also in Tmp_Levels but were handled by the previous statement.
			sql += $@"
UPDATE [D_Level]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[Guid] IN (SELECT [Guid] FROM [Tmp_Levels]) AND [Guid] NOT IN ({guidIn}) AND [RecordState] = @OldChildState
;";
			// Attachments and UDF data that hang directly on a collected level, including the
			// selected ones.
			sql += @"
UPDATE [D_Attachment]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels]) AND
	[RecordState] = @OldChildState
;";
			sql += @"
UPDATE [D_UdfData]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels]) AND
	[RecordState] = @OldChildState
;";
			// Item dependents are found through D_InventoryItem without any state filter on the
			// item, so their order relative to the item UPDATE at the end does not matter. Each
			// statement still changes only rows in OldChildState.
			sql += @"
UPDATE [D_InventoryItemNote]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels])) AND
	[RecordState] = @OldChildState
;";
			sql += @"
UPDATE [D_UdfData]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels])) AND
	[RecordState] = @OldChildState
;";
			// Work attachments are reached through D_Work without a state filter on the work, so
			// they match the same whether or not D_Work has already been updated.
			sql += @"
UPDATE [D_Attachment]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[WorkGuid] IN (SELECT [Guid] FROM [D_Work] WHERE [InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels]))) AND
	[RecordState] = @OldChildState
;";
			sql += @"
UPDATE [D_Work]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels])) AND
	[RecordState] = @OldChildState
;";
			sql += @"
UPDATE [D_TreePathogen]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels])) AND
	[RecordState] = @OldChildState
;";
			sql += @"
UPDATE [D_InventoryItemGroupSpecies]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels])) AND
	[RecordState] = @OldChildState
;";
			sql += @"
UPDATE [D_Attachment]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels])) AND
	[RecordState] = @OldChildState
;";
			// Items on the collected levels take the child state last. Archived items are not in
			// OldChildState and keep their state.
			sql += @"
UPDATE [D_InventoryItem]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[Guid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels])) AND
	[RecordState] = @OldChildState
;";
			// Dropped inside the same batch, because the temporary table lives only on this call's
			// connection.
			sql += @"
DROP TABLE [Tmp_Levels]
;
";
			await RunQueryAsync(sql,
				new SQLiteParameter("Inspector", Configuration.UsernameHandler()),
				new SQLiteParameter("LastChange", DateTime.Now),
				new SQLiteParameter("NewState", newState),
				new SQLiteParameter("NewChildState", newChildState),
				new SQLiteParameter("OldState", oldState),
				new SQLiteParameter("OldChildState", oldChildState)
			);
		}

		/// <summary>
		/// Deletes or restores projects and cascades the child state through settings, UDF
		/// definitions, levels, items, works, work orders and attachments, using the same state
		/// pairs as LevelChangeState. A project's D_ProjectSettings row is matched by the project's
		/// own Guid, and D_LevelSettings and D_UdfSettings refer to it through ProjectSettingsGuid,
		/// so the list of project Guids selects the whole settings tree. No history rows are
		/// written.
		/// </summary>
		public override async Task ProjectChangeState(List<Guid> projectGuids, RecordStates newState)
		{
			if (newState == RecordStates.ParentRemoved || newState == RecordStates.Archived)
				throw new InvalidOperationException("Cannot change state to ParentRemoved or Archived.");
			if (projectGuids.Count == 0)
				return;
			var guidIn = CreateIn(projectGuids);
			var newChildState = newState == RecordStates.Active ? RecordStates.Active : RecordStates.ParentRemoved;
			var oldState = newState != RecordStates.Active ? RecordStates.Active : RecordStates.Deleted;
			var oldChildState = newState == RecordStates.Active ? RecordStates.ParentRemoved : RecordStates.Active;
			var sql = $@"
UPDATE [D_Project]
SET [LastChange] = @LastChange, [RecordState] = @NewState
WHERE
	[Guid] IN ({guidIn}) AND [RecordState] = @OldState
;";
			sql += $@"
UPDATE [D_ProjectSettings]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[Guid] IN ({guidIn}) AND [RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_LevelSettings]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[ProjectSettingsGuid] IN ({guidIn}) AND [RecordState] = @OldChildState
;";
			// UDF settings and options exist both under level settings and directly under project
			// settings, so each is updated through both paths.
			sql += $@"
UPDATE [D_UdfSettings]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[LevelSettingsGuid] IN (SELECT [Guid] FROM [D_LevelSettings] WHERE [ProjectSettingsGuid] IN ({guidIn})) AND [RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_UdfOption]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[UdfSettingsGuid] IN (
			SELECT [Guid] FROM [D_UdfSettings] 
			WHERE [LevelSettingsGuid] IN (
				SELECT [Guid] FROM [D_LevelSettings] 
				WHERE [ProjectSettingsGuid] IN ({guidIn})
			)
	) AND [RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_UdfSettings]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[ProjectSettingsGuid] IN ({guidIn}) AND [RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_UdfOption]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[UdfSettingsGuid] IN (
			SELECT [Guid] FROM [D_UdfSettings] 
			WHERE [ProjectSettingsGuid] IN ({guidIn})
	) AND [RecordState] = @OldChildState
;";
			// Levels are found through their level settings rather than a project column, and
			// their attachments and UDF data through the same chain.
			sql += $@"
UPDATE [D_Level]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[LevelSettingsGuid] IN (SELECT [Guid] FROM [D_LevelSettings] WHERE [ProjectSettingsGuid] IN ({guidIn})) AND [RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_Attachment]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[LevelGuid] IN (SELECT [Guid] FROM [D_Level] WHERE [LevelSettingsGuid] IN (SELECT [Guid] FROM [D_LevelSettings] WHERE [ProjectSettingsGuid] IN ({guidIn}))) AND
	[RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_UdfData]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[LevelGuid] IN (SELECT [Guid] FROM [D_Level] WHERE [LevelSettingsGuid] IN (SELECT [Guid] FROM [D_LevelSettings] WHERE [ProjectSettingsGuid] IN ({guidIn}))) AND
	[RecordState] = @OldChildState
;";
			// From here on, items and their dependents are selected by
			// D_InventoryItem.ProjectGuid. As in LevelChangeState, the subqueries ignore state, so
			// the item UPDATE can come after its children.
			sql += $@"
UPDATE [D_InventoryItemNote]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN ({guidIn})) AND
	[RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_UdfData]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN ({guidIn})) AND
	[RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_Attachment]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[WorkGuid] IN (SELECT [Guid] FROM [D_Work] WHERE [InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN ({guidIn}))) AND
	[RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_Work]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN ({guidIn})) AND
	[RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_TreePathogen]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN ({guidIn})) AND
	[RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_InventoryItemGroupSpecies]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN ({guidIn})) AND
	[RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_Attachment]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN ({guidIn})) AND
	[RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_InventoryItem]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[ProjectGuid] IN ({guidIn}) AND
	[RecordState] = @OldChildState
;";
			// Work orders and their attachments, then the attachments tied directly to the
			// project.
			sql += $@"
UPDATE [D_WorkOrder]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[ProjectGuid] IN ({guidIn}) AND [RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_Attachment]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[WorkOrderGuid] IN (SELECT [Guid] FROM [D_WorkOrder] WHERE [ProjectGuid] IN ({guidIn})) AND
	[RecordState] = @OldChildState
;";
			sql += $@"
UPDATE [D_Attachment]
SET [LastChange] = @LastChange, [RecordState] = @NewChildState
WHERE
	[ProjectGuid] IN ({guidIn}) AND
	[RecordState] = @OldChildState
;";
			await RunQueryAsync(sql,
				new SQLiteParameter("Inspector", Configuration.UsernameHandler()),
				new SQLiteParameter("LastChange", DateTime.Now),
				new SQLiteParameter("NewState", newState),
				new SQLiteParameter("NewChildState", newChildState),
				new SQLiteParameter("OldState", oldState),
				new SQLiteParameter("OldChildState", oldChildState)
			);
		}

		/// <summary>
		/// Writes one history row of the given EntityState for each item of the project that an
		/// import touched. A row counts as touched when the item itself, or any of its UDF data,
		/// pathogens, group species or works, has a LastChange exactly equal to lastChange, so the
		/// import must stamp every row it writes with this same value. The history Date is that
		/// timestamp too, and no property columns are filled.
		/// </summary>
		public override async Task SetImportHistory(Guid projectGuid, DateTime lastChange, Models.EntityState state)
		{
			var sql = $@"
INSERT INTO [D_InventoryItemHistory]
	([Guid]
	,[Date]
	,[Author]
	,[InventoryItemGuid]
	,[EntityType]
	,[EntityState])
SELECT 
	{Guid()}, 
	@LastChange,
	@Author,
	[Guid],
	[Type],
	{(int)state}
FROM [D_InventoryItem] i
WHERE [ProjectGuid] = @ProjectGuid AND
	([LastChange] = @LastChange OR
		 EXISTS(SELECT [Guid] FROM [D_UdfData] u WHERE i.[Guid]=u.[InventoryItemGuid] AND u.[LastChange] = @LastChange) OR
		 EXISTS(SELECT [Guid] FROM [D_TreePathogen] p WHERE i.[Guid]=p.[InventoryItemGuid] AND p.[LastChange] = @LastChange) OR 
		 EXISTS(SELECT [Guid] FROM [D_InventoryItemGroupSpecies] gs WHERE i.[Guid]=gs.[InventoryItemGuid] AND gs.[LastChange] = @LastChange) OR
		 EXISTS(SELECT [Guid] FROM [D_Work] w WHERE i.[Guid]=w.[InventoryItemGuid] AND w.[LastChange] = @LastChange)
	)
;
";
			await RunQueryAsync(sql,
				new SQLiteParameter("ProjectGuid", projectGuid),
				new SQLiteParameter("Author", Configuration.UsernameHandler()),
				new SQLiteParameter("LastChange", lastChange)
			);
		}

		/// <summary>
		/// Bulk inserts or upserts rows into targetTable, executing one prepared command per item
		/// inside a single transaction. Each mapping key is a column name, and its function reads
		/// that column's value from an item; the parameters are named after the columns. data is
		/// enumerated twice, once by Count and once in the loop, so it must yield the same items
		/// both times. An exception before Commit leaves the transaction uncommitted, and disposing
		/// it rolls the whole import back.
		/// </summary>
		public override async Task InsertData<T>(IEnumerable<T> data, string targetTable, Dictionary<string, (Func<T, object>, Type)> mapping, bool upsert = false, string upsertCondition = null, IProgress<int> progress = null)
		{
			var count = data.Count();
			if (count == 0)
				return;
			// The command is created on the repository context's connection and bound to its
			// transaction, so all executions share one connection and one commit.
			using (var repo = _database.GetRepository())
			using (var transaction = repo.Context.Database.BeginTransaction())
			using (var command = repo.Context.Database.Connection.CreateCommand())
			{
				command.Transaction = transaction.UnderlyingTransaction;
				var columns = new List<string>(mapping.Keys);
				foreach (var column in columns)
				{
					var parameter = command.CreateParameter();
					parameter.ParameterName = column;
					command.Parameters.Add(parameter);
				}
				// Example: columns Guid and Name into table T give INSERT INTO "T" ("Guid","Name")
				// VALUES (@Guid,@Name).
				command.CommandText = "INSERT INTO \"" + targetTable + "\" (" + string.Join(",", columns.Select(x => "\"" + x + "\"")) + ") VALUES (" + string.Join(",", columns.Select(x => "@" + x)) + ")";
				// An upsert needs a unique constraint on Guid for ON CONFLICT to apply. Without a
				// custom condition, the update runs only when some column other than LastChange
				// differs. IS NOT treats two NULLs as equal, so NULL against NULL counts as
				// unchanged. Re-importing unchanged data therefore leaves LastChange as it was.
				if (upsert)
				{
					if (string.IsNullOrEmpty(upsertCondition))
						command.CommandText += " ON CONFLICT(\"Guid\") DO UPDATE SET " + string.Join(",", columns.Select(x => "\"" + x + "\"=\"excluded\".\"" + x + "\"")) +
							" WHERE " + string.Join(" OR ", columns.Except(new List<string> { "LastChange" }).Select(x => "\"" + targetTable + "\".\"" + x + "\" is not excluded.\"" + x + "\""));
					else
						command.CommandText += " ON CONFLICT(\"Guid\") DO UPDATE SET " + string.Join(",", columns.Select(x => "\"" + x + "\"=\"excluded\".\"" + x + "\"")) +
							" WHERE " + upsertCondition;
				}
				// Prepared once; only the parameter values change per item.
				command.Prepare();
				// Progress reaches 98 in steps during the loop and 100 after the commit.
				// reportAmount is the number of items per step, at most 200, and the integer
				// division count / reportAmount gives the number of steps. Example: 1000 items
				// give 5 steps of 19.6, reported as 20, 40, 59, 79 and 98 after items 200 to 1000.
				// For fewer than 200 items reportAmount equals count, so one step of 98 is
				// reported after the last item. count is at least 1 here, so both divisions are
				// defined.
				var reportAmount = Math.Min(200, count);
				var progressIncrement = 98m / (count / reportAmount);
				var currentProgress = 0m;
				var lastReportedProgress = 0;
				var i = 0;
				foreach (var item in data)
				{
					if (progress != null)
					{
						i++;
						if (i % reportAmount == 0)
						{
							currentProgress += progressIncrement;
							var newProgress = (int)Math.Ceiling(currentProgress);
							if (lastReportedProgress != newProgress)
							{
								progress.Report(newProgress);
								lastReportedProgress = newProgress;
							}
						}
					}
					// All parameter values are overwritten for each item before it executes.
					foreach (var column in columns)
						command.Parameters[column].Value = mapping[column].Item1(item);
					await command.ExecuteNonQueryAsync();
				}
				// 98 is reported before the commit and 100 after it, so the last step stands for
				// the commit itself.
				progress?.Report(98);
				transaction.Commit();
				progress?.Report(100);
			}
		}

		/// <summary>
		/// Applies single-column updates, each given as (table, column, value, conditions), inside
		/// one transaction on one reused command. All updated rows get the same LastChange, taken
		/// once before the loop. CreateCondition turns the conditions into a WHERE clause; when it
		/// yields an empty string, the UPDATE has no WHERE and changes every row of the table.
		/// Progress follows the same stepping as InsertData.
		/// </summary>
		public override async Task UpdateData(List<(string, string, object, List<(string, object)>)> updates, IProgress<int> progress = null)
		{
			var count = updates.Count;
			if (count == 0)
				return;
			using (var repo = _database.GetRepository())
			using (var transaction = repo.Context.Database.BeginTransaction())
			using (var command = repo.Context.Database.Connection.CreateCommand())
			{
				command.Transaction = transaction.UnderlyingTransaction;
				// Both parameters are created once; only @Value changes per update while the
				// command text is rebuilt.
				command.Parameters.Add(new SQLiteParameter("LastChange", DateTime.Now));
				command.Parameters.Add(new SQLiteParameter("Value"));
				var reportAmount = Math.Min(200, count);
				var progressIncrement = 98m / (count / reportAmount);
				var currentProgress = 0m;
				var lastReportedProgress = 0;
				var i = 0;
				foreach (var (table, column, value, conditions) in updates)
				{
					if (progress != null)
					{
						i++;
						if (i % reportAmount == 0)
						{
							currentProgress += progressIncrement;
							var newProgress = (int)Math.Ceiling(currentProgress);
							if (lastReportedProgress != newProgress)
							{
								progress.Report(newProgress);
								lastReportedProgress = newProgress;
							}
						}
					}
					var condition = CreateCondition(conditions, false);
					command.Parameters["Value"].Value = value;
					// Example: ("D_Work", "Cost", 50, conditions) yields UPDATE "D_Work" SET
					// "LastChange" = @LastChange, "Cost" = @Value, followed by WHERE and the
					// generated condition.
					command.CommandText = "UPDATE \"" + table + "\" " + Environment.NewLine +
						"SET \"LastChange\" = @LastChange," + Environment.NewLine +
						"\"" + column + "\" = @Value" + (string.IsNullOrEmpty(condition) ? "" : " WHERE " + condition);
					await command.ExecuteNonQueryAsync();
				}
				progress?.Report(98);
				transaction.Commit();
				progress?.Report(100);
			}
		}

		/// <summary>
		/// Permanently removes items with all dependent rows and history, then deletes their
		/// externally stored attachment files. The table map lists children before parents, and
		/// GenerateDelete emits one DELETE per entry in enumeration order, so dependents go first.
		/// Attachments are matched both directly and through the items' works, so the D_Attachment
		/// entry must be deleted before D_Work.
		/// </summary>
		public override async Task InventoryItemDeleteForever(Project project, List<Guid> inventoryItemGuids)
		{
			if (inventoryItemGuids.Count == 0)
				return;
			var guidIn = CreateIn(inventoryItemGuids);
			var tables = new Dictionary<string, string>
			{
				{ "D_InventoryItemNote", "[InventoryItemGuid] IN (" + guidIn + ")" },
				{ "D_UdfData", "[InventoryItemGuid] IN (" + guidIn + ")" },
				{ "D_Attachment", "[InventoryItemGuid] IN (" + guidIn + ") OR " + Environment.NewLine +
					"[WorkGuid] IN (SELECT [Guid] FROM [D_Work] WHERE [InventoryItemGuid] IN (" + guidIn + "))" },
				{ "D_Work", "[InventoryItemGuid] IN (" + guidIn + ")" },
				{ "D_TreePathogen", "[InventoryItemGuid] IN (" + guidIn + ")" },
				{ "D_InventoryItemGroupSpecies", "[InventoryItemGuid] IN (" + guidIn + ")" },
				{ "D_InventoryItemHistory", "[InventoryItemGuid] IN (" + guidIn + ")" },
				{ "D_InventoryItem", "[Guid] IN (" + guidIn + ")" }
			};
			var query = GenerateDelete(tables);
			var attachments = new List<string>();
			// File names are read before the batch runs, because the batch deletes the rows that
			// hold them. The DELETE's own condition is reused, so exactly the deleted attachments
			// are collected. With internal storage nothing is read and the list stays empty.
			if (_database.Multimedia.StorageType == MultimediaStorage.StorageTypes.External)
			{
				var sql = "SELECT DISTINCT \"DiskStorageFileName\" FROM \"D_Attachment\" WHERE " + tables["D_Attachment"];
				foreach (DataRow row in (await QueryDataAsync(sql, Array.Empty<object>())).Rows)
					attachments.Add(row[0] as string);
			}
			// Files are removed only after the database delete completes; if the batch throws,
			// DeleteExternalData is not reached.
			await RunQueryAsync(query);
			_database.Multimedia.DeleteExternalData(project, attachments);
		}

		/// <summary>
		/// Permanently removes levels, every level below them regardless of state, and all items
		/// and dependents on those levels, then their external attachment files. Tmp_Levels is
		/// built by the same recursive walk as in LevelChangeState, but without a state condition.
		/// </summary>
		public override async Task LevelDeleteForever(Project project, List<Guid> levelGuids)
		{
			if (levelGuids.Count == 0)
				return;
			var guidIn = CreateIn(levelGuids);
			var query = $@"
DROP TABLE IF EXISTS [Tmp_Levels]
;

CREATE TEMPORARY TABLE [Tmp_Levels] (
 [Guid] TEXT PRIMARY KEY
)
;

WITH RECURSIVE
  levels AS (
     SELECT [Guid] FROM [D_Level] WHERE [Guid] IN ({guidIn})
     UNION ALL
     SELECT [D_Level].[Guid] FROM [D_Level], levels
     WHERE [D_Level].[ParentGuid]=levels.[Guid]
  )
  INSERT INTO [Tmp_Levels] SELECT DISTINCT [Guid] FROM levels 
  ;
";
			var tables = new Dictionary<string, string>
			{
				{ "D_InventoryItemNote", "[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels]))" },
				{ "D_UdfData", "[LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels]) OR " + Environment.NewLine +
					"[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels]))" },
				{ "D_Attachment", "[LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels]) OR " + Environment.NewLine +
					"[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels])) OR " + Environment.NewLine +
					"[WorkGuid] IN (SELECT [Guid] FROM [D_Work] WHERE [InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels])))" },
				{ "D_Work", "[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels]))" },
				{ "D_TreePathogen", "[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels]))" },
				{ "D_InventoryItemGroupSpecies", "[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels]))" },
				{ "D_InventoryItemHistory", "[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels]))" },
				{ "D_InventoryItem", "[Guid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [LevelGuid] IN (SELECT [Guid] FROM [Tmp_Levels]))" },
				{ "D_Level", "[Guid] IN (SELECT [Guid] FROM [Tmp_Levels])" }
			};
			var attachments = new List<string>();
			// The file-name query runs on a different context from the delete batch, and a
			// temporary table exists only on the connection that created it. So the Tmp_Levels
			// setup is prefixed to this SELECT as well, and the delete batch builds it again.
			if (_database.Multimedia.StorageType == MultimediaStorage.StorageTypes.External)
			{
				var sql = query + "SELECT DISTINCT \"DiskStorageFileName\" FROM \"D_Attachment\" WHERE " + tables["D_Attachment"] + ";";
				foreach (DataRow row in (await QueryDataAsync(sql, Array.Empty<object>())).Rows)
					attachments.Add(row[0] as string);
			}
			// The DELETE statements follow the Tmp_Levels setup in the same batch. D_InventoryItem
			// comes after every table whose condition selects through it, and D_Level comes last.
			query += GenerateDelete(tables);
			query += @"
DROP TABLE [Tmp_Levels]
;
";
			await RunQueryAsync(query);
			_database.Multimedia.DeleteExternalData(project, attachments);
		}

		/// <summary>
		/// Permanently removes whole projects: items and their dependents, work orders, levels,
		/// level and UDF settings, the project-scoped entries of the I_ and L_ tables, and finally
		/// the project row. Tables whose conditions select through D_InventoryItem, D_Level,
		/// D_LevelSettings, D_UdfSettings or D_WorkOrder come before those tables, so the
		/// subqueries still find their rows. External files are removed per project after the
		/// batch, using the project-level DeleteExternalData rather than a list of file names.
		/// </summary>
		public override async Task ProjectDeleteForever(List<Project> projects)
		{
			if (projects.Count == 0)
				return;
			var guidIn = CreateIn(projects.Select(x => x.Guid));
			var tables = new Dictionary<string, string>
			{
				{ "D_InventoryItemNote", "[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN (" + guidIn + "))" },
				{ "D_UdfData", "[LevelGuid] IN (SELECT [Guid] FROM [D_Level] WHERE [LevelSettingsGuid] IN (SELECT [Guid] FROM [D_LevelSettings] WHERE [ProjectSettingsGuid] IN (" + guidIn + "))) OR " + Environment.NewLine +
					"[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN (" + guidIn + "))" },
				{ "D_Attachment", "[LevelGuid] IN (SELECT [Guid] FROM [D_Level] WHERE [LevelSettingsGuid] IN (SELECT [Guid] FROM [D_LevelSettings] WHERE [ProjectSettingsGuid] IN (" + guidIn + "))) OR" + Environment.NewLine +
					"[WorkGuid] IN (SELECT [Guid] FROM [D_Work] WHERE [InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN (" + guidIn + "))) OR " + Environment.NewLine +
					"[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN (" + guidIn + ")) OR " + Environment.NewLine +
					"[WorkOrderGuid] IN (SELECT [Guid] FROM [D_WorkOrder] WHERE [ProjectGuid] IN (" + guidIn + ")) OR " + Environment.NewLine +
					"[ProjectGuid] IN (" + guidIn + ")" },
				{ "D_Work", "[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN (" + guidIn + "))" },
				{ "D_TreePathogen", "[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN (" + guidIn + "))" },
				{ "D_InventoryItemGroupSpecies", "[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN (" + guidIn + "))" },
				{ "D_InventoryItemHistory", "[InventoryItemGuid] IN (SELECT [Guid] FROM [D_InventoryItem] WHERE [ProjectGuid] IN (" + guidIn + "))" },
				{ "D_InventoryItem", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "D_WorkOrder", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "D_Level", "[LevelSettingsGuid] IN (SELECT [Guid] FROM [D_LevelSettings] WHERE [ProjectSettingsGuid] IN (" + guidIn + "))" },
				{ "D_UdfOption", "[UdfSettingsGuid] IN (" + Environment.NewLine +
					"SELECT [Guid] FROM [D_UdfSettings] " + Environment.NewLine +
					"WHERE [LevelSettingsGuid] IN (" + Environment.NewLine +
					"SELECT [Guid] FROM [D_LevelSettings] " + Environment.NewLine +
					"WHERE [ProjectSettingsGuid] IN (" + guidIn + ")" + Environment.NewLine +
					")" + Environment.NewLine +
					") OR" + Environment.NewLine +
					"[UdfSettingsGuid] IN (" + Environment.NewLine +
					"SELECT [Guid] FROM [D_UdfSettings] " + Environment.NewLine +
					"WHERE [ProjectSettingsGuid] IN (" + guidIn + ")" + Environment.NewLine +
					")" },
				{ "D_UdfSettings", "[LevelSettingsGuid] IN (SELECT [Guid] FROM [D_LevelSettings] WHERE [ProjectSettingsGuid] IN (" + guidIn + ")) OR " + Environment.NewLine +
					"[ProjectSettingsGuid] IN (" + guidIn + ")" },
				{ "D_LevelSettings", "[ProjectSettingsGuid] IN (" + guidIn + ")" },
				{ "I_BrinonorService", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "I_Chart", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "I_Query", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "D_ProjectSettings", "[Guid] IN (" + guidIn + ")" },
				{ "L_AbioticDamage", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Access", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_AgeClass", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_AmenityValue", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Bark", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_BioticDamage", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Branches", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_BudQuantity", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Codominants", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_CodominantsDescription", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Compaction", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Contractor", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_CrownLevel", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_CrownSector", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_CrownShape", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_DamageDegree", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Deadwood", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Defoliation", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_EcoValue", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Execution", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_GroupType", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Habitat", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_HabitatValue", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_HealthHazard", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_HistoricalValue", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_InspectionCycle", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Location", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Longevity", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Neighborhood", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Owner", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Pathogen", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_PathogenDirection", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_PathogenImpact", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_PathogenLocation", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_PathogenType", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_PlantSpecies", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Priority", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_ProtectionStatus", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_ReducedStability", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_RootSystem", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_SafetyExpectation", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_ShootGrowth", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_ShootLength", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_ShootPattern", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_ShrubDamage", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_ShrubHeightClass", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_ShrubType", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_StemFlux", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_StemGrowth", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_StemSprecles", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_SurfaceSealing", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Technology", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_ToolAdvice", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_TotalResult", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_TrafficFrequency", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_TreeAssociate", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_TreeSite", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Vigor", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_Vitality", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "L_WorkLimitations", "[ProjectGuid] IN (" + guidIn + ")" },
				{ "D_Project", "[Guid] IN (" + guidIn + ")" }
			};
			var query = GenerateDelete(tables);
			await RunQueryAsync(query);
			foreach (var project in projects)
				_database.Multimedia.DeleteExternalData(project);
		}

		/// <summary>
		/// Rebuilds the database file to reclaim space. DoNotEnsureTransaction is required because
		/// SQLite refuses VACUUM inside a transaction, and Entity Framework would otherwise wrap
		/// the command in one.
		/// </summary>
		public override async Task Vacuum()
		{
			using (var context = _database.GetContext())
				await context.Database.ExecuteSqlCommandAsync(TransactionalBehavior.DoNotEnsureTransaction, "VACUUM;");
		}

		/// <summary>
		/// Builds a DataSet with one table of item columns plus one table per requested child table
		/// (works, pathogens, group species, attachments), linked by DataRelations from item Guid
		/// to InventoryItemGuid. The item set is the SQL of inventoryItemQuery, optionally
		/// intersected with queryFilter's SQL. Every SELECT filters by that item set as an IN
		/// subquery, so one parameter list serves the whole multi-statement batch.
		/// </summary>
		public override async Task<DataSet> GetInventoryItemTableData(IQueryable<Guid> inventoryItemQuery, IQueryable<Guid> workQuery, (string query, List<(string param, dynamic value)> parameters)? queryFilter, IList<(string table, string column, string alias)> columns, bool recordStateFilterEnabled = true)
		{
			// GetQuery turns each LINQ query into SQL text plus parameters; a null workQuery
			// yields null text, so the works are not narrowed further.
			var (inventoryItemIds, parameters) = GetQuery(inventoryItemQuery, recordStateFilterEnabled);
			var (workIds, workParameters) = GetQuery(workQuery, recordStateFilterEnabled, "Work_");
			if (workParameters != null)
				parameters.AddRange(workParameters);
			// queryFilter's SQL must select a single Guid column so INTERSECT can combine it with
			// the item query; its named parameters join the shared list.
			if (queryFilter.HasValue)
			{
				inventoryItemIds += " INTERSECT " + queryFilter.Value.Item1;
				if (queryFilter.Value.Item2 != null)
				{
					foreach (var (name, value) in queryFilter.Value.Item2)
						parameters.Add(new SQLiteParameter(name, value));
				}
			}
			// The key columns are appended to the caller's list when absent, because the relations
			// below need D_InventoryItem.Guid and an InventoryItemGuid column in each child table.
			// Their header equals the column name, so the DataTable columns can be found by that
			// name.
			if (columns.Any(x => x.table == "D_InventoryItem"))
			{
				if (!columns.Any(x => x.table == "D_InventoryItem" && x.column == "Guid"))
					columns.Add(("D_InventoryItem", "Guid", "Guid"));
			}
			foreach (var childTable in new[] { "D_Work", "D_TreePathogen", "D_InventoryItemGroupSpecies", "D_Attachment" })
			{
				if (columns.Any(x => x.table == childTable) && !columns.Any(x => x.table == childTable && x.column == "InventoryItemGuid"))
					columns.Add((childTable, "InventoryItemGuid", "InventoryItemGuid"));
			}
			var sSelect = new List<string>();
			var sJoin = new List<string>();
			var sWork = new List<string>();
			var sPathogen = new List<string>();
			var sGroupSpecies = new List<string>();
			var sAttachment = new List<string>();
			// Each column is routed by its table. Item columns go straight into the main SELECT,
			// UDF and level columns become subqueries or joins within it, and child-table columns
			// go into separate SELECTs.
			foreach ((string table, string column, string header) in columns)
			{
				if (table == "D_InventoryItem")
					sSelect.Add("\"" + table + "\".\"" + column + "\" AS \"" + header + "\"");
				else if (table == "D_UdfData")
				{
					// For UDF columns, column is split with Head and Tail at '_' into the UdfData
					// column to read and the UDF settings Guid. The correlated subquery returns
					// that item's value, restricted to the filtered record state when
					// recordStateFilterEnabled is set.
					var udfValue = column.Head("_");
					var udfSettingsGuid = column.Tail("_");
					sSelect.Add("(SELECT \"" + udfValue + "\" FROM \"D_UdfData\" WHERE \"InventoryItemGuid\"=\"D_InventoryItem\".\"Guid\" AND \"UdfSettingsGuid\"='" + udfSettingsGuid + "'" + (recordStateFilterEnabled ? " AND \"RecordState\" = @DynamicFilterParam_000001" : "") + ") AS \"" + header + "\"");
				}
				else if (table == "D_Level")
				{
					var levelProperty = column.Head("_");
					var levelSettingsGuid = column.Tail("_");

					// The join alias is derived from the level settings Guid, so all columns from
					// the same level settings share one LEFT JOIN to V_LevelLeaf. The duplicate
					// join strings are removed with Distinct when the SQL is assembled.
					var lvlAlias = "Level" + levelSettingsGuid;
					sSelect.Add("\"" + lvlAlias + "\".\"" + levelProperty + "\" AS \"" + header + "\"");
					sJoin.Add("LEFT JOIN \"V_LevelLeaf\" AS \"" + lvlAlias + "\" ON (\"" + lvlAlias + "\".\"LeafGuid\"  = \"D_InventoryItem\".\"LevelGuid\" ) AND (\"" + lvlAlias + "\".\"LevelSettingsGuid\"  = '" + levelSettingsGuid + "')");
				}
				else if (table == "D_Work")
					sWork.Add("\"" + table + "\".\"" + column + "\" AS \"" + header + "\"");
				else if (table == "D_TreePathogen")
					sPathogen.Add("\"" + table + "\".\"" + column + "\" AS \"" + header + "\"");
				else if (table == "D_InventoryItemGroupSpecies")
					sGroupSpecies.Add("\"" + table + "\".\"" + column + "\" AS \"" + header + "\"");
				else if (table == "D_Attachment")
					sAttachment.Add("\"" + table + "\".\"" + column + "\" AS \"" + header + "\"");
			}
			// Result tables are named by position, so this list must follow the order in which the
			// SELECTs are appended, with the item table first.
			var tables = new List<string> { "D_InventoryItem" };
			var sql = "SELECT " + string.Join(",", sSelect) + Environment.NewLine +
					"FROM \"D_InventoryItem\" " + (sJoin.Count > 0 ? Environment.NewLine + string.Join(Environment.NewLine, sJoin.Distinct()) : "") + Environment.NewLine +
					"WHERE \"D_InventoryItem\".\"Guid\" IN (" + inventoryItemIds + ")" + Environment.NewLine + ";";
			// Child SELECTs use the same item subquery as the main SELECT, so every child row has
			// its parent in the item table when the relations are created below.
			if (sWork.Count > 0)
			{
				sql += "SELECT " + string.Join(",", sWork) + Environment.NewLine +
					"FROM \"D_Work\"" + Environment.NewLine +
					"WHERE \"D_Work\".\"InventoryItemGuid\" IN (" + inventoryItemIds + ") " + (workIds != null ? "AND \"D_Work\".\"Guid\" IN(" + workIds + ")" : "") + (recordStateFilterEnabled ? " AND \"D_Work\".\"RecordState\" = @DynamicFilterParam_000001" : "") + Environment.NewLine + ";";
				tables.Add("D_Work");
			}
			if (sPathogen.Count > 0)
			{
				sql += "SELECT " + string.Join(",", sPathogen) + Environment.NewLine +
					"FROM \"D_TreePathogen\"" + Environment.NewLine +
					"WHERE \"D_TreePathogen\".\"InventoryItemGuid\" IN (" + inventoryItemIds + ")" + (recordStateFilterEnabled ? " AND \"D_TreePathogen\".\"RecordState\" = @DynamicFilterParam_000001" : "") + Environment.NewLine + ";";
				tables.Add("D_TreePathogen");
			}
			if (sGroupSpecies.Count > 0)
			{
				sql += "SELECT " + string.Join(",", sGroupSpecies) + Environment.NewLine +
					"FROM \"D_InventoryItemGroupSpecies\"" + Environment.NewLine +
					"WHERE \"D_InventoryItemGroupSpecies\".\"InventoryItemGuid\" IN (" + inventoryItemIds + ")" + (recordStateFilterEnabled ? " AND \"D_InventoryItemGroupSpecies\".\"RecordState\" = @DynamicFilterParam_000001" : "") + Environment.NewLine + ";";
				tables.Add("D_InventoryItemGroupSpecies");
			}
			if (sAttachment.Count > 0)
			{
				sql += "SELECT " + string.Join(",", sAttachment) + Environment.NewLine +
					"FROM \"D_Attachment\"" + Environment.NewLine +
					"WHERE \"D_Attachment\".\"InventoryItemGuid\" IN (" + inventoryItemIds + ")" + (recordStateFilterEnabled ? " AND \"D_Attachment\".\"RecordState\" = @DynamicFilterParam_000001" : "") + Environment.NewLine + ";";
				tables.Add("D_Attachment");
			}
			// This overload loads each result set into a table named from the list, in order.
			var ds = await QueryDataAsync(sql, tables, parameters.ToArray());
			// Relations are added only for the child tables that were queried.
			if (ds.Tables.Contains("D_Work"))
				ds.Relations.Add("Work", ds.Tables["D_InventoryItem"].Columns["Guid"], ds.Tables["D_Work"].Columns["InventoryItemGuid"]);
			if (ds.Tables.Contains("D_TreePathogen"))
				ds.Relations.Add("Pathogen", ds.Tables["D_InventoryItem"].Columns["Guid"], ds.Tables["D_TreePathogen"].Columns["InventoryItemGuid"]);
			if (ds.Tables.Contains("D_InventoryItemGroupSpecies"))
				ds.Relations.Add("GroupPlantSpecies", ds.Tables["D_InventoryItem"].Columns["Guid"], ds.Tables["D_InventoryItemGroupSpecies"].Columns["InventoryItemGuid"]);
			if (ds.Tables.Contains("D_Attachment"))
				ds.Relations.Add("Attachment", ds.Tables["D_InventoryItem"].Columns["Guid"], ds.Tables["D_Attachment"].Columns["InventoryItemGuid"]);

			return ds;
		}
		
		/// <summary>
		/// Returns the sorted, distinct, non-null values of one field for lookup lists. itemId is
		/// split with Head and Tail at '.' into a table part and a column part. Udf with a UDF
		/// settings Guid lists UDF values and is never restricted to a project. A table part
		/// starting with Level lists names of intact levels at the depth given by the rest, so
		/// Level2 gives depth 2. Otherwise it lists the named column of the named table for intact
		/// rows.
		/// </summary>
		public override async Task<List<string>> GetDatabaseItemLookupData(string itemId, Guid? projectGuid)
		{
			var projectFilter = true;
			string sql;
			var table = itemId.Head(".");
			var column = itemId.Tail(".");
			string filterColumn = null;
			var parameters = new List<SQLiteParameter>();
			if (table == "Udf")
			{
				projectFilter = false;
				var udfGuid = column;
				table = "D_UdfData";
				column = "Value";
				sql = $"SELECT DISTINCT \"{column}\" FROM \"D_UdfData\" WHERE \"RecordState\" = {(int)RecordStates.Active} AND \"UdfSettingsGuid\" = @UdfSettingsGuid";
				parameters.Add(new SQLiteParameter("UdfSettingsGuid", udfGuid));
			}
			else if (table.StartsWith("Level"))
			{
				var depth = table.Replace("Level", "");
				table = "D_Level";
				filterColumn = "D_LevelSettings";
				column = "Name";
				// The join also requires the level and its settings to share a record state.
				sql = $"SELECT DISTINCT \"D_Level\".\"{column}\" FROM \"D_Level\" INNER JOIN \"D_LevelSettings\" ON \"D_Level\".\"LevelSettingsGuid\" = \"D_LevelSettings\".\"Guid\" AND \"D_Level\".\"RecordState\" = \"D_LevelSettings\".\"RecordState\" WHERE \"D_Level\".\"RecordState\" = {(int)RecordStates.Active} AND \"D_LevelSettings\".\"Depth\" = @Depth";
				parameters.Add(new SQLiteParameter("Depth", depth));
			}
			else
			{
				sql = $"SELECT DISTINCT \"{column}\" FROM \"{table}\" WHERE \"RecordState\" = {(int)RecordStates.Active}";
				filterColumn = table;
			}
			// The project restriction comes from GetProjectCondition for the table, or for
			// D_LevelSettings with levels. When it returns an empty condition the list is not
			// restricted. The Guid is appended as a quoted literal.
			if (projectFilter && projectGuid != null)
			{
				var condition = _database.GetProjectCondition(filterColumn);
				if (!string.IsNullOrEmpty(condition))
					sql += " AND " + condition + " = '" + projectGuid + "'";
			}
			// Sorting uses the resolved table and column, for example "D_Level"."Name" for level
			// lookups.
			sql += $" ORDER BY \"{table}\".\"{column}\"";
			var ret = new List<string>();
			using (var result = await QueryDataAsync(sql, parameters.ToArray()))
			{
				foreach (DataRow row in result.Rows)
				{
					var res = row[0];
					// NULLs are dropped rather than returned as empty entries; other values are
					// converted with Convert<string>.
					if (res != DBNull.Value)
						ret.Add(res.Convert<string>());
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Returns the distinct non-null values of one column as raw objects, in whatever order
		/// SQLite produces. When CreateCondition yields an empty condition, the whole table is
		/// read.
		/// </summary>
		public override async Task<List<object>> GetUniqueData(string table, string column, List<(string, object)> conditions)
		{
			var condition = CreateCondition(conditions, false);
			var sql = $"SELECT DISTINCT \"{column}\" FROM \"{table}\"" + (string.IsNullOrEmpty(condition) ? "" : " WHERE " + condition);
			var ret = new List<object>();
			using (var result = await QueryDataAsync(sql, Array.Empty<object>()))
			{
				for (var i = 0; i < result.Rows.Count; i++)
				{
					var res = result.Rows[i][0];
					if (res != DBNull.Value)
						ret.Add(res);
				}
			}
			return ret;
		}

		/// <summary>
		/// Adapts name/value pairs to SQLiteParameter objects. The SQLiteParameter array converts
		/// to object[] by array covariance, so the reader overload receives it as its params array
		/// rather than as a single element.
		/// </summary>
		public override async Task<DataTable> QueryDataAsync(string sql, List<(string, object)> parameters = null)
		{
			var sqlParameters = new List<SQLiteParameter>();
			if (parameters != null)
			{
				foreach (var (name, value) in parameters)
					sqlParameters.Add(new SQLiteParameter(name, value));
			}
			return await QueryDataAsync(sql, sqlParameters.ToArray());
		}

		/// <summary>
		/// Cancels the reader query currently registered, if any. Any exception thrown by Cancel is
		/// ignored, so this method never throws to its caller.
		/// </summary>
		public override void CancelQuery()
		{
			try
			{
				_runningCommand?.Cancel();
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Returns one flat table for chart series, with item columns plus UDF, level, work,
		/// pathogen and group-species columns. Child tables are LEFT JOINed into the single SELECT,
		/// so an item with three matching works yields three rows, and an item with none yields one
		/// row with NULL work columns. The UDF subquery and the child joins always include the
		/// DynamicFilterParam_000001 record-state condition, whatever recordStateFilterEnabled
		/// says.
		/// </summary>
		public override async Task<DataTable> GetChartSeriesData(IQueryable<Guid> inventoryItemQuery, IQueryable<Guid> workQuery, (string query, List<(string param, dynamic value)> parameters)? queryFilter, IList<(string table, string column, string alias)> columns, bool recordStateFilterEnabled = true)
		{
			var (inventoryItemIds, parameters) = GetQuery(inventoryItemQuery, recordStateFilterEnabled);
			var (workIds, workParameters) = GetQuery(workQuery, recordStateFilterEnabled, "Work_");
			if (workParameters != null)
				parameters.AddRange(workParameters);
			if (queryFilter.HasValue)
			{
				inventoryItemIds += " INTERSECT " + queryFilter.Value.Item1;
				if (queryFilter.Value.Item2 != null)
				{
					foreach (var (name, value) in queryFilter.Value.Item2)
						parameters.Add(new SQLiteParameter(name, value));
				}
			}
			var sSelect = new List<string>();
			var sJoin = new List<string>();
			foreach ((string table, string column, string header) in columns)
			{
				if (table == "D_InventoryItem")
					sSelect.Add("\"" + table + "\".\"" + column + "\" AS \"" + header + "\"");
				else if (table == "D_UdfData")
				{
					var udfValue = column.Head("_");
					var udfSettingsGuid = column.Tail("_");
					sSelect.Add("(SELECT \"" + udfValue + "\" FROM \"D_UdfData\" WHERE \"InventoryItemGuid\"=\"D_InventoryItem\".\"Guid\" AND \"UdfSettingsGuid\"='" + udfSettingsGuid + "' AND \"RecordState\"=@DynamicFilterParam_000001) AS \"" + header + "\"");
				}
				else if (table == "D_Level")
				{
					var levelProperty = column.Head("_");
					var levelSettingsGuid = column.Tail("_");

					var lvlAlias = "Level" + levelSettingsGuid;
					sSelect.Add("\"" + lvlAlias + "\".\"" + levelProperty + "\" AS \"" + header + "\"");
					sJoin.Add("LEFT JOIN \"V_LevelLeaf\" AS \"" + lvlAlias + "\" ON (\"" + lvlAlias + "\".\"LeafGuid\"  = \"D_InventoryItem\".\"LevelGuid\" ) AND (\"" + lvlAlias + "\".\"LevelSettingsGuid\"  = '" + levelSettingsGuid + "')");
				}
				else if (table == "D_Work")
				{
					sSelect.Add("\"" + table + "\".\"" + column + "\" AS \"" + header + "\"");
					// Every D_Work column adds the same join text, and the Distinct during
					// assembly keeps one copy, so several work columns come from one join rather
					// than multiplying rows.
					sJoin.Add("LEFT JOIN \"D_Work\" ON (\"D_Work\".\"InventoryItemGuid\" = \"D_InventoryItem\".\"Guid\" " + (workIds == null ? "" : "AND \"D_Work\".\"Guid\" IN(" + workIds + ")") + " AND \"D_Work\".\"RecordState\" = @DynamicFilterParam_000001)");
				}
				else if (table == "D_TreePathogen")
				{
					sSelect.Add("\"" + table + "\".\"" + column + "\" AS \"" + header + "\"");
					sJoin.Add("LEFT JOIN \"D_TreePathogen\" ON (\"D_TreePathogen\".\"InventoryItemGuid\" = \"D_InventoryItem\".\"Guid\" AND \"D_TreePathogen\".\"RecordState\" = @DynamicFilterParam_000001)");
				}
				else if (table == "D_InventoryItemGroupSpecies")
				{
					sSelect.Add("\"" + table + "\".\"" + column + "\" AS \"" + header + "\"");
					sJoin.Add("LEFT JOIN \"D_InventoryItemGroupSpecies\" ON (\"D_InventoryItemGroupSpecies\".\"InventoryItemGuid\" = \"D_InventoryItem\".\"Guid\" AND \"D_InventoryItemGroupSpecies\".\"RecordState\" = @DynamicFilterParam_000001)");
				}
			}
			var sql = "SELECT " + string.Join(",", sSelect) + Environment.NewLine +
					"FROM \"D_InventoryItem\" " + (sJoin.Count > 0 ? Environment.NewLine + string.Join(Environment.NewLine, sJoin.Distinct()) : "") + Environment.NewLine +
					"WHERE \"D_InventoryItem\".\"Guid\" IN (" + inventoryItemIds + ")" + Environment.NewLine + ";";
			return await QueryDataAsync(sql, parameters.ToArray());
		}

		/// <summary>
		/// Creates a copy of work for each given item of the listed types; the shared helper
		/// selects the items by their own Guid.
		/// </summary>
		public override async Task<int> TreeWork(List<Guid> inventoryItemGuids, Work work, List<InventoryItemTypes> inventoryItemTypes)
		{
			return await TreeWork("Guid", inventoryItemGuids, work, inventoryItemTypes);
		}

		/// <summary>
		/// Same as TreeWork, but selects all intact items of the listed types whose LevelGuid is in
		/// the list.
		/// </summary>
		public override async Task<int> TreeWorkLevel(List<Guid> levelGuids, Work work, List<InventoryItemTypes> inventoryItemTypes)
		{
			return await TreeWork("LevelGuid", levelGuids, work, inventoryItemTypes);
		}

		/// <summary>
		/// Searches project names, level names and item tags case-insensitively and returns them in
		/// one table of six columns. Columns a match kind does not have are NULL: project rows have
		/// no level or item, and level rows have no item. A contains-search wraps the text in %. An
		/// equals-search still uses LIKE, so any % or _ typed by the user still acts as a wildcard.
		/// Only intact rows of the searched table match.
		/// </summary>
		public override async Task<DataTable> SearchData(string searchText, bool isEqualsSearch)
		{
			var parameters = isEqualsSearch ? searchText : "%" + searchText + "%";
			var sql =
		$@"
SELECT * FROM (
	SELECT ""Guid"" as ""ProjectGuid"", ""Name"" as ""ProjectName"", null as ""LevelGuid"", null as ""LevelName"", null as ""InventoryItemGuid"", null as ""InventoryItemTag""
	FROM ""D_Project""
	WHERE ""RecordState"" = {(int)RecordStates.Active} AND LOWER(""Name"") LIKE LOWER(@SearchText)

	UNION ALL

	SELECT ""D_Project"".""Guid"" as ""ProjectGuid"", ""D_Project"".""Name"" as ""ProjectName"", ""D_Level"".""Guid"" as ""LevelGuid"", ""D_Level"".""Name"" as ""LevelName"",
			 null as ""InventoryItemGuid"", null as ""InventoryItemTag""
	FROM ""D_Level""
	INNER JOIN ""D_LevelSettings"" ON ""D_Level"".""LevelSettingsGuid"" = ""D_LevelSettings"".""Guid""
	INNER JOIN ""D_Project"" ON ""D_LevelSettings"".""ProjectSettingsGuid"" = ""D_Project"".""Guid""
	WHERE ""D_Level"".""RecordState"" = {(int)RecordStates.Active} AND LOWER(""D_Level"".""Name"") LIKE LOWER(@SearchText)

	UNION ALL

	SELECT ""D_Project"".""Guid"" as ""ProjectGuid"", ""D_Project"".""Name"" as ""ProjectName"", ""D_Level"".""Guid"" as ""LevelGuid"", ""D_Level"".""Name"" as ""LevelName"",
			 ""D_InventoryItem"".""Guid"" as ""InventoryItemGuid"", ""D_InventoryItem"".""Tag"" as ""InventoryItemTag""
	FROM ""D_InventoryItem""
	INNER JOIN ""D_Level"" ON ""D_InventoryItem"".""LevelGuid"" = ""D_Level"".""Guid""
	INNER JOIN ""D_Project"" ON ""D_InventoryItem"".""ProjectGuid"" = ""D_Project"".""Guid""
	WHERE ""D_InventoryItem"".""RecordState"" = {(int)RecordStates.Active} AND LOWER(""D_InventoryItem"".""Tag"") LIKE LOWER(@SearchText)
) as t
; ";
			return await QueryDataAsync(sql,
				new SQLiteParameter("SearchText", parameters)
			);
		}
		
		/// <summary>
		/// Suggests the next numeric tag for a new item on a level. It is one past the highest tag
		/// on the level if no intact item of the project already carries that tag, otherwise one
		/// past the highest tag in the whole project. Example: a level maximum of 14 and a project
		/// maximum of 30 give 15 when 15 is free in the project, else 31. Maxima are taken over
		/// tags CAST to INTEGER, and an empty level or project counts as 0, so the first tag is 1.
		/// Returns null when the query yields no value.
		/// </summary>
		public override async Task<string> GetNextTag(Guid projectGuid, Guid levelGuid)
		{
			var sql = $@"
SELECT
	CASE
		WHEN NOT EXISTS(SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""Tag"" = ""MaxLevelTag""+1 AND ""RecordState"" = {(int)RecordStates.Active} AND ""ProjectGuid"" = @ProjectGuid)
		THEN ""MaxLevelTag"" + 1
		ELSE ""MaxProjectTag"" + 1
		END AS ""NextTag""
FROM
(SELECT
	(SELECT COALESCE(MAX(CAST(""Tag"" AS INTEGER)), 0)
	FROM ""D_InventoryItem""
	WHERE ""RecordState"" = + 0 AND ""LevelGuid"" = @LevelGuid) as ""MaxLevelTag"",
	(SELECT COALESCE(MAX(CAST(""Tag"" AS INTEGER)), 0)
	FROM ""D_InventoryItem""
	WHERE ""RecordState"" = + 0 AND ""ProjectGuid"" = @ProjectGuid) as ""MaxProjectTag""
)
; ";
			var dt = await QueryDataAsync(sql,
				new SQLiteParameter("ProjectGuid", projectGuid),
				new SQLiteParameter("LevelGuid", levelGuid)
			);
			return (dt.Rows.Count == 1 && dt.Rows[0][0] != DBNull.Value) ? dt.Rows[0][0].ToString() : null;
		}



		#region Utils



		/// <summary>
		/// Each call uses its own context, so a temporary table must be created, used and dropped
		/// within one batch.
		/// </summary>
		private protected override int RunQuery(string sql, params object[] parameters)
		{
			using (var context = _database.GetContext())			
				return RunQuery(context, sql, parameters);			
		}
		/// <summary>
		/// Async counterpart of RunQuery; the multi-statement batches of the public methods go
		/// through it.
		/// </summary>
		private protected override async Task<int> RunQueryAsync(string sql, params object[] parameters)
		{
			using (var context = _database.GetContext())
				return await RunQueryAsync(context, sql, parameters);
		}
		/// <summary>
		/// Supplies SQLiteParameter instances for the code in QueriesBase.
		/// </summary>
		private protected override object CreateParameter(string name, object value)
		{
			return new SQLiteParameter(name, value);
		}
		/// <summary>
		/// Opens a fresh context for one reader query, whose command is registered for CancelQuery
		/// while it runs.
		/// </summary>
		private protected override async Task<DataTable> QueryDataAsync(string sql, params object[] parameters)
		{
			using (var context = _database.GetContext())
				return await QueryDataAsync(context, sql, parameters);
		}
		/// <summary>
		/// Returns SQL text, not a value: an expression that builds a random, lowercase, hyphenated
		/// Guid in the version-4 layout from randomblob. Because it is evaluated per row, an INSERT
		/// ... SELECT gives every inserted row its own Guid.
		/// </summary>
		private protected override string Guid()
		{
			return "(lower(hex(randomblob(4))) || '-' || lower(hex(randomblob(2))) || '-4' || substr(lower(hex(randomblob(2))),2) || '-' || substr('89ab',abs(random()) % 4 + 1, 1) || substr(lower(hex(randomblob(2))),2) || '-' || lower(hex(randomblob(6))))";
		}

		/// <summary>
		/// Entity Framework runs the command inside a transaction by default, so a multi-statement
		/// batch that fails partway leaves no changes. The return value is the count Entity
		/// Framework reports for the batch.
		/// </summary>
		private int RunQuery(IContext context, string sql, params object[] parameters)
		{
			return context.Database.ExecuteSqlCommand(sql, parameters);
		}
		private async Task<int> RunQueryAsync(IContext context, string sql, params object[] parameters)
		{
			return await context.Database.ExecuteSqlCommandAsync(sql, parameters);
		}
		/// <summary>
		/// Loads one result set into a DataTable on the context's connection, opening it if needed.
		/// The finally block always closes the connection, even if it was open on entry. A
		/// ConstraintException while loading is swallowed, so the table is still returned; other
		/// exceptions propagate after _runningCommand is cleared.
		/// </summary>
		private async Task<DataTable> QueryDataAsync(IContext context, string sql, params object[] parameters)
		{
			var dt = new DataTable();
			var conn = context.Database.Connection;
			try
			{
				if (conn.State != ConnectionState.Open)
					conn.Open();
				using (var cmd = conn.CreateCommand())
				{
					_runningCommand = cmd;
					cmd.CommandText = sql;
					// Each element of the array must be a SQLiteParameter, since the collection
					// receives the elements directly.
					cmd.Parameters.AddRange(parameters);
					using (var rdr = await cmd.ExecuteReaderAsync())
					{
						try
						{
							dt.Load(rdr);
						}
						catch (ConstraintException) {	}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				_runningCommand = null;
				if (conn.State != ConnectionState.Closed) conn.Close();
			}
			return dt;
		}
		/// <summary>
		/// DataSet variant used by the table-data query, with one fresh context per call like the
		/// others.
		/// </summary>
		private async Task<DataSet> QueryDataAsync(string sql, IList<string> tables, object[] parameters)
		{
			using (var context = _database.GetContext())
				return await QueryDataAsync(context, sql, tables, parameters);
		}
		/// <summary>
		/// Like the DataTable reader, but DataSet.Load maps successive result sets to the given
		/// table names in order, and no ConstraintException is caught here.
		/// </summary>
		private async Task<DataSet> QueryDataAsync(IContext context, string sql, IList<string> tables, object[] parameters)
		{
			var ds = new DataSet();
			var conn = context.Database.Connection;
			try
			{
				if (conn.State != ConnectionState.Open)
					conn.Open();
				using (var cmd = conn.CreateCommand())
				{
					_runningCommand = cmd;
					cmd.CommandText = sql;
					cmd.Parameters.AddRange(parameters);
					using (var rdr = await cmd.ExecuteReaderAsync())
					{
						ds.Load(rdr, LoadOption.OverwriteChanges, tables.ToArray());
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				_runningCommand = null;
				if (conn.State != ConnectionState.Closed) conn.Close();
			}
			return ds;
		}

		/// <summary>
		/// Turns a table-to-condition map into one DELETE statement per table, in the map's
		/// enumeration order. An empty condition produces an unconditional DELETE of the whole
		/// table. Example: D_Work with "[InventoryItemGuid] IN (...)" gives DELETE FROM [D_Work]
		/// WHERE [InventoryItemGuid] IN (...);
		/// </summary>
		private string GenerateDelete(Dictionary<string, string> tables)
		{
			var sb = new StringBuilder();
			foreach (var table in tables.Keys)
			{
				var condition = tables[table];
				sb.AppendLine("DELETE FROM [" + table + "]" + (string.IsNullOrEmpty(condition) ? "" : " WHERE " + condition) + ";");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Turns an Entity Framework LINQ query into SQL text and SQLiteParameters so it can be
		/// embedded as a subquery. The text from ToTraceString may refer to
		/// DynamicFilterParam_000001 and DynamicFilterParam_000002 without listing them among the
		/// query's parameters. Missing ones are added here: the first as 0, the second as DBNull
		/// when the record-state filter is enabled and as true when it is disabled. A null query
		/// returns null for both parts. A prefix renames every parameter and its placeholders
		/// through PrefixParameters.
		/// </summary>
		private (string Sql, List<SQLiteParameter> Parameters) GetQuery<T>(IQueryable<T> query, bool recordStateFilterEnabled, string prefix = null)
		{
			if (query == null)
				return (null, null);
			var objectQuery = Extensions.GetObjectQueryFromQueryable(query);
			var parameters = new List<SQLiteParameter>();
			var sql = objectQuery.ToTraceString();
			foreach (var parameter in objectQuery.Parameters)
				parameters.Add(new SQLiteParameter(parameter.Name, parameter.Value));
			if (sql.Contains("DynamicFilterParam_000001") && !parameters.Exists(x => x.ParameterName == "DynamicFilterParam_000001"))
				parameters.Add(new SQLiteParameter("DynamicFilterParam_000001") { Value = 0 });
			if (sql.Contains("DynamicFilterParam_000002") && !parameters.Exists(x => x.ParameterName == "DynamicFilterParam_000002"))
				parameters.Add(new SQLiteParameter("DynamicFilterParam_000002") { Value = recordStateFilterEnabled ? DBNull.Value : (object)true });
			if (prefix != null)
				sql = PrefixParameters(sql, parameters, prefix);
			return (sql, parameters);
		}

		/// <summary>
		/// Inserts a copy of the template work for every intact item of the listed types selected
		/// by conditionColumn, with history, in one batch. Mapped, non-null properties of work
		/// become columns. Guid becomes the per-row Guid expression, InventoryItemGuid the item's
		/// own "Guid" column, and LastChange the shared timestamp; all others are bound as
		/// parameters named after the property. Rows are staged in Tmp_Work, created with D_Work's
		/// columns by SELECT * ... LIMIT 0, so history can be written from the staged rows with
		/// each new work's Guid.
		/// </summary>
		private async Task<int> TreeWork(string conditionColumn, List<Guid> guids, Work work, List<InventoryItemTypes> inventoryItemTypes)
		{
			using (var repo = _database.GetRepository())
			{
				// work is attached to the repository's context before its properties, history
				// entries and Technology are read.
				repo.Attach(work);
				var guidIn = CreateIn(guids);
				var typeIn = CreateIn(inventoryItemTypes.Cast<int>());
				var parameters = new List<SQLiteParameter>
				{
					new SQLiteParameter("LastChange", DateTime.Now),
					new SQLiteParameter("Inspector", Configuration.UsernameHandler())
				};
				var values = new Dictionary<string, object>();
				foreach (var property in typeof(Work).GetPropertiesInfo())
				{
					// Properties marked NotMapped, the Attachments property and null values are
					// left out, so those columns stay NULL in Tmp_Work and are copied that way
					// into D_Work.
					if (Attribute.IsDefined(property, typeof(NotMappedAttribute)) || property.Name == "Attachments")
						continue;
					var value = property.GetValue(work);
					if (value == null)
						continue;
					if (property.Name == "Guid")
						values[property.Name] = Guid();
					else if (property.Name == "InventoryItemGuid")
						values[property.Name] = "\"Guid\"";
					else if (property.Name == "LastChange")
						values[property.Name] = "@LastChange";
					else
					{
						parameters.Add(new SQLiteParameter(property.Name, value));
						values[property.Name] = "@" + property.Name;
					}
				}
				// One copy of this template is formatted per recorded property: {0} is the
				// property name, {1} the new-value expression and {2} the Guid expression or NULL.
				// It reads Tmp_Work, so RelatedEntityGuid gets each new work's Guid and
				// InventoryItemGuid its item. Because the template goes through string.Format, it
				// must contain no braces other than these placeholders.
				var historyTemplate = @"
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
	" + Guid() + @", 
	@LastChange,
	@Inspector,
	""InventoryItemGuid"",
	""Guid"",
	8,
	0,
	'{0}',
  {1},
	{2}
FROM ""Tmp_Work""
;
";
				var history = "";
				foreach (var key in values.Keys)
				{
					// Properties the context excludes from history get no history row.
					if (repo.Context.IsExcludedFromHistory(key))
						continue;
					var newValue = "@" + key;
					var newValueGuid = "NULL";
					// For properties whose names end in Guid, the context may supply a readable
					// history entry. When it does, NewValue gets that text and NewValueGuid the
					// Guid parameter; otherwise NewValue is the raw parameter and NewValueGuid is
					// NULL.
					if (key.EndsWith("Guid"))
					{
						var entry = repo.Context.GetHistoryEntry(work, key, work.GetPropertyValue(key));
						if (entry != null)
						{
							var entryParameter = key + "_HistoryEntry";
							parameters.Add(new SQLiteParameter(entryParameter, entry));
							newValue = "@" + entryParameter;
							newValueGuid = "@" + key;
						}
					}
					history += string.Format(historyTemplate, key, newValue, newValueGuid);
				}
				// The column list and the value list come from enumerating the same dictionary, so
				// their positions line up.
				var columnList = string.Join(",", values.Keys.Select(x => "\"" + x + "\""));
				var valueList = string.Join(",", values.Values);
				// Order in the batch: stage the rows, copy them into D_Work, write history from
				// the staged rows, then drop the stage. The copy uses SELECT * on both sides,
				// which works because Tmp_Work was created from D_Work with its columns in the
				// same order.
				var sql = $@"
DROP TABLE IF EXISTS ""Tmp_Work"";

CREATE TEMP TABLE ""Tmp_Work"" AS SELECT * FROM ""D_Work"" LIMIT 0;

INSERT INTO ""Tmp_Work""
	({columnList})
SELECT 
	{valueList}
FROM ""D_InventoryItem""
WHERE 
	""{conditionColumn}"" IN ({guidIn}) AND
	""RecordState"" = {(int)RecordStates.Active} AND
	""Type"" IN ({typeIn});
	
INSERT INTO ""D_Work"" SELECT * FROM ""Tmp_Work"";

{history}

DROP TABLE ""Tmp_Work"";
";
				// The returned count is what Entity Framework reports for the whole batch.
				var count = await RunQueryAsync(sql, parameters.ToArray());
				// A done work whose technology auto-archives triggers archiving. The item filter
				// reuses conditionColumn, so the level variant checks every item on those levels,
				// not only the ones that just received the work.
				if (work.DoneDate.HasValue && work.Technology != null && work.Technology.AutoArchive)
					await InventoryItemAutoArchive("\"D_InventoryItem\".\"" + conditionColumn + "\" IN (" + guidIn + ")");
				return count;
			}
		}

		/// <summary>
		/// Moves items to newState and their dependents to the matching child state, recording one
		/// history row per item. inventoryItemIn is either a CreateIn list or a SELECT returning
		/// Guids, and it is repeated verbatim in every statement. Archiving and deleting take items
		/// from Intact, and dependents from Intact to ParentRemoved. Restoring takes items from
		/// Deleted or Archived, and dependents from ParentRemoved back to Intact, leaving
		/// dependents that were deleted on their own untouched.
		/// </summary>
		private async Task InventoryItemChangeState(string inventoryItemIn, RecordStates newState)
		{
			if (newState == RecordStates.ParentRemoved)
				throw new InvalidOperationException("Cannot change state to ParentRemoved.");
			if (string.IsNullOrEmpty(inventoryItemIn))
				return;
			// Example for Archived: child state ParentRemoved, both old item states Intact, old
			// child state Intact, history state Archived. For Intact: child state Intact, old item
			// states Deleted and Archived, old child state ParentRemoved, history state Restored.
			var newChildState = newState == RecordStates.Active ? RecordStates.Active : RecordStates.ParentRemoved;
			var oldState1 = newState != RecordStates.Active ? RecordStates.Active : RecordStates.Deleted;
			var oldState2 = newState == RecordStates.Active ? RecordStates.Archived : RecordStates.Active;
			var oldChildState = newState == RecordStates.Active ? RecordStates.ParentRemoved : RecordStates.Active;
			var entityState = newState == RecordStates.Active ? Models.EntityState.Restored : newState == RecordStates.Deleted ? Models.EntityState.Deleted : Models.EntityState.Archived;
			// Dependents come first and the items last. When inventoryItemIn is a subquery that
			// requires intact items, as in auto-archiving, it stops matching once the items change
			// state, so every statement that uses it must run before the item UPDATE.
			var sql = $@"
UPDATE ""D_InventoryItemNote""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN ({inventoryItemIn}) AND
	""RecordState"" = @OldChildState
;";
			sql += $@"
UPDATE ""D_UdfData""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN ({inventoryItemIn}) AND
	""RecordState"" = @OldChildState
;";
			sql += $@"
UPDATE ""D_Attachment""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""WorkGuid"" IN (SELECT ""Guid"" FROM ""D_Work"" WHERE ""InventoryItemGuid"" IN ({inventoryItemIn})) AND
	""RecordState"" = @OldChildState
;";
			sql += $@"
UPDATE ""D_Work""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN ({inventoryItemIn}) AND
	""RecordState"" = @OldChildState
;";
			sql += $@"
UPDATE ""D_TreePathogen""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN ({inventoryItemIn}) AND
	""RecordState"" = @OldChildState
;";
			sql += $@"
UPDATE ""D_InventoryItemGroupSpecies""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN ({inventoryItemIn}) AND
	""RecordState"" = @OldChildState
;";
			sql += $@"
UPDATE ""D_Attachment""
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewChildState
WHERE
	""InventoryItemGuid"" IN ({inventoryItemIn}) AND
	""RecordState"" = @OldChildState
;";
			// History precedes the item UPDATE because both select items by their old state, which
			// the UPDATE replaces.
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
SET ""LastChange"" = @LastChange, ""RecordState"" = @NewState
WHERE
	""Guid"" IN ({inventoryItemIn}) AND
	(""RecordState"" = @OldState1 OR ""RecordState"" = @OldState2)
;";
			await RunQueryAsync(sql,
				new SQLiteParameter("Inspector", Configuration.UsernameHandler()),
				new SQLiteParameter("LastChange", DateTime.Now),
				new SQLiteParameter("NewState", newState),
				new SQLiteParameter("NewChildState", newChildState),
				new SQLiteParameter("OldState1", oldState1),
				new SQLiteParameter("OldState2", oldState2),
				new SQLiteParameter("OldChildState", oldChildState),
				new SQLiteParameter("EntityState", entityState)
			);
		}

		/// <summary>
		/// Archives items that have a done work with an auto-archiving technology, after first
		/// setting their FellingDate. condition is a SELECT of such intact items of Type 0 or 2,
		/// narrowed by filter, and serves both here and as the item set for
		/// InventoryItemChangeState. FellingDate becomes the DoneDate of the latest such work,
		/// formatted as day.month.year, with a history row carrying the old and new value.
		/// </summary>
		private async Task InventoryItemAutoArchive(string filter)
		{
			var condition = $@"
SELECT ""D_InventoryItem"".""Guid"" 
FROM ""D_InventoryItem""
JOIN ""D_Work"" ON ""D_Work"".""InventoryItemGuid"" = ""D_InventoryItem"".""Guid""
JOIN ""L_Technology"" ON ""D_Work"".""TechnologyGuid"" = ""L_Technology"".""Guid""
WHERE ""D_InventoryItem"".""Type"" IN (0,2) 
  AND {filter}
  AND ""D_InventoryItem"".""RecordState"" = {(int)RecordStates.Active} 
  AND ""DoneDate"" IS NOT NULL 
  AND ""L_Technology"".""AutoArchive"" = True
";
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
	1,
	'FellingDate',
	""FellingDate"",
  (SELECT strftime('%d.%m.%Y',""D_Work"".""DoneDate"") FROM ""D_Work"" JOIN ""L_Technology"" ON ""D_Work"".""TechnologyGuid"" = ""L_Technology"".""Guid"" WHERE ""InventoryItemGuid"" = ""D_InventoryItem"".""Guid"" AND  ""DoneDate"" IS NOT NULL AND ""L_Technology"".""AutoArchive"" = True ORDER BY ""DoneDate"" DESC LIMIT 1)
FROM ""D_InventoryItem""
WHERE
	""Guid"" IN ({condition})
;

UPDATE ""D_InventoryItem"" SET
	""FellingDate"" = (SELECT strftime('%d.%m.%Y',""D_Work"".""DoneDate"") FROM ""D_Work"" JOIN ""L_Technology"" ON ""D_Work"".""TechnologyGuid"" = ""L_Technology"".""Guid"" WHERE ""InventoryItemGuid"" = ""D_InventoryItem"".""Guid"" AND  ""DoneDate"" IS NOT NULL AND ""L_Technology"".""AutoArchive"" = True ORDER BY ""DoneDate"" DESC LIMIT 1),
	""LastChange"" = @LastChange
WHERE
	""Guid"" IN ({condition})
; ";
			// FellingDate is set in its own batch before the state change; both steps select
			// through condition while the items are still intact.
			await RunQueryAsync(sql,
				new SQLiteParameter("LastChange", DateTime.Now),
				new SQLiteParameter("Inspector", Configuration.UsernameHandler())
			);
			// Passing the SELECT instead of a Guid list means the items are selected again at run
			// time. The statement order inside InventoryItemChangeState keeps the subquery
			// matching until the item UPDATE.
			await InventoryItemChangeState(condition, RecordStates.Archived);
		}


		#endregion
	}
}
