/*
 * What the query manager is configured with and hands out: the options (loaders, stores, cache,
 * tuners, connection), the contracts of the services it calls, paging and fetch metadata, value
 * list requests, and the result sets it fetches.
 */
using System.Data;

namespace Korzh.EasyQuery.Services
{
    public interface IEqCachingService
    {
        string GetValue(string key);
        void PutValue(string key, string value);
    }

    public class QueryListItem
    {
        public QueryListItem() { }
        /// <summary>
        /// Description defaults to an empty string when not given.
        /// </summary>
        public QueryListItem(string id, string name, string description = "") { Id = id; Name = name; Description = description; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public interface IQueryStore
    {
        Task<bool> LoadQueryAsync(Query query, string queryId, CancellationToken ct = default);
        Task<bool> SaveQueryAsync(Query query, bool createIfNotExist = true, CancellationToken ct = default);
        Task<bool> RemoveQueryAsync(string modelId, string queryId, CancellationToken ct = default);
        Task<IEnumerable<QueryListItem>> GetAllQueriesAsync(string modelId, CancellationToken ct = default);
    }

    /// <summary>Runs before a fetch; returning false stops the tuners after it.</summary>
    public interface IEasyQueryManagerTuner
    {
        bool Tune(EasyQueryManager manager);
    }

    /// <summary>Adjusts export settings; returning false stops the tuners after it.</summary>
    public interface IDataExportTuner
    {
        bool Tune(EasyQueryManager manager, string format, IDataExportSettings settings);
    }

    public class ListRequestOptions
    {
        public ListRequestOptions(EasyQueryManager manager, string editorId, IDictionary<string, string> extraParams = null)
        {
            Manager = manager;
            EditorId = editorId;
            // A null extraParams is replaced by an empty dictionary, so resolvers can read
            // ExtraParams without a null check.
            ExtraParams = extraParams ?? new Dictionary<string, string>();
        }

        public EasyQueryManager Manager { get; }
        public string EditorId { get; }
        public IDictionary<string, string> ExtraParams { get; }
        /// <summary>
        /// Looked up again on every access. It is null when Manager or its Model is null.
        /// </summary>
        public ValueEditor Editor => Manager?.Model?.Editors.FindById(EditorId);
    }

    public interface IValueListResolver
    {
        bool TryGetValues(ListRequestOptions options, out IEnumerable<ListItem> result);
    }

    public class ChunkSettings
    {
        public bool IsActive { get; set; }
        /// <summary>
        /// Paging starts at page 1, with 1000 rows per chunk unless changed.
        /// </summary>
        public long Page { get; set; } = 1;
        public long Offset { get; set; }
        public long Limit { get; set; } = 1000;
        public bool NeedTotal { get; set; }
    }

    public class DataFetchMeta
    {
        public DataFetchMeta(EasyQueryManager manager) { Manager = manager; }
        public EasyQueryManager Manager { get; }
        public long TotalRecords { get; set; }
        public long Offset { get; set; }
    }

    public class ResultSetOptions
    {
        public bool UseTimezoneOffset { get; set; }
        /// <summary>A column of the data with this name (paging row numbers) is left out of the result.</summary>
        public string RowNumberColumnName { get; set; }
    }

    public interface IEqResultSet : IEasyDataResultSet
    {
        Query Query { get; }
    }

    /// <summary>A result set whose columns are the query's enabled columns; it holds the rows added to it.</summary>
    public class EasyResultSet : IEqResultSet
    {
        protected readonly List<EasyDataCol> _cols = new List<EasyDataCol>();
        protected readonly List<EasyDataRow> _rows = new List<EasyDataRow>();

        /// <summary>
        /// Null options become defaults, and a null query leaves the column list empty. Only
        /// enabled, visible columns are taken, and each Index is its position in _cols. A column
        /// with no Expr gets DataType.Unknown.
        /// </summary>
        public EasyResultSet(Query query, ResultSetOptions options)
        {
            Query = query;
            Options = options ?? new ResultSetOptions();
            if (query != null)
                foreach (var col in query.Columns.Where(c => c.IsEnabled && !c.IsHidden))
                    _cols.Add(new EasyDataCol { Id = col.Id, Index = _cols.Count, Label = col.Caption, DataType = col.Expr?.DataType ?? DataType.Unknown });
        }

        public Query Query { get; }
        public ResultSetOptions Options { get; }
        public IReadOnlyList<EasyDataCol> Cols => _cols;
        public IReadOnlyList<EasyDataRow> Rows => _rows;
    }

    /// <summary>
    /// The rows of a data reader, read to the end. Columns take the ids and captions of the query's
    /// enabled columns when their number matches the reader's fields, else the field names.
    /// </summary>
    public class EasyDbResultSet : EasyResultSet
    {
        /// <summary>
        /// The using block disposes the reader when the constructor ends, even on an exception,
        /// after every row has been read. For example, if the query has 3 columns and the reader
        /// returns 4 fields including "RowNum", with RowNumberColumnName set to "RowNum", then 3
        /// fields remain and the query's columns are kept. With 5 fields, the columns are rebuilt
        /// from the field names.
        /// </summary>
        public EasyDbResultSet(Query query, IDataReader reader, ResultSetOptions options) : base(query, options)
        {
            using (reader) {
                var fields = Enumerable.Range(0, reader.FieldCount)
                    .Where(i => string.IsNullOrEmpty(Options.RowNumberColumnName) || reader.GetName(i) != Options.RowNumberColumnName)
                    .ToList();
                if (_cols.Count != fields.Count) {
                    _cols.Clear();
                    foreach (var i in fields)
                        _cols.Add(new EasyDataCol { Id = reader.GetName(i), Index = _cols.Count, Label = reader.GetName(i),
                            DataType = DataUtils.GetDataTypeBySystemType(reader.GetFieldType(i)) });
                }
                // The buffer spans every field, including any skipped row-number field, and is
                // refilled for each row. Only the indexes in fields go into each row, with DBNull
                // turned into null.
                var values = new object[reader.FieldCount];
                while (reader.Read()) {
                    reader.GetValues(values);
                    _rows.Add(new EasyDataRow(fields.Select(i => values[i] == DBNull.Value ? null : values[i])));
                }
            }
        }
    }

    public class EasyQueryOptions
    {
        /// <summary>
        /// Kept internal, so outside code cannot reach it directly.
        /// </summary>
        internal Dictionary<string, object> _internalData = new Dictionary<string, object>();

        public string DefaultModelId { get; set; }
        public string ConnectionString { get; set; }
        public bool StoreModelInCache { get; set; }
        public bool StoreQueryInCache { get; set; }
        /// <summary>
        /// SaveNewQuery is the only option here that defaults to true.
        /// </summary>
        public bool SaveNewQuery { get; set; } = true;
        public bool UseTimezoneOffset { get; set; }
        public bool BuildWithParameters { get; set; }
        public bool AutoResolveModelOnQueryLoad { get; set; }

        /// <summary>
        /// Each resolver is handed the EasyQueryManager that asks for the service.
        /// </summary>
        public Func<EasyQueryManager, IModelLoader> ModelLoaderResolver { get; set; }
        public Func<EasyQueryManager, IQueryStore> QueryStoreResolver { get; set; }
        public Func<EasyQueryManager, IEqCachingService> CachingServiceResolver { get; set; }
        public Func<EasyQueryManager, object> ConnectionResolver { get; set; }
        public Action<System.Data.Common.DbCommand> DbCommandTuner { get; set; }

        public Action<EasyQueryManager> ModelTuner { get; set; }
        public Action<EasyQueryManager> QueryTuner { get; set; }
        /// <summary>
        /// These lists are get-only and already created, so setup code adds entries to them and
        /// cannot replace them.
        /// </summary>
        public List<Action<EasyQueryManager>> BuilderTuners { get; } = new List<Action<EasyQueryManager>>();
        public List<IValueListResolver> ValueListResolvers { get; } = new List<IValueListResolver>();
        public List<IDataExportTuner> DataExportTuners { get; } = new List<IDataExportTuner>();
        public List<IEasyQueryManagerTuner> PreFetchTuners { get; } = new List<IEasyQueryManagerTuner>();

        /// <summary>
        /// Like UseModelLoader and UseQueryStore, this only sets the matching resolver property. A
        /// second call replaces the first resolver.
        /// </summary>
        public void UseConnection(Func<EasyQueryManager, object> resolver) => ConnectionResolver = resolver;

        public void UseModelLoader(Func<EasyQueryManager, IModelLoader> resolver) => ModelLoaderResolver = resolver;

        public void UseQueryStore(Func<EasyQueryManager, IQueryStore> resolver) => QueryStoreResolver = resolver;
    }
}
