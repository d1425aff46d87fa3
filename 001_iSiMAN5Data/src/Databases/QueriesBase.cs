/*
 * Wraps hand-written SQL for the tree and inventory database behind a small set of abstract
 * primitives that each database back end implements: running a statement, running one
 * asynchronously, reading a DataTable, creating a named parameter, and producing a key expression.
 * The concrete methods build their SQL from the models' TABLE_NAME and DEF_ column constants. Guid
 * lists and filter values are inlined as quoted text through CreateIn and CreateCondition, while
 * dates, states and the user name go in as named parameters. Multi-step changes, such as cascaded
 * soft deletes or history inserts followed by a work update, are sent as one multi-statement text
 * in a single call, so the statement order inside each string matters.
 */
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace iSiMAN5.Data.Databases
{
  /// <summary>
  /// Sada vlastních low-level dotazů pro Oracle a SQLite
  /// </summary>
  public abstract class QueriesBase
  {
    #region ABSTRAKTNÍ METODY

    /// <summary>
    /// Every synchronous write below sends its whole multi-statement SQL text and named parameters
    /// through this single call and passes its int result straight back to the caller.
    /// </summary>
    private protected abstract int RunQuery(string sql, params object[] parameters);

    /// <summary>
    /// Asynchronous counterpart of RunQuery, used by the awaited writers such as
    /// UpdateWorkOrderCosts, DeleteAttachments and SetWorkDoneAcceptanceDate.
    /// </summary>
    private protected abstract Task<int> RunQueryAsync(string sql, params object[] parameters);

    /// <summary>
    /// The readers below tolerate a null table and check the row and column counts before reading a
    /// scalar, so an implementation may return null or an empty table when nothing matches.
    /// </summary>
    private protected abstract Task<DataTable> QueryDataAsync(string sql, params object[] parameters);

    private protected abstract object CreateParameter(string name, object value);

    /// <summary>
    /// Returns SQL text rather than a value; it is spliced into the SELECT list of the history
    /// INSERT ... SELECT statements to fill the key column of each inserted row.
    /// </summary>
    private protected abstract string Guid();

    #endregion

    #region DODÁVAJÍ OBJEKT PRO ZÁPIS DO DB

    /// <summary>
    /// Vrací spustitelné SQL, které updatuje datum inspekce na zadané položky
    /// </summary>
    /// <param name="inventoryItemsGuids">Guidy majetku</param>
    /// <param name="inspectionDate">nové datum inspekce</param>
    public abstract void InspectionDate(IList<Guid> inventoryItemsGuids, DateTime? inspectionDate);

    /// <summary>
    /// Vrací spustitelné SQL, které updatuje datum inspekce na zadané položky v zadaných úrovních (a podúrovních)
    /// </summary>
    /// <param name="levelGuids">Guidy úrovní</param>
    /// <param name="inspectionDate">nové datum inspekce</param>
    public abstract void InspectionDateLevel(IList<Guid> levelGuids, DateTime? inspectionDate);

    /// <summary>
    /// Vrací spustitelné SQL, které updatuje cyklus inspekce na zadané položky
    /// </summary>
    /// <param name="inventoryItemsGuids">Guidy majetku</param>
    /// <param name="inspectionCycleGuid">Guid cyklu inspekce</param>
    public abstract void InspectionCycle(IList<Guid> inventoryItemsGuids, Guid inspectionCycleGuid);

    /// <summary>
    /// Vrací spustitelné SQL, které updatuje cyklus inspekce na zadané položky v zadaných úrovních (a podúrovních)
    /// </summary>
    /// <param name="levelGuids">Guidy úrovní</param>
    /// <param name="inspectionCycleGuid">Guid cyklu inspekce</param>
    public abstract void InspectionCycleLevel(IList<Guid> levelGuids, Guid inspectionCycleGuid);

    /// <summary>
    /// Vrací spustitelné SQL, které updatuje úroveň na zadané položky.
    /// </summary>
    /// <param name="inventoryItemsGuids">Guidy majetku</param>
    /// <param name="levelGuid">Guid úrovně</param>
    public abstract void ChangeLevel(IList<Guid> inventoryItemsGuids, Guid levelGuid);

    /// <summary>
    /// Přidá do pracovního příkazu zadané práce
    /// </summary>
    /// <param name="workGuids">Guidy prací</param>
    /// <param name="workOrderGuid">Guid pracovního příkazu</param>
    public abstract int AddToWorkOrder(IList<Guid> workGuids, Guid workOrderGuid);

    /// <summary>
    /// Odebere z pracovního příkazu zadané práce
    /// </summary>
    /// <param name="workGuids">Guidy prací</param>
    /// <param name="workOrderGuid">Guid pracovního příkazu</param>
    public abstract int RemoveFromWorkOrder(IList<Guid> workGuids, Guid workOrderGuid);

    /// <summary>
    /// Uvolní všechny práce pracovního příkazu
    /// </summary>
    /// <param name="workOrderGuid">Guid pracovního příkazu</param>
    public abstract int RemoveAllFromWorkOrder(Guid workOrderGuid);

    /// <summary>
    /// Posune pořadová čísla majetku na úrovni
    /// </summary>
    /// <param name="levelGuid">Guid úrovně majetku</param>
    /// <param name="startNumber">Punkt od kterého se začne posouvat</param>
    /// <param name="difference">Rozdíl o který se posune pořadové číslo</param>
    public abstract void ModifyNumbers(Guid levelGuid, int startNumber, int difference);

    /// <summary>
    /// Resetuje pořadová čísla majetku na úrovni z daného výchozího čísla
    /// </summary>
    /// <param name="levelGuid">Guid úrovně majetku</param>
    /// <param name="startNumber">Číslo od kterého se mají položky posunout</param>
    public abstract Task ResetNumbers(Guid levelGuid, int startNumber);

    /// <summary>
    /// Resetuje pomocná čísla majetku na dané úrovni s daného výchozího čísla
    /// </summary>
    /// <param name="levelGuid">Guid úrovně majetku</param>
    /// <param name="startTag">Číslo od kterého se mají položky posunout</param>
    public abstract Task ResetTags(Guid levelGuid, int startTag);

    /// <summary>
    /// Změní stav komponet majetku s odpovídajícími pracemi.
    /// </summary>
    /// <param name="inventoryItemGuids"></param>
    /// <param name="newState"></param>
    /// <returns></returns>
    public abstract Task InventoryItemChangeState(List<Guid> inventoryItemGuids, RecordStates newState);

    /// <summary>
    /// Archivuje položky majetku v zadaných pracech.  
    /// </summary>
    /// <param name="workGuids"></param>
    /// <returns></returns>
    public abstract Task InventoryItemAutoArchive(List<Guid> workGuids);

    /// <summary>
    /// Archivuje položky majetku v zadaném projektu.  
    /// </summary>
    /// <param name="projectGuid"></param>
    /// <returns></returns>
    public abstract Task InventoryItemAutoArchive(Guid projectGuid);

    /// <summary>
    /// Změní stav úrovně.
    /// </summary>
    /// <param name="levelGuids"></param>
    /// <param name="newState"></param>
    /// <returns></returns>
    public abstract Task LevelChangeState(List<Guid> levelGuids, RecordStates newState);

    /// <summary>
    /// Změní stav projektu.
    /// </summary>
    /// <param name="projectGuids"></param>
    /// <returns></returns>
    public abstract Task ProjectChangeState(List<Guid> projectGuids, RecordStates newState);

    /// <summary>
    /// Nastaví informace o importu 
    /// </summary>
    /// <returns></returns>
    public abstract Task SetImportHistory(Guid projectGuid, DateTime lastChange, EntityState state);

    /// <summary>
    /// Provede hromadný ínsert do dabáze
    /// </summary>
    /// <param name="data"></param>
    /// <param name="targetTable"></param>
    /// <param name="mapping"></param>
    /// <param name="upsert">Indikátor, že se mají data updatovat, pokud existují</param>
    /// <param name="upsertCondition">Podmínka updatu (jako ChildProperty) pokud se data updatují</param>
    /// <param name="progress">Progress monitoring</param>
    /// <returns></returns>
    public abstract Task InsertData<T>(IEnumerable<T> data, string targetTable, Dictionary<string, (Func<T, object> value, Type type)> mapping, bool upsert = false, string upsertCondition = null, IProgress<int> progress = null);

    /// <summary>
    /// Provede hromadný update do databáze
    /// </summary>
    /// <param name="updates">Pole updatů: targetTable, kolona, hodnota, podmínka</param>
    /// <param name="progress">Progress monitoring</param>
    /// <returns></returns>
    public abstract Task UpdateData(List<(string targetTable, string column, dynamic value, List<(string column, dynamic value)> conditions)> updates, IProgress<int> progress = null);

    /// <summary>
    /// Načte unikátní data z dané tabulky
    /// </summary>
    /// <param name="table"></param>
    /// <param name="column"></param>
    /// <param name="conditions"></param>
    /// <returns></returns>
    public abstract Task<List<dynamic>> GetUniqueData(string table, string column, List<(string column, dynamic value)> conditions);

    /// <summary>
    /// Definitivně zlikviduje všechny majetky a práce včetně evidence vedené k nim
    /// </summary>
    /// <param name="inventoryItemGuids"></param>
    /// <returns></returns>
    public abstract Task InventoryItemDeleteForever(Project project, List<Guid> inventoryItemGuids);

    /// <summary>
    /// Definitivně zlikviduje všechny úrovně a jejich majetky včetně evidence vedené k nim
    /// </summary>
    /// <param name="levelGuids"></param>
    /// <returns></returns>
    public abstract Task LevelDeleteForever(Project project, List<Guid> levelGuids);

    /// <summary>
    /// Definitivně zlikviduje všechny projekty včetně jejich úrovní, majetků a jejich evidence
    /// </summary>
    /// <param name="projects"></param>
    /// <returns></returns>
    public abstract Task ProjectDeleteForever(List<Project> projects);

    /// <summary>
    /// Provede shrnutí mazanějch tabulek ve smyslu Vacuum
    /// </summary>
    /// <returns></returns>
    public abstract Task Vacuum();

    /// <summary>
    /// Vrací data u položek majetku pro tabulkový náhled.
    /// </summary>
    /// <param name="inventoryItemQuery">Query pro Guidy majetků</param>
    /// <param name="workQuery">Query pro Guidy prací</param>
    /// <param name="recordStateFilterEnabled">Indicator nastavení filtru stavu záznamu</param>
    public abstract Task<DataSet> GetInventoryItemTableData(IQueryable<Guid> inventoryItemQuery, IQueryable<Guid> workQuery, (string query, List<(string param, dynamic value)> parameters)? queryFilter, IList<(string table, string column, string alias)> columns, bool recordStateFilterEnabled = true);

    /// <summary>
    /// Vrací data pro zjištění hodnot do databázového vysvětlujícího itemu 
    /// </summary>
    /// <param name="itemId"></param>
    /// <param name="projectGuid"></param>
    /// <returns></returns>
    public abstract Task<List<string>> GetDatabaseItemLookupData(string itemId, Guid? projectGuid);

    /// <summary>
    /// Veřejná metoda pro získání datatable z dodaného SQL
    /// </summary>
    /// <param name="sql"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public abstract Task<DataTable> QueryDataAsync(string sql, List<(string name, dynamic value)> parameters = null);

    /// <summary>
    /// Metoda pro zrušení běžícího dotazu.
    /// </summary>
    public abstract void CancelQuery();

    /// <summary>
    /// Vrátí datatable pro naplnění grafu.
    /// </summary>
    /// <param name="inventoryItemQuery">Query pro Guidy majetků</param>
    /// <param name="workQuery">Query pro Guidy prací</param>
    /// <param name="recordStateFilterEnabled">Indicator nastavení filtru stavu záznamu</param>
    /// <returns></returns>
    public abstract Task<DataTable> GetChartSeriesData(IQueryable<Guid> inventoryItemQuery, IQueryable<Guid> workQuery, (string query, List<(string param, dynamic value)> parameters)? queryFilter, IList<(string table, string column, string alias)> columns, bool recordStateFilterEnabled = true);

    /// <summary>
    /// Zařadí majetek do zadané práce
    /// </summary>
    /// <param name="inventoryItemGuids"></param>
    /// <returns></returns>
    public abstract Task<int> TreeWork(List<Guid> inventoryItemGuids, Work work, List<InventoryItemTypes> inventoryItemTypes);

    /// <summary>
    /// Zařadí majetek na úrovni do zadané práce
    /// </summary>
    /// <param name="levelGuids"></param>
    /// <param name="work"></param>
    /// <param name="inventoryItemTypes"></param>
    /// <returns></returns>
    public abstract Task<int> TreeWorkLevel(List<Guid> levelGuids, Work work, List<InventoryItemTypes> inventoryItemTypes);

    /// <summary>
    /// Vyhledá data v databázi.
    /// </summary>
    /// <param name="searchText">Hledaný text</param>
    /// <param name="isEqualsSearch">Příznak hledání shody s textem</param>
    /// <returns></returns>
    public abstract Task<DataTable> SearchData(string searchText, bool isEqualsSearch);

    /// <summary>
    /// Vrací další tag v daném projektu
    /// </summary>
    /// <param name="projectGuid"></param>
    /// <param name="levelGuid"></param>
    public abstract Task<string> GetNextTag(Guid projectGuid, Guid levelGuid);

    #endregion

    #region PŘEPISUJÍ MÁ DATA

    #region AGREGACE POZIC

    /// <summary>
    /// Recomputes the net cost of every work order in the project as the sum of its works' costs
    /// and returns the RunQueryAsync result.
    /// </summary>
    public async Task<int> UpdateWorkOrderCosts(Guid projectGuid)
    {
      // The correlated subquery matches works to the outer work order row; a work order without
      // works gets NULL, because SUM over no rows is NULL in SQL. LastChange moves on every work
      // order of the project, including those whose cost did not change.
      string sql = $@"
UPDATE ""{WorkOrder.TABLE_NAME}"" SET
	""{WorkOrder.DEF_CostNetto}"" = (SELECT SUM(""{Work.DEF_Cost}"") FROM ""{Work.TABLE_NAME}"" WHERE ""{Work.DEF_WorkOrderGuid}"" = ""{WorkOrder.TABLE_NAME}"".""{WorkOrder.DEF_Guid}""),
	""{WorkOrder.DEF_LastChange}"" = @LastChange
WHERE 
	""{WorkOrder.DEF_ProjectGuid}"" = @ProjectGuid
;";
      // One timestamp is taken for the whole update, so all touched work orders share the same
      // LastChange.
      return await RunQueryAsync(sql,
        CreateParameter("ProjectGuid", projectGuid),
        CreateParameter("LastChange", DateTime.Now));
    }

    #endregion

    #region RUČNÍ PŘEPOČET

    /// <summary>
    /// Horizontálně přepočte průměry o danou konstantu.
    /// </summary>
    /// <param name="guids"></param>
    /// <param name="byLevel"></param>
    /// <param name="multiply"></param>
    /// <returns></returns>
    public int DiameterCorrect(IList<Guid> guids, bool byLevel, bool multiply)
    {
      // The guids are inlined as a quoted, comma-separated list and reused in all three
      // statements.
      string itemsQuery = CreateIn(guids);
      // With byLevel the guids are level guids and every item on those levels is affected;
      // otherwise they are item guids.
      string conditionColumn = byLevel ? InventoryItem.DEF_LevelGuid : InventoryItem.DEF_Guid;
      // Multiplying or dividing by π converts between two diameter readings. For example, 31.4
      // divided by π gives 9.995, which rounds to 10.0, and 10 multiplied by π gives 31.4159,
      // which rounds to 31.4, because ROUND keeps one decimal place.
      string mathSymbol = multiply ? "*" : "/";

      // Each of the three stem diameters gets its own statement, so a row's LastChange changes
      // only where that diameter has a value. NULL and zero values are skipped, and only items in
      // the Saved state are changed.
      string sql = $@"
UPDATE ""{InventoryItem.TABLE_NAME}"" SET
	""{InventoryItem.DEF_StemDiam1}"" = ROUND(""{InventoryItem.DEF_StemDiam1}"" {mathSymbol} @Pi, 1),
	""{InventoryItem.DEF_LastChange}"" = @LastChange
WHERE 
	""{conditionColumn}"" IN ({itemsQuery}) AND
	""{InventoryItem.DEF_RecordState}"" = {(int)RecordStates.Active} AND
  ""{InventoryItem.DEF_StemDiam1}"" IS NOT NULL AND ""{InventoryItem.DEF_StemDiam1}"" != 0
;

UPDATE ""{InventoryItem.TABLE_NAME}"" SET
	""{InventoryItem.DEF_StemDiam2}"" = ROUND(""{InventoryItem.DEF_StemDiam2}"" {mathSymbol} @Pi, 1),
	""{InventoryItem.DEF_LastChange}"" = @LastChange
WHERE 
	""{conditionColumn}"" IN ({itemsQuery}) AND
	""{InventoryItem.DEF_RecordState}"" = {(int)RecordStates.Active} AND
  ""{InventoryItem.DEF_StemDiam2}"" IS NOT NULL AND ""{InventoryItem.DEF_StemDiam2}"" != 0
;

UPDATE ""{InventoryItem.TABLE_NAME}"" SET
	""{InventoryItem.DEF_StemDiam3}"" = ROUND(""{InventoryItem.DEF_StemDiam3}"" {mathSymbol} @Pi, 1),
	""{InventoryItem.DEF_LastChange}"" = @LastChange
WHERE 
	""{conditionColumn}"" IN ({itemsQuery}) AND
	""{InventoryItem.DEF_RecordState}"" = {(int)RecordStates.Active} AND
  ""{InventoryItem.DEF_StemDiam3}"" IS NOT NULL AND ""{InventoryItem.DEF_StemDiam3}"" != 0
;";
      // π is passed as a decimal parameter, and the result is the return value of the single
      // RunQuery call that executes all three statements.
      return RunQuery(sql,
        CreateParameter("LastChange", DateTime.Now),
        CreateParameter("Pi", (decimal)Math.PI));
    }

    #endregion

    #region KONTROLY

    /// <summary>
    /// Returns true when at least one saved item on levelGuid has the same Number as any of the
    /// given items. The given items are matched by guid whatever their state or level, and they
    /// count themselves if they are already saved on that level.
    /// </summary>
    public async Task<bool> CheckDuplicates(IList<Guid> inventoryItemsGuids, Guid levelGuid)
    {
      string itemsQueryNumbers = CreateIn(inventoryItemsGuids);
      string sql = $@"
SELECT COUNT(""Guid"")
FROM ""{InventoryItem.TABLE_NAME}""
WHERE 
	""{InventoryItem.DEF_RecordState}"" = {(int)RecordStates.Active} AND
  ""{InventoryItem.DEF_LevelGuid}"" = @LevelGuid AND
	""{InventoryItem.DEF_Number}"" IN (SELECT ""{InventoryItem.DEF_Number}"" FROM ""{InventoryItem.TABLE_NAME}"" WHERE ""{InventoryItem.DEF_Guid}"" IN ({itemsQueryNumbers}))
	;";

      // Only LevelGuid is a parameter; the item guids are already inlined in the subquery.
      var dataTable = await QueryDataAsync(sql, CreateParameter("LevelGuid", levelGuid));
      // COUNT yields exactly one row and one column; any other shape, including a null table, is
      // treated as "no duplicates".
      if (dataTable != null && dataTable.Rows.Count == 1 && dataTable.Columns.Count == 1 && dataTable.Rows[0][0].Convert<long>() > 0)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Reads the length of the stored Data column of one attachment without loading the data
    /// itself.
    /// </summary>
    public async Task<long?> GetAttachmentDataSize(Guid guid)
    {
      string sql = $@"
SELECT LENGTH(""{Attachment.DEF_Data}"")
FROM ""{Attachment.TABLE_NAME}""
WHERE 
  ""{Attachment.DEF_Guid}"" = @Guid
	;";
      var dataTable = await QueryDataAsync(sql, CreateParameter("Guid", guid));
      // Returns null when no attachment has that guid, because the query then yields no row.
      if (dataTable != null && dataTable.Rows.Count == 1 && dataTable.Columns.Count == 1)
      {
        return dataTable.Rows[0][0].Convert<long?>();
      }
      else
      {
        return null;
      }
    }

    #endregion

    #region VENKOVNÍ KONTROLY

    /// <summary>
    /// Načte data o tom, jestli grafické úrovně obsahují položky s datem kontroly mimo zadané rozmezí
    /// </summary>
    /// <param name="projectGuid"></param>
    /// <param name="startDate"></param>
    /// <param name="endDate"></param>
    /// <returns></returns>
    public async Task<DataTable> GetLevelsInspectionDateCheck(Guid projectGuid, DateTime? startDate, DateTime? endDate)
    {
      // A missing start date becomes DateTime.MinValue, which removes the lower bound; a given one
      // is cut to midnight so the whole start day counts as inside the range.
      DateTime sDate = startDate?.Date ?? DateTime.MinValue;
      // The end date is moved to the last tick of its day, so a value at 15:30 becomes
      // 23:59:59.9999999 of the same day and inspections later that day still count as inside. A
      // missing end date becomes DateTime.MaxValue.
      DateTime eDate = endDate?.Date.AddDays(1).Date.AddTicks(-1) ?? DateTime.MaxValue;

      // Returns one row per level, as the item's LevelGuid, for levels holding at least one saved
      // item of the project whose inspection date lies outside the range. Although the join is
      // LEFT, the WHERE clause on item columns drops leaves without items. Items with a NULL
      // inspection date never match, because comparisons with NULL are not true.
      string sql = $@"
SELECT ""{InventoryItem.DEF_LevelGuid}""
FROM ""{LevelLeaf.TABLE_NAME}""
LEFT JOIN ""{InventoryItem.TABLE_NAME}"" ON ""{LevelLeaf.TABLE_NAME}"".""{LevelLeaf.DEF_LeafGuid}"" = ""{InventoryItem.TABLE_NAME}"".""{InventoryItem.DEF_LevelGuid}""
WHERE 
 (""{InventoryItem.DEF_InspectionDate}"" < @StartDate OR ""{InventoryItem.DEF_InspectionDate}"" > @EndDate) AND ""{InventoryItem.TABLE_NAME}"".""{InventoryItem.DEF_ProjectGuid}"" = @ProjectGuid AND ""{InventoryItem.TABLE_NAME}"".""{InventoryItem.DEF_RecordState}"" = {(int)RecordStates.Active}
 GROUP BY ""{InventoryItem.TABLE_NAME}"".""{InventoryItem.DEF_LevelGuid}""
    ;";

      return await QueryDataAsync(sql,
        CreateParameter("ProjectGuid", projectGuid),
        CreateParameter("StartDate", sDate),
        CreateParameter("EndDate", eDate));
    }

    #endregion

    #region POMOCNÉ METODY - PŘESUN DAT ZE SOUBORU

    /// <summary>
    /// Načte data o přílohách
    /// </summary>
    /// <param name="conditions"></param>
    /// <returns></returns>
    public async Task<List<(Guid guid, string fileName)>> GetAttachmentsMoveData(List<(string column, dynamic value)> conditions)
    {
      // The conditions are combined with OR, so an attachment qualifies when it matches any one of
      // them.
      string query = CreateCondition(conditions, true);

      // Only attachments stored as files on disk, with a non-null file name, are returned.
      string sql = $@"
SELECT ""{Attachment.DEF_Guid}"", ""{Attachment.DEF_DiskStorageFileName}""
FROM ""{Attachment.TABLE_NAME}""
WHERE ""{Attachment.DEF_DiskStorageFileName}"" IS NOT NULL AND ({query})
    ; ";

      // No parameters are passed, because all condition values were inlined by CreateCondition.
      var dt = await QueryDataAsync(sql);
      List<(Guid guid, string fileName)> list = new List<(Guid guid, string fileName)>();
      if (dt == null)
      {
        return list;
      }

      foreach (DataRow row in dt.Rows)
      {
        // Columns are read by their DEF_ names, which the SELECT list uses unaliased.
        list.Add((row[Attachment.DEF_Guid].ConvertDbValue<Guid>(), row[Attachment.DEF_DiskStorageFileName].ConvertDbValue<string>()));
      }

      return list;
    }

    /// <summary>
    /// Smaže odkazy na přílohy zadaném projektu 
    /// </summary>
    /// <param name="projectGuid"></param>
    /// <returns></returns>
    public async Task DeleteAttachments(Guid projectGuid)
    {
      // Physically deletes, rather than soft-deletes, every attachment row tied to the project
      // through any of five routes: the project itself; levels whose level settings have
      // ProjectSettingsGuid equal to the project guid; the project's items; works on those items;
      // and the project's work orders.
      string sql = $@"
DELETE FROM ""D_Attachment""
WHERE
	""ProjectGuid"" = @ProjectGuid OR
	""LevelGuid"" IN (SELECT ""Guid"" FROM ""D_Level"" WHERE ""LevelSettingsGuid"" IN (SELECT ""Guid"" FROM ""D_LevelSettings"" WHERE ""ProjectSettingsGuid"" = @ProjectGuid)) OR
  ""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" = @ProjectGuid) OR
  ""WorkGuid"" IN (SELECT ""Guid"" FROM ""D_Work"" WHERE ""InventoryItemGuid"" IN (SELECT ""Guid"" FROM ""D_InventoryItem"" WHERE ""ProjectGuid"" = @ProjectGuid)) OR
  ""WorkOrderGuid"" IN (SELECT ""Guid"" FROM ""D_WorkOrder"" WHERE ""ProjectGuid"" = @ProjectGuid)
;";

      await RunQueryAsync(sql,
        CreateParameter("ProjectGuid", projectGuid));
    }

    #endregion

    #region PRÁCE

    /// <summary>
    /// Nastaví datum splnění a přejetí prací a zapíše to do historie inventory items
    /// </summary>
    /// <param name="workGuids"></param>
    /// <param name="date"></param>
    /// <param name="done"></param>
    /// <param name="acceptance"></param>
    /// <returns></returns>
    public async Task<int> SetWorkDoneAcceptanceDate(IList<Guid> workGuids, DateTime? date, bool done, bool acceptance)
    {
      // At least one of the two dates has to be written; otherwise the final UPDATE would have an
      // empty SET list before the LastChange column.
      if (!done && !acceptance)
      {
        throw new ArgumentException("Done and acceptance parameters can't be both false.");
      }

      // The work guids are inlined once and reused in every history insert and in the final
      // update.
      string workQueryNumbers = CreateIn(workGuids);

      string historyQuery = string.Empty;
      string workQuery = string.Empty;

      // The history insert reads the work's current DoneDate as OldValue. It must run before the
      // UPDATE appended at the end, which is why all statements share one text and the update
      // comes last.
      if (done)
      {
        historyQuery += $@"
INSERT INTO ""{InventoryItemHistory.TABLE_NAME}""
	(""{InventoryItemHistory.DEF_Guid}""
	,""{InventoryItemHistory.DEF_Date}""
	,""{InventoryItemHistory.DEF_Author}""
	,""{InventoryItemHistory.DEF_InventoryItemGuid}""
	,""{InventoryItemHistory.DEF_RelatedEntityGuid}""
	,""{InventoryItemHistory.DEF_EntityType}""
	,""{InventoryItemHistory.DEF_EntityState}""
	,""{InventoryItemHistory.DEF_PropertyName}""
	,""{InventoryItemHistory.DEF_OldValue}""
	,""{InventoryItemHistory.DEF_NewValue}"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""{Work.DEF_InventoryItemGuid}"",
	""{Work.DEF_Guid}"",
	{(int)EntityType.Work},
	{(int)EntityState.Modified},
	'{Work.DEF_DoneDate}',
	""{Work.DEF_DoneDate}"",
  @NewDate
FROM ""{Work.TABLE_NAME}""
WHERE 
	""{Work.DEF_Guid}"" IN ({workQueryNumbers})
;";
        // The SET fragments are collected separately so they can be joined with commas in a single
        // UPDATE.
        workQuery += $@"""{Work.DEF_DoneDate}"" = @NewDate";
      }

      // Acceptance writes two history rows per work, one for the acceptance date and one for the
      // acceptor, who becomes the current user passed as @Inspector.
      if (acceptance)
      {
        historyQuery += $@"
INSERT INTO ""{InventoryItemHistory.TABLE_NAME}""
	(""{InventoryItemHistory.DEF_Guid}""
	,""{InventoryItemHistory.DEF_Date}""
	,""{InventoryItemHistory.DEF_Author}""
	,""{InventoryItemHistory.DEF_InventoryItemGuid}""
	,""{InventoryItemHistory.DEF_RelatedEntityGuid}""
	,""{InventoryItemHistory.DEF_EntityType}""
	,""{InventoryItemHistory.DEF_EntityState}""
	,""{InventoryItemHistory.DEF_PropertyName}""
	,""{InventoryItemHistory.DEF_OldValue}""
	,""{InventoryItemHistory.DEF_NewValue}"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""{Work.DEF_InventoryItemGuid}"",
	""{Work.DEF_Guid}"",
	{(int)EntityType.Work},
	{(int)EntityState.Modified},
	'{Work.DEF_AcceptanceDate}',
	""{Work.DEF_AcceptanceDate}"",
  @NewDate
FROM ""{Work.TABLE_NAME}""
WHERE 
	""{Work.DEF_Guid}"" IN ({workQueryNumbers})
;

INSERT INTO ""{InventoryItemHistory.TABLE_NAME}""
	(""{InventoryItemHistory.DEF_Guid}""
	,""{InventoryItemHistory.DEF_Date}""
	,""{InventoryItemHistory.DEF_Author}""
	,""{InventoryItemHistory.DEF_InventoryItemGuid}""
	,""{InventoryItemHistory.DEF_RelatedEntityGuid}""
	,""{InventoryItemHistory.DEF_EntityType}""
	,""{InventoryItemHistory.DEF_EntityState}""
	,""{InventoryItemHistory.DEF_PropertyName}""
	,""{InventoryItemHistory.DEF_OldValue}""
	,""{InventoryItemHistory.DEF_NewValue}"")
SELECT 
	{Guid()}, 
	@LastChange,
	@Inspector,
	""{Work.DEF_InventoryItemGuid}"",
	""{Work.DEF_Guid}"",
	{(int)EntityType.Work},
	{(int)EntityState.Modified},
	'{Work.DEF_Acceptor}',
	""{Work.DEF_Acceptor}"",
  @Inspector
FROM ""{Work.TABLE_NAME}""
WHERE 
	""{Work.DEF_Guid}"" IN ({workQueryNumbers})
;";
        // A comma is needed only when the done fragment already started the SET list.
        if (!string.IsNullOrEmpty(workQuery))
        {
          workQuery += ",";
        }

        workQuery += $@"""{Work.DEF_AcceptanceDate}"" = @NewDate,""{Work.DEF_Acceptor}"" = @Inspector";
      }

      // Appended after all history inserts. For example, with done and acceptance both set, the
      // SET list is DoneDate = @NewDate, AcceptanceDate = @NewDate, Acceptor = @Inspector,
      // LastChange = @LastChange, and each work gets three history rows.
      historyQuery += $@"UPDATE ""{Work.TABLE_NAME}"" SET {workQuery},""{Work.DEF_LastChange}"" = @LastChange WHERE ""{Work.DEF_Guid}"" IN ({workQueryNumbers});";

      // A null date is passed through as the new value and stored as the date. The same user name
      // is both the history author and the acceptor, and LastChange is one timestamp shared by the
      // history rows and the works.
      return await RunQueryAsync(historyQuery,
        CreateParameter("NewDate", date),
        CreateParameter("LastChange", DateTime.Now),
        CreateParameter("Inspector", Configuration.UsernameHandler()));
    }

    #endregion

    #region POMOCNÉ

    /// <summary>
    /// Smaže UdfSettings a UdfData 
    /// </summary>
    /// <param name="guids">Guidy</param>
    /// <returns></returns>
    public int DeleteUdfSettings(IList<Guid> guids)
    {
      // A null or empty list returns 0 without touching the database; this also keeps CreateIn
      // from producing an empty IN list.
      if (guids == null || guids.Count == 0)
      {
        return 0;
      }

      string guidsQuery = CreateIn(guids);

      // The settings themselves become Deleted, while their UdfData and UdfOption rows become
      // DeletedByParent. Every statement changes only rows that are still Saved, so rows already
      // deleted keep their earlier state and LastChange.
      string sql = $@"
UPDATE ""{UdfSettings.TABLE_NAME}""
SET ""{UdfSettings.DEF_LastChange}"" = @LastChange, ""{UdfSettings.DEF_RecordState}"" = @NewState
WHERE
	""{UdfSettings.DEF_Guid}"" IN ({guidsQuery}) AND ""{UdfSettings.DEF_RecordState}"" = @OldState
;

UPDATE ""{UdfData.TABLE_NAME}""
SET ""{UdfData.DEF_LastChange}"" = @LastChange, ""{UdfData.DEF_RecordState}"" = @NewChildState
WHERE
	""{UdfData.DEF_UdfSettingsGuid}"" IN ({guidsQuery}) AND ""{UdfData.DEF_RecordState}"" = @OldChildState
;

UPDATE ""{UdfOption.TABLE_NAME}""
SET ""{UdfOption.DEF_LastChange}"" = @LastChange, ""{UdfOption.DEF_RecordState}"" = @NewChildState
WHERE
	""{UdfOption.DEF_UdfSettingsGuid}"" IN ({guidsQuery}) AND ""{UdfOption.DEF_RecordState}"" = @OldChildState
;";

      // OldState and OldChildState both hold Saved but are kept as separate parameters for the
      // parent and child statements.
      return RunQuery(sql,
        CreateParameter("LastChange", DateTime.Now),
        CreateParameter("NewState", (int)RecordStates.Deleted),
        CreateParameter("NewChildState", (int)RecordStates.ParentRemoved),
        CreateParameter("OldState", (int)RecordStates.Active),
        CreateParameter("OldChildState", (int)RecordStates.Active));
    }

    /// <summary>
    /// Smaže UdfOptions 
    /// </summary>
    /// <param name="guids">Guidy</param>
    /// <returns></returns>
    public int DeleteUdfOptions(IList<Guid> guids)
    {
      // A null or empty list returns 0 without any query.
      if (guids == null || guids.Count == 0)
      {
        return 0;
      }

      string guidsQuery = CreateIn(guids);

      // The options are soft-deleted directly, as Deleted rather than DeletedByParent, and only
      // while they are still Saved.
      string sql = $@"
UPDATE ""{UdfOption.TABLE_NAME}""
SET ""{UdfOption.DEF_LastChange}"" = @LastChange, ""{UdfOption.DEF_RecordState}"" = @NewState
WHERE
	""{UdfOption.DEF_Guid}"" IN ({guidsQuery}) AND ""{UdfOption.DEF_RecordState}"" = @OldState
;";

      return RunQuery(sql,
        CreateParameter("LastChange", DateTime.Now),
        CreateParameter("NewState", (int)RecordStates.Deleted),
        CreateParameter("OldState", (int)RecordStates.Active));
    }

    /// <summary>
    /// Smaže LevelSettings a UdfSettings 
    /// </summary>
    /// <param name="guids">Guidy</param>
    /// <returns></returns>
    public int DeleteLevelSettings(IList<Guid> guids)
    {
      // A null or empty list returns 0 without any query.
      if (guids == null || guids.Count == 0)
      {
        return 0;
      }

      string guidsQuery = CreateIn(guids);

      // The cascade runs three levels deep: level settings become Deleted, and their UdfSettings,
      // UdfData and UdfOption become DeletedByParent. The data and option statements find their
      // UdfSettings by LevelSettingsGuid without filtering on state, so they still reach settings
      // that the previous statement has just marked.
      string sql = $@"
UPDATE ""{LevelSettings.TABLE_NAME}""
SET ""{LevelSettings.DEF_LastChange}"" = @LastChange, ""{LevelSettings.DEF_RecordState}"" = @NewState
WHERE
	""{LevelSettings.DEF_Guid}"" IN ({guidsQuery}) AND ""{LevelSettings.DEF_RecordState}"" = @OldState
;

UPDATE ""{UdfSettings.TABLE_NAME}""
SET ""{UdfSettings.DEF_LastChange}"" = @LastChange, ""{UdfSettings.DEF_RecordState}"" = @NewChildState
WHERE
	""{UdfSettings.DEF_LevelSettingsGuid}"" IN ({guidsQuery}) AND ""{UdfSettings.DEF_RecordState}"" = @OldChildState
;

UPDATE ""{UdfData.TABLE_NAME}""
SET ""{UdfData.DEF_LastChange}"" = @LastChange, ""{UdfData.DEF_RecordState}"" = @NewChildState
WHERE
	""{UdfData.DEF_UdfSettingsGuid}"" IN (SELECT ""Guid"" FROM ""{UdfSettings.TABLE_NAME}"" WHERE ""{UdfSettings.DEF_LevelSettingsGuid}"" IN ({guidsQuery})) AND ""{UdfData.DEF_RecordState}"" = @OldChildState
;

UPDATE ""{UdfOption.TABLE_NAME}""
SET ""{UdfOption.DEF_LastChange}"" = @LastChange, ""{UdfOption.DEF_RecordState}"" = @NewChildState
WHERE
	""{UdfOption.DEF_UdfSettingsGuid}"" IN (SELECT ""Guid"" FROM ""{UdfSettings.TABLE_NAME}"" WHERE ""{UdfSettings.DEF_LevelSettingsGuid}"" IN ({guidsQuery})) AND ""{UdfOption.DEF_RecordState}"" = @OldChildState
;";

      // All four statements run in one RunQuery call with a shared timestamp, and its result is
      // returned as is.
      return RunQuery(sql,
        CreateParameter("LastChange", DateTime.Now),
        CreateParameter("NewState", (int)RecordStates.Deleted),
        CreateParameter("NewChildState", (int)RecordStates.ParentRemoved),
        CreateParameter("OldState", (int)RecordStates.Active),
        CreateParameter("OldChildState", (int)RecordStates.Active));
    }

    #endregion

    /// <summary>
    /// Vytvoří odpovídající In část query podle předaných hodnot
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public string CreateIn<T>(IEnumerable<T> items)
    {
      // Each item's ToString is wrapped in single quotes, so two guids become 'x','y' with x and y
      // in the default Guid text form. An empty sequence gives an empty string.
      return string.Join(",", items.Select(x => "'" + x.ToString() + "'"));
    }

    /// <summary>
    /// Renames every parameter and its placeholders in the SQL with the prefix, so that a second
    /// query's generated names (p__linq__0, ...) do not meet the first query's in one command.
    /// </summary>
    private protected static string PrefixParameters(string sql, IEnumerable<DbParameter> parameters, string prefix)
    {
      foreach (var parameter in parameters)
      {
        // A whole-word match, so p__linq__1 does not touch p__linq__10.
        sql = Regex.Replace(sql, "@" + parameter.ParameterName + @"\b", "@" + prefix + parameter.ParameterName);
        parameter.ParameterName = prefix + parameter.ParameterName;
      }
      return sql;
    }

    /// <summary>
    /// Vytvoří podmínku v query pomocí AND nebo OR
    /// </summary>
    /// <param name="conditions"></param>
    /// <param name="isOr"></param>
    /// <returns></returns>
    private protected virtual string CreateCondition(List<(string column, dynamic value)> conditions, bool isOr = false)
    {
      // Returns the conditions joined with OR when isOr is set and with AND otherwise. For
      // example, [("A", 1), ("B", "SELECT ...")] with isOr gives "A" = '1' OR "B" IN (SELECT ...).
      // An empty list gives an empty string.
      var condition = string.Empty;
      foreach (var item in conditions)
      {
        var column = item.column;
        dynamic value = item.value;

        if (condition.Length > 0)
        {
          if (isOr)
          {
            condition += " OR ";
          }
          else
          {
            condition += " AND ";
          }
        }

        // Only string values that start with SELECT, matched case-sensitively, are treated as
        // subqueries and inlined unquoted inside IN (...).
        if (value as string is string s && s.StartsWith("SELECT"))
        {
          condition += @$"""{column}"" IN ({s})";
        }
        else
        {
          // Convert.ToString formats the value with the current culture and turns null into an
          // empty string, so a null value compares the column with '' rather than testing IS NULL.
          string text = Convert.ToString((object)value);
          // Single quotes in the text are doubled so that the value stays inside its SQL string
          // literal.
          condition += @$"""{column}"" = '{text?.Replace("'", "''")}'";
        }
      }

      return condition;
    }

    #endregion
  }
}
