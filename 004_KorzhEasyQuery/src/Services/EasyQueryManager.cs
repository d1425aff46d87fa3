/*
 * Runs one query-builder session. It holds the current data model, query, builder and client
 * paging, settings and data, and takes them through loading, building, fetching and exporting.
 * Models and queries are always loaded into the same Model and Query objects. The cache is tried
 * first when caching is on; otherwise the model loader or query store fills them, the matching
 * tuner runs, and the result is written back to the cache. Client requests are read as JSON: the
 * model is loaded first, then query, paging, settings and data properties are applied in request
 * order. Derived classes supply the builder and the actual fetch, and exporters are registered
 * statically for every instance.
 */
namespace Korzh.EasyQuery.Services;

using Microsoft.Extensions.Logging;

/// <summary>
/// Provides so called Query Sessions which can be used in some Web service using EasyQuery
/// </summary>
public abstract class EasyQueryManager : IDisposable
{
    //---------  REGISTERING EXPORTERS ---------

    #region exporters

    static Dictionary<string, IDataExporter> _dataExporters = new ();

    /// <summary>
    /// Gets data exporter for a specific format
    /// </summary>
    /// <param name="format">"excel", "csv" or "json"</param>
    /// <returns>IDataExport</returns>
    protected static IDataExporter GetExporterByFormatType(string format)
    {
        // The registry is static, so every manager instance shares it. An unregistered format
        // leaves exporter at its default of null, which callers check for. Keys use the default
        // string comparer, so "CSV" and "csv" are different formats.
        _dataExporters.TryGetValue(format, out var exporter);
        return exporter;
    }

    /// <summary>
    /// Gets the list of data export tuners
    /// </summary>
    /// <returns>Data export tuners.</returns>
    protected IEnumerable<IDataExportTuner> GetDataExportTuners()
    {
        // Returns this instance's tuner list, filled from the options in the constructor, not the
        // static exporter registry; ExportResultSetAsync runs these tuners in order.
        return _dataExportTuners;
    }


    /// <summary>
    /// Registers an exporter for a specific format
    /// </summary>
    /// <param name="format">"excel", "csv" or "json"</param>
    /// <param name="exporter">IDataExport based class</param>
    public static void RegisterExporter(string format, IDataExporter exporter)
    {
        // Indexer assignment replaces any exporter already registered under the same format
        // instead of throwing, and the change takes effect for all manager instances at once.
        _dataExporters[format] = exporter;
    }

    #endregion

    //-------- CONSTRUCTORS --------

    #region constructors

    private readonly ILogger? _logger;

    /// <summary>
    /// Services available for the manager
    /// </summary>
    public readonly IServiceProvider Services;

    /// <summary>
    /// GetModelAsync treats this text like an empty model ID and maps it to DefaultModelId; it is
    /// also the DefaultModelId fallback when the options set none.
    /// </summary>
    static string _defaultModelIdText = "__default";

    /// <summary>
    /// Creates the query builder
    /// </summary>
    /// <returns>New query builder.</returns>
    protected abstract IQueryBuilder CreateQueryBuilderCore();

    /// <summary>
    /// Fetches data for the current query
    /// </summary>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>Result set with the fetched data.</returns>
    protected abstract Task<IEqResultSet> FetchDataCoreAsync(CancellationToken ct);

    /// <summary>
    /// Options of the manager
    /// </summary>
    public EasyQueryOptions Options { get; private set; }

    /// <summary>
    /// Creates a manager with default options
    /// </summary>
    public EasyQueryManager() : this(new EasyQueryOptions(), new EmptyServiceProvider())
    {
    }

    /// <summary>
    /// Creates a manager with the given options
    /// </summary>
    /// <param name="options">Manager options.</param>
    public EasyQueryManager(EasyQueryOptions options) : this(options, new EmptyServiceProvider())
    {
    }

    /// <summary>
    /// Tuners applied before data fetching
    /// </summary>
    protected List<IEasyQueryManagerTuner> PreFetchTuners = new();

    /// <summary>
    /// Registered value list resolvers
    /// </summary>
    protected List<IValueListResolver> ValueListResolvers { get; private set; } = new();

    /// <summary>
    /// This is a per-instance list. AddRange in the constructor copies the elements, so later
    /// changes to the options list do not reach this manager.
    /// </summary>
    private List<IDataExportTuner> _dataExportTuners = new();

    /// <summary>
    /// Data passed by the client
    /// </summary>
    public Dictionary<string, object> ClientData { get; private set; } = new();

    /// <summary>
    /// Settings passed by the client
    /// </summary>
    public Dictionary<string, object> Settings { get; private set; } = new();

    /// <summary>
    /// Chunk (paging) settings for data fetching
    /// </summary>
    public ChunkSettings Chunk { get; private set; } = new();

    /// <summary>
    /// Creates a manager with the given options and services
    /// </summary>
    /// <param name="options">Manager options.</param>
    /// <param name="services">Service provider.</param>
    public EasyQueryManager(EasyQueryOptions options, IServiceProvider services)
    {
        // The null check comes first because every later step reads options.
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        Options = options;
        Services = services ?? new EmptyServiceProvider();
        // Meta is created before the resolvers below run, so a resolver that receives this manager
        // can already reach Meta, Options and Services.
        Meta = new DataFetchMeta(this);

        // Example: with no DefaultModelId in the options, DefaultModelId becomes "__default". A
        // later GetModelAsync(null) maps to that same text, passes the empty check, and so asks
        // the loader for "__default".
        DefaultModelId = options.DefaultModelId ?? _defaultModelIdText;
        // Loader and store resolvers get a partly built manager: Options, Services, Meta and
        // DefaultModelId are set, while CachingService, the tuner actions and the logger are not
        // yet.
        ModelLoader = options.ModelLoaderResolver?.Invoke(this);
        QueryStore = options.QueryStoreResolver?.Invoke(this);
        // CreateModelCore is called without an ID, so Model.Id starts null and the getter's lazy
        // path that would use DefaultModelId is bypassed; LoadModelAsync assigns the real ID
        // later.
        Model = CreateModelCore();

        // A caching service from the options resolver takes precedence. Only when the resolver is
        // missing or yields null is the service provider asked, and EmptyServiceProvider answers
        // null.
        CachingService = options.CachingServiceResolver?.Invoke(this) 
            ?? (IEqCachingService)Services.GetService(typeof(IEqCachingService));

        // Both cache options need a caching service, so a missing one fails here at construction
        // rather than at the first cache read.
        if (Options.StoreModelInCache || Options.StoreQueryInCache)
        {
            if (CachingService == null)
            {
                throw new EasyQueryManagerException("Сaching service not registered. \nPlease use UseSessionCache() or any other cache registration method when you add EasyQuery services in Startup.ConfigureServices.");
            }
        }

        // These values are copied once, so changing the options afterwards does not affect this
        // manager.
        SaveNewQueryToStore = options.SaveNewQuery;
        ModelTuner = options.ModelTuner;
        QueryTuner = options.QueryTuner;

        // Resolvers from the options come first, so they are tried before any added later through
        // AddValueListResolver; GetListCoreAsync stops at the first one that answers.
        ValueListResolvers.AddRange(options.ValueListResolvers);
        _dataExportTuners.AddRange(options.DataExportTuners);
        PreFetchTuners.AddRange(options.PreFetchTuners);

        ResultSetOptions = new ResultSetOptions { UseTimezoneOffset = Options.UseTimezoneOffset };

        // Logging is optional: without an ILoggerFactory the logger stays null and every _logger?.
        // call below does nothing.
        var loggerFactory = (ILoggerFactory)Services.GetService(typeof(ILoggerFactory));
        _logger = loggerFactory?.CreateLogger<EasyQueryManager>();
    }

    #endregion

    //-------- PUBLIC PROPERTIES --------

    #region public properties

    /// <summary>
    /// Options for result sets
    /// </summary>
    public ResultSetOptions ResultSetOptions { get; set; }

    /// <summary>
    /// Caching service
    /// </summary>
    public IEqCachingService CachingService { get; set; }

    /// <summary>
    /// Model loader
    /// </summary>
    public IModelLoader ModelLoader { get; set; }

    /// <summary>
    /// Query store
    /// </summary>
    public IQueryStore QueryStore { get; set; }

    /// <summary>
    /// Action applied to the manager after a model is loaded
    /// </summary>
    protected Action<EasyQueryManager> ModelTuner { get; private set; }

    /// <summary>
    /// Action applied to the manager after a query is loaded or updated
    /// </summary>
    protected Action<EasyQueryManager> QueryTuner { get; private set; }

    /// <summary>
    /// True if the current request is auxiliary
    /// </summary>
    public bool IsAuxiliary { get; set; }

    /// <summary>
    /// Current user identifier. Depending on workflow can be ID, login etc.
    /// </summary>
    public string UserId { get; set; }


    /// <summary>
    /// Registers value list resolver
    /// </summary>
    /// <param name="valueListResolver"><see cref="IValueListResolver"/></param>
    public void AddValueListResolver(IValueListResolver valueListResolver)
    {
        // The resolver is appended after those from the options, so it is only consulted when none
        // of them returns values for a request.
        ValueListResolvers.Add(valueListResolver);
    }

    /// <summary>
    /// Creates <see cref="DataModel"/> instance
    /// </summary>
    /// <param name="modelId">model Id</param>
    /// <returns>instance of <see cref="DataModel"/></returns>
    protected virtual DataModel CreateModelCore(string? modelId = null)
    {
        // The method is virtual so subclasses can return a derived model. It is called from the
        // constructor, and from the Model getter when no model is set.
        return new DataModel() { Id = modelId };
    }

    /// <summary>
    /// Creates a new query with the given model ID (optional).
    /// </summary>
    /// <param name="modelId">Model ID.</param>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>Task to wait for the result.</returns>
    public async Task<Query> CreateQueryAsync(string? modelId = null, 
            CancellationToken ct = default)
    {
        // A null ID keeps whatever model is current. A non-null one goes through GetModelAsync, so
        // "" or "__default" mean DefaultModelId.
        if (modelId is not null)
        {
            await GetModelAsync(modelId, ct);
        }
        // Assigning through the Query setter also drops the cached builder, so the next
        // QueryBuilder access creates a new one for this query.
        Query = CreateQuery();
        return Query;
    }



    /// <summary>
    /// Checks if there's a loaded model.
    /// </summary>
    /// <exception cref="System.Data.NoNullAllowedException">Thrown when the model is not defined.</exception>
    public void CheckModel()
    {
        if (Model is null)
        {
            throw new System.Data.NoNullAllowedException("Model is not defined");
        }
    }

    /// <summary>
    /// Checks if there is a loaded query
    /// </summary>
    /// <exception cref="System.Data.NoNullAllowedException">Thrown when there is not a loaded query.</exception>
    public void CheckQuery()
    {
        if (Query is null)
        {
            throw new System.Data.NoNullAllowedException("Query is not defined");
        }
    }


    #region query builder

    /// <summary>
    /// Applies query builder tuners.
    /// </summary>
    protected virtual void TuneBuilder(IQueryBuilder builder)
    {
        // The builder argument is not passed on: each tuner receives the manager and reaches the
        // builder through QueryBuilder. Null entries in the list are skipped.
        foreach (var tune in Options.BuilderTuners)
        {
            tune?.Invoke(this);
        }
    }

    #endregion


    #region private/protected methods


    /// <summary>
    /// Creates a new Query with the given Model as a parameter to Query class constructor.
    /// </summary>
    protected Query CreateQuery()
    {
        var result = CreateQueryCore();

        if (Options.AutoResolveModelOnQueryLoad)
        {
            // The resolver lets the query load a model it asks for by ID through GetModelAsync.
            // The same default-ID mapping, caching and loading rules then apply as for any other
            // model load.
            result.ModelResolver = async (mid, ct) => await GetModelAsync(mid, ct);
        }

        return result;
    }


    /// <summary>
    /// Creates a new query.
    /// </summary>
    /// <returns>New Query object.</returns>
    protected virtual Query CreateQueryCore()
    {
        // The query is bound to the current Model, which the Model getter creates on demand if
        // none is set.
        return new Query(Model);
    }

    #endregion


    #region caching


    /// <summary>
    /// Gets a value from the cache by key.
    /// </summary>
    /// <param name="key">Cache key.</param>
    /// <returns>Value corresponding to the key.</returns>
    protected virtual string? GetValueFromCache(string key)
    {
        // In this class the method is only reached from the cache load methods. Those run only
        // when a cache option is on, and the constructor refuses those options without a caching
        // service.
        return CachingService.GetValue(key);
    }

    /// <summary>
    /// Saves a key-value pair in the cache.
    /// </summary>
    /// <param name="key">Cache key.</param>
    /// <param name="value">Value.</param>
    protected virtual void SaveValueInCache(string key, string value)
    {
        // The ?. makes the write a no-op when no caching service is set.
        CachingService?.PutValue(key, value);
    }

    /// <summary>
    /// Loads a model from the cache by its ID.
    /// </summary>
    /// <param name="modelId">Model ID.</param>
    /// <returns>Task containing a boolean value indicating success.</returns>
    protected virtual async Task<bool> LoadModelFromCacheAsync(string? modelId, CancellationToken ct)
    {
        // Example: model ID "Orders" is looked up under "Model-Orders". An empty ID or a missing
        // entry returns false, so LoadModelAsync falls through to the model loader.
        if (!string.IsNullOrEmpty(modelId))
        {
            var modelJson = GetValueFromCache($"Model-{modelId}");
            if (!string.IsNullOrEmpty(modelJson))
            {
                // The cached JSON is loaded into the existing Model object rather than a new one,
                // so the Model instance stays the same.
                await Model.LoadFromJsonStringAsync(modelJson, ct);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Saves a model in the cache.
    /// </summary>
    /// <returns>Task to estimate when the save operation is completed.</returns>
    protected virtual async Task SaveModelInCacheAsync(CancellationToken ct)
    {
        // The key comes from Model.Id, which LoadModelAsync has set to the requested ID before
        // saving.
        var modelJson = await Model.SaveToJsonStringAsync(ct);
        SaveValueInCache($"Model-{Model.Id}", modelJson);
    }

    /// <summary>
    /// Loads query from the cache asynchronously.
    /// </summary>
    /// <param name="queryId">Query identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if query loaded successfully, otherwise false.</returns>
    protected virtual async Task<bool> LoadQueryFromCacheAsync(string queryId, CancellationToken ct)
    {
        var result = false;
        // This mirrors the model cache: the key is "Query-{id}", the result is false on an empty
        // ID or missing entry, and the JSON is read into the current Query object.
        if (!string.IsNullOrEmpty(queryId))
        {
            var queryJson = GetValueFromCache($"Query-{queryId}");
            if (!string.IsNullOrEmpty(queryJson))
            {
                await Query.LoadFromJsonStringAsync(queryJson);
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Saves query in the cache.
    /// </summary>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>Task to estimate when the save operation if completed.</returns>
    protected virtual async Task SaveQueryInCacheAsync(CancellationToken ct)
    {
        // The key uses the query's current Id, so the Id assigned in InitQueryAsync or by loading
        // decides which entry a later LoadQueryFromCacheAsync finds.
        var queryJson = await Query.SaveToJsonStringAsync();
        SaveValueInCache($"Query-{Query.Id}", queryJson);
    }
    #endregion

    #endregion // (private/protected methods)

    //-------- MODEL (PUBLIC PROPERTIES & METHODS) --------

    #region model

    /// <summary>
    /// Default model id
    /// </summary>
    public string? DefaultModelId { get; set; }


    DataModel? _model;

    /// <summary>
    /// True if there model is loaded
    /// </summary>
    public bool ModelIsLoaded { get; protected set; } = false;

    /// <summary>
    /// Model currently in use
    /// </summary>
    public DataModel Model
    {
        get
        {
            // A model for DefaultModelId is created lazily when none is set, so the getter returns
            // null only if CreateModelCore does.
            _model ??= CreateModelCore(DefaultModelId);
            return _model;
        }
        protected internal set
        {
            // Replacing the model does not reset ModelIsLoaded, so the flag keeps describing the
            // previous load until LoadModelAsync runs.
            _model = value;
        }
    }


    #endregion

    //-------- QUERY (PUBLIC PROPERTIES & METHODS) --------

    #region query

    Query? _query;

    /// <summary>
    /// Currently opened query
    /// </summary>
    public Query Query
    {
        get
        {
            // The query is created lazily through CreateQuery, which does not go through the
            // setter, so the builder cache is left untouched here.
            _query ??= CreateQuery();
            return _query;
        }
        protected set
        {
            // The builder is cached per query. Clearing it makes QueryBuilder create a fresh
            // builder for the new query on its next access.
            _builder = null;
            _query = value;
        }
    }

    #endregion

    //---------- MODEL (PUBLIC METHODS) ------------

    #region model

    /// <summary>
    /// Loads the model with the given ID if it is not loaded yet and returns it.
    /// </summary>
    /// <param name="modelId">Model identifier.</param>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>Model with the specified identifier.</returns>
    /// <exception cref="EasyQueryManagerException">Thrown when model ID is not specified.</exception>
    public async Task<DataModel> GetModelAsync(string? modelId, CancellationToken ct = default)
    {
        // Null, empty or the "__default" text all select DefaultModelId. Example: with
        // DefaultModelId "Sales", GetModelAsync("__default") loads "Sales".
        if (string.IsNullOrEmpty(modelId) || modelId == _defaultModelIdText)
        {
            modelId = DefaultModelId;
        }
        // This fails only when no explicit ID was given and DefaultModelId is null or empty.
        if (string.IsNullOrEmpty(modelId))
        {
            throw new EasyQueryManagerException("Model ID is not specifield");
        }
        // Returns the shared Model object, which LoadModelAsync filled in place.
        await LoadModelAsync(modelId, ct);
        return Model;
    }


    /// <summary>
    /// Loads the model with the given ID if it is not loaded yet.
    /// </summary>
    /// <param name="modelId">Model identifier.</param>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>Task to estimate when the loading is completed.</returns>
    public virtual async Task LoadModelAsync(string? modelId, CancellationToken ct = default)
    {
        _logger?.LogInformation($"Loading model '{modelId}'...");

        // Repeat loads are short-circuited: the same ID with ModelIsLoaded set returns without
        // touching the cache or loader. A different ID reloads into the same Model object.
        if (Model.Id == modelId && ModelIsLoaded)
        {
            _logger?.LogInformation($"Model '{modelId}' has been already loaded.");
            return;
        }

        // A null or empty ID leaves Model.Id as it is. The cache lookup below then returns false,
        // and the loader receives the ID as given.
        ModelIsLoaded = false;
        if (!string.IsNullOrEmpty(modelId))
        {
            Model.Id = modelId;
        }

        // A cache hit sets ModelIsLoaded and returns before ModelTuner and the cache write.
        if (Options.StoreModelInCache)
        {
            if (await LoadModelFromCacheAsync(modelId, ct))
            {
                _logger?.LogInformation($"Model '{modelId}' was loaded from cache.");
                ModelIsLoaded = true;
                return;
            }
        }

        // The loader is checked only after a cache miss, so a manager without a loader still works
        // while the model is in the cache.
        if (ModelLoader == null)
        {
            throw new EasyQueryManagerException("Unable to load model. Model loader is not defined.");
        }

        // The loader fills the existing Model. A false result means the ID was not found and
        // becomes ModelNotFoundException.
        if (!await ModelLoader.LoadModelAsync(Model, modelId, ct))
        {
            throw new ModelNotFoundException(modelId);
        }

        _logger?.LogInformation(
            $"Model '{modelId}' was loaded from model loader '{ModelLoader.GetType()}'.");
        
        // The flag is set before ModelTuner runs, so a tuner that checks ModelIsLoaded or calls
        // GetModelAsync for this ID sees the model as loaded and does not reload it.
        ModelIsLoaded = true;

        ModelTuner?.Invoke(this);

        // The model is written after ModelTuner, so the cache holds it as left by the tuner, and
        // later cache hits do not run the tuner again.
        if (Options.StoreModelInCache)
        {
            await SaveModelInCacheAsync(ct);
            _logger?.LogInformation($"Model '{modelId}' was saved in cache.");
        }
    }

    #endregion // model

    //---------- QUERY (PUBLIC METHODS) ------------

    #region query


    IQueryBuilder? _builder;
    /// <summary>
    /// Query builder 
    /// </summary>
    public IQueryBuilder QueryBuilder
    {
        // The builder is created once and reused until the Query setter clears it, so builder
        // options changed in BuildQuery persist across calls.
        get => _builder ??= CreateQueryBuilderCore();
    }


    /// <summary>
    /// Returns query by modelId and queryId
    /// </summary>
    public virtual async Task<Query> GetQueryAsync(string modelId, string? queryId, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(queryId))
        {
            throw new EasyQueryManagerException("Query ID is not specifield");
        }
        // When the current Query's Id already matches, it is returned without reloading. Otherwise
        // LoadQueryAsync reads the requested query into the same Query object, loading the model
        // as well.
        if (Query is not null && Query.Id == queryId)
        {
            return Query;
        }

        await LoadQueryAsync(modelId, queryId, ct);

        return Query;

    }


    /// <summary>
    /// Loads query with the given ID if it is not loaded yet.
    /// </summary>
    /// <param name="modelId">Model identifier.</param>
    /// <param name="queryId">Query identifier.</param>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>Task to estimate when the load operation id completed.</returns>
    public virtual async Task LoadQueryAsync(string? modelId, string queryId, CancellationToken ct = default)
    {
        // The model is loaded first so the query can be read against it; if the same ID is already
        // loaded, this returns at once.
        await LoadModelAsync(modelId);

        _logger?.LogInformation($"Loading query '{queryId}'...");

        // A cache hit returns before QueryTuner and the cache write, as in LoadModelAsync. Unlike
        // GetQueryAsync, nothing checks for an already loaded query, so each call reads from the
        // cache or the store.
        if (Options.StoreQueryInCache)
        {
            if (await LoadQueryFromCacheAsync(queryId, ct))
            {
                _logger?.LogInformation($"Query '{queryId}' was loaded from the cache.");
                return;
            }
        }

        if (QueryStore is null)
        {
            throw new EasyQueryManagerException("Unable to load a query. Query store is not defined.");
        }

        // The store fills the existing Query object, and a false result becomes
        // QueryNotFoundException carrying the ID.
        if (!await QueryStore.LoadQueryAsync(Query, queryId, ct))
        {
            throw new QueryNotFoundException(queryId);
        }

        _logger?.LogInformation(
            $"Query '{queryId}' was loaded from the query store '{QueryStore.GetType()}'.");

        // The tuner runs only after a store load and before caching, so the cached JSON holds the
        // query as the tuner left it.
        QueryTuner?.Invoke(this);

        if (Options.StoreQueryInCache)
        {
            await SaveQueryInCacheAsync(ct);
            _logger?.LogInformation($"Query '{queryId}' was cached.");

        }
    }


    /// <summary>
    /// Syncs the query in cache
    /// </summary>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>Task to estimate when the sync operation is completed.</returns>
    public async Task SyncQueryAsync(CancellationToken ct = default)
    {
        await SyncQueryCoreAsync(ct);
    }


    /// <summary>
    /// Syncs the query in cache.
    /// </summary>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>Task to estimate when the sync operation is completed.</returns>
    protected virtual async Task SyncQueryCoreAsync(CancellationToken ct)
    {
        // Nothing is written when query caching is off. The query store is not touched here;
        // saving to the store goes through SaveQueryToStoreAsync.
        if (Options.StoreQueryInCache)
        {
            await SaveQueryInCacheAsync(ct);
        }
    }


    /// <summary>
    /// Gets query list for specific model
    /// </summary>
    /// <param name="modelId">model identifier</param>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>List of <see cref="QueryListItem"/></returns>
    public Task<IEnumerable<QueryListItem>> GetQueryListAsync(string modelId, CancellationToken ct = default)
    {
        return GetQueryListCoreAsync(modelId, ct);
    }


    /// <summary>
    /// Core implementation of GetQueryList method
    /// </summary>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>List of <see cref="QueryListItem"/></returns>
    protected virtual async Task<IEnumerable<QueryListItem>> GetQueryListCoreAsync(string? modelId, CancellationToken ct)
    {
        // Without a query store the list is empty rather than an error.
        if (QueryStore != null)
        {
            return await QueryStore.GetAllQueriesAsync(modelId, ct);
        } else
        {
            return new List<QueryListItem>().AsEnumerable();
        }
    }

    /// <summary>
    /// Generates query ID using provided query name.
    /// </summary>
    /// <param name="name">Query name.</param>
    /// <returns>Generated query ID.</returns>
    public virtual string GenerateQueryId(string name)
    {
        // The name is not used: every call returns a new random GUID, so two queries with the same
        // name still get different IDs.
        return Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Applies query initialization (e.g. query name or identifier generation, etc).
    /// </summary>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>Task to estimate when the query initialization is completed.</returns>
    public async Task InitQueryAsync(CancellationToken ct = default)
    {
        await InitQueryCoreAsync(ct);
        // Order matters: the ID is assigned first so the store save below has a key. Saving
        // happens only when SaveNewQueryToStore is set, which starts from options.SaveNewQuery.
        if (SaveNewQueryToStore)
        {
            await SaveQueryToStoreAsync(ct: ct);
        }
    }

    /// <summary>
    /// Applies initialization operations to the query.
    /// </summary>
    /// <returns>Task to estimate when the query initialization is completed.</returns>
    protected virtual Task InitQueryCoreAsync(CancellationToken ct)
    {
        // An existing Id is kept, so calling this again does not give the query a new ID.
        if (string.IsNullOrEmpty(Query.Id))
        {
            Query.Id = GenerateQueryId(Query.Name);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Saves the query in the query store
    /// </summary>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>Task to estimate when the save operation is completed.</returns>
    public virtual async Task<bool> SaveQueryToStoreAsync(bool createIfNotExist = true, CancellationToken ct = default)
    {
        CheckQuery();
        // The result is false both when no query store is set and when the store reports it did
        // not save; createIfNotExist is passed to the store unchanged.
        if (QueryStore != null)
        {
            if (await QueryStore.SaveQueryAsync(Query, createIfNotExist, ct))
            {
                _logger?.LogInformation(
                    $"Query '{Query.Id}' was saved in query store ${QueryStore.GetType()}.");
                return true;
            }
            else
            {
                _logger?.LogInformation(
                    $"Query '{Query.Id}' was NOT saved in query store ${QueryStore.GetType()}.");
            }
        }

        return false;
    }

    /// <summary>
    /// Removes the query from the query store
    /// </summary>
    /// <param name="queryId">Query ID</param>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>Task containing a boolean value indicating success.</returns>
    public virtual async Task<bool> RemoveQueryAsync(string modelId, string queryId, CancellationToken ct = default)
    {
        _logger?.LogInformation($"Removing query '{queryId}'...");

        // Removal goes only through the query store: the current Query and any cached copy are
        // left as they are, and the result is false when there is no store.
        if (QueryStore != null)
        {
            var result = await QueryStore.RemoveQueryAsync(modelId, queryId, ct);
            if (result)
            {
                _logger?.LogInformation(
                    $"Query '{queryId}' was removed from query store ${QueryStore.GetType()}.");
            }
            else
            {
                _logger?.LogInformation(
                    $"Query '{queryId}' was NOT removed from query store ${QueryStore.GetType()}.");
            }

            return result;
        }
        return false;
    }

    #endregion


    #region Query Building
    /// <summary>
    /// Build statement using all the necessary parameters: model, query, client data
    /// </summary>
    /// <returns>Built statement.</returns>
    public virtual IQueryStatement BuildQuery(QueryBuilderOptions? options = null)
    {
        _logger?.LogInformation($"Building query '{Query.Id}'...");

        // This is the builder cached for the current query, so settings made here stay on it
        // between calls.
        var builder = QueryBuilder;

        if (options != null)
        {
            builder.Options = options;
        }

        // The manager's two flags are copied onto the builder's final options object, so they
        // also apply when a caller passes its own options.
        builder.Options.UseTimezoneOffset = Options.UseTimezoneOffset;
        builder.Options.UseParams = Options.BuildWithParameters;

        // Tuners run after the options are final and before Build, so they can still change the
        // builder through QueryBuilder.
        TuneBuilder(builder);

        builder.Build();

        // A builder that produced no statement yields QueryStatement.Empty instead of null.
        return builder.Result ?? QueryStatement.Empty;
    }

    #endregion

    #region Data retrieving

    /// <summary>
    /// Fetches data using all the necessary parameters: model, query, client data etc
    /// </summary>
    /// <returns>EqResultSet object with retreived data</returns>
    public Task<IEqResultSet> FetchDataAsync(CancellationToken ct = default)
    {
        _logger?.LogInformation($"Fetching data for query '{Query.Id}'...");
        // Pre-fetch tuners run synchronously before the fetch starts, and their results never
        // cancel the fetch.
        ApplyPreFetchTuners();
        // The method is not async and returns the derived class's task directly. Exceptions from
        // the tuners therefore surface at the call, while fetch errors surface when the task is
        // awaited.
        return FetchDataCoreAsync(ct);
    }

    /// <summary>
    /// Applies all PreFetchTuners to current manager
    /// </summary>
    protected void ApplyPreFetchTuners()
    {
        // Tuners run in list order and null entries are skipped. A tuner returning false stops the
        // tuners after it, but FetchDataAsync still fetches.
        foreach (var tuner in PreFetchTuners)
        {
            if (tuner != null && !tuner.Tune(this))
            {
                break;
            }
        }
    }

    #endregion

    #region DataExport

    /// <summary>
    /// Gets content type for a spcific export format
    /// </summary>
    /// <param name="format">"excel", "csv" or "json"</param>
    /// <returns>export MIME content type </returns>
    public string GetContentTypeByExportFormat(string format)
    {
        // Unknown formats fall back to "text/plain" instead of throwing, unlike
        // ExportResultSetAsync.
        var dataExport = GetExporterByFormatType(format);
        if (dataExport == null)
        {
            return "text/plain";
        }
        return dataExport.GetContentType();
    }

    /// <summary>
    /// Transforms result set <paramref name="data"/> into data <paramref name="format"/> and writes the result into a stream.
    /// </summary>
    /// <param name="data">result set</param>
    /// <param name="format">format ("excel", "csv" or "json") for exported data</param>
    /// <param name="stream">target stream</param>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>Task for waiting</returns>
    public virtual async Task ExportResultSetAsync(IEqResultSet data, string format, Stream stream, CancellationToken ct = default)
    {
        _logger?.LogInformation($"Exporting result set for query '{Query.Id}'...");

        var exporter = GetExporterByFormatType(format);
        if (exporter is null)
        {
            throw new EasyQueryManagerException("Can't find exporter for format type: " + format);
        }

        // Settings are built in a fixed order: exporter defaults with the client's date and time
        // formats, then the query's name and description, then the tuners. Tuners therefore see,
        // and can override, everything set before them.
        var exportSettings = GetDataExportSettings(format);
        exportSettings.Title = Query.Name;
        exportSettings.Description = Query.Description;

        foreach (var tuner in GetDataExportTuners())
        {
            // A false result stops the remaining tuners, but the export still runs with the
            // settings as they are.
            if(!tuner.Tune(this, format, exportSettings))
            {
                break;
            }
        }

        _logger?.LogInformation($"Exporting to '{exporter.GetContentType()}'...");

        // The exporter writes into the caller's stream, which is not disposed here.
        await exporter.ExportAsync(data, stream, exportSettings, ct).ConfigureAwait(false);

    }

    /// <summary>
    /// Gets the export settings for a specific format
    /// </summary>
    /// <param name="format">"excel", "csv" or "json"</param>
    /// <returns><see cref="IDataExportSettings"/></returns>
    protected virtual IDataExportSettings GetDataExportSettings(string format)
    {
        // The culture comes from the query's LocaleId, falling back to a copy of the current
        // culture; either way it is an instance whose date and time patterns can be changed below.
        var culture = GetQueryCulture();

        // A registered exporter supplies its own defaults for the culture, and an unknown format
        // gets BasicDataExportSettings.
        var settings = _dataExporters.TryGetValue(format, out var exporter) ?
            exporter.GetDefaultSettings(culture) :
            new BasicDataExportSettings(culture);

        // Client settings from the request's "settings" property override patterns on
        // settings.Culture. Example: shortDateFormat "dd.MM.yyyy" sets ShortDatePattern to that
        // text, and a missing key keeps the culture's own pattern.
        if (Settings.TryGetValue("shortDateFormat", out var value)) {
            settings.Culture.DateTimeFormat.ShortDatePattern = value.ToString();
        }

        if (Settings.TryGetValue("shortTimeFormat", out value))
        {
            settings.Culture.DateTimeFormat.ShortTimePattern = value.ToString();
        }

        if (Settings.TryGetValue("longDateFormat", out value))
        {
            settings.Culture.DateTimeFormat.LongDatePattern = value.ToString();
        }

        if (Settings.TryGetValue("longTimeFormat", out value))
        {
            settings.Culture.DateTimeFormat.LongTimePattern = value.ToString();
        }

        return settings;
    }

    #endregion

    #region ValueList

    CultureInfo GetQueryCulture()
    {
        try
        {
            // new CultureInfo throws for a null or unknown LocaleId, and any exception falls
            // through to the catch below.
            return new CultureInfo(Query.LocaleId);
        }
        catch
        {
            // CurrentCulture can be read-only, so a writable clone is returned instead; the
            // pattern changes in GetDataExportSettings then never reach the shared culture.
            return (CultureInfo)CultureInfo.CurrentCulture.Clone();
        }
    }




    /// <summary>
    /// Deserializes JSON representation of <see cref="ListRequestOptions"/>
    /// </summary>
    protected ListRequestOptions JsonToListRequestOptions(string optionsJson)
    {
        return JsonConvert.DeserializeObject<ListRequestOptions>(optionsJson);
    }

    /// <summary>
    /// Gets value list using value editor identifier and placing into options.
    /// </summary>
    /// <param name="editorId">value editor identifier.</param>
    /// <param name="options">options as a dictionary of key-value pairs.</param>
    /// <param name="ct">Token to cancel the task.</param>
    public async Task<IEnumerable<ListItem>> GetValueListAsync(string? modelId, string editorId,
                                                               IDictionary<string, string> options = null, CancellationToken ct = default)
    {
        // The model is loaded only if none is loaded yet. When one is, modelId is not compared,
        // and the list is resolved against the current Model.
        if (!ModelIsLoaded) 
        { 
            await LoadModelAsync(modelId, ct); 
        }

        return await GetListCoreAsync(new ListRequestOptions (this, editorId, options), ct);
    }

    /// <summary>
    /// Method that returns value list for specified editor identifier.
    /// </summary>
    /// <param name="options">Options for specified editor identifier in text.</param>
    /// <param name="ct">Token to cancel the task.</param>
    /// <returns>Task result. value list.</returns>
    protected virtual Task<IEnumerable<ListItem>> GetListCoreAsync(ListRequestOptions options, CancellationToken ct)
    {
        var editorId = options.EditorId;
        // An empty list comes back when the editor ID is empty, the model has no such editor, the
        // editor is not a ListValueEditor, or no resolver answers.
        if (!string.IsNullOrEmpty(editorId))
        {
            if (Model?.Editors.FindById(editorId) is ListValueEditor)
            {
                // Resolvers are tried in registration order, and the first TryGetValues that
                // returns true wins; later resolvers are not called.
                foreach (var resolver in ValueListResolvers)
                {
                    if (resolver.TryGetValues(options, out var resolverValues))
                    {
                        return Task.FromResult(resolverValues);
                    }
                }
            }
        }

        return Task.FromResult(Enumerable.Empty<ListItem>());
    }


    #endregion

    #region JSON Reader

    /// <summary>
    /// Gets <see cref="DataFetchMeta"/> object (useful for Fetch operations: GetData, GetValueList, EtcData etc).
    /// </summary>
    public DataFetchMeta Meta { get; private set; }


    /// <summary>
    /// Shows whether query operations (open, save) should be automatically propagated to query providers or not.
    /// <para>if value is "true" - the operations will be propagated</para>
    /// <para>if value is "false" - the operations won't be propagated</para>
    /// </summary>
    public bool SaveNewQueryToStore { get; set; }

    /// <summary>
    /// Reads all needed attributes from TextReader object based on JSON format
    /// </summary>
    /// <param name="modelId">model Id.</param>
    /// <param name="reader">TextReader object.</param>
    public async Task ReadRequestContentFromTextReaderAsync(string? modelId, TextReader reader, CancellationToken ct = default)
    {
        // Disposing the JsonTextReader also closes the given TextReader, since Newtonsoft.Json's
        // CloseInput defaults to true.
        using var jsonReader = new JsonTextReader(reader);
        await ReadRequestContentFromJsonAsync(modelId, jsonReader, ct).ConfigureAwait(false);
    }


    /// <summary>
    /// Reads all needed attributes from JsonReader object.
    /// </summary>
    /// <param name="modelId">model Id.</param>
    /// <param name="reader">JsonReader object.</param>
    public async Task ReadRequestContentFromJsonAsync(string? modelId, JsonReader reader, CancellationToken ct = default)
    {
        // The model is loaded before parsing so "query" content is read against a loaded model;
        // the usual LoadModelAsync short-circuit applies.
        await LoadModelAsync(modelId, ct);

        // The body must start with a JSON object. Anything else, including empty input, throws
        // BadJsonFormatException with the reader's path.
        if (!await reader.ReadAsync(ct).ConfigureAwait(false) || reader.TokenType != JsonToken.StartObject)
        {
            throw new BadJsonFormatException(reader.Path);
        }

        // Each property name is handed to ReadOneRequestPropertyAsync, which reads that property's
        // value. The loop then moves on and ends at an EndObject token or at the end of input.
        while (await reader.ReadAsync(ct).ConfigureAwait(false))
        {
            if (reader.TokenType == JsonToken.PropertyName)
            {
                {
                    var propName = reader.Value.ToString();
                    await ReadOneRequestPropertyAsync(modelId, reader, propName, ct).ConfigureAwait(false);
                }
            }
            else if (reader.TokenType == JsonToken.EndObject)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Calls QueryTuner
    /// </summary>
    public void QueryUpdated() { 
        // The method is public so callers that change Query outside the request reader can run the
        // same tuner that runs after a "query" property.
        QueryTuner?.Invoke(this);
    }

    /// <summary>
    /// Reads a property of a JSON object depending on its name.
    /// </summary>
    /// <param name="modelId">model Id.</param>
    /// <param name="reader">JsonReader object.</param>
    /// <param name="propName">name of a property.</param>
    /// <param name="ct">Token to cancel the task.</param>
    protected virtual async Task ReadOneRequestPropertyAsync(string? modelId, JsonReader reader, string propName, CancellationToken ct)
    {
        // Properties are handled in the order they appear in the request. For example, a "queryId"
        // after "query" reloads and overwrites what "query" read into the same Query object.
        switch (propName)
        {
            case "query":
                // This moves onto the value's first token before Query.ReadFromJsonAsync reads it,
                // and the tuner runs afterwards.
                await reader.ReadAsync(ct).ConfigureAwait(false);
                await Query.ReadFromJsonAsync(reader, ct).ConfigureAwait(false);
                QueryUpdated();
                break;
            case "queryId" :
                // ReadAsStringAsync reads the value token itself, and LoadQueryAsync always goes
                // to the cache or the store, with no check against the current query.
                var queryId = await reader.ReadAsStringAsync(ct).ConfigureAwait(false);
                await LoadQueryAsync(modelId, queryId);
                break;
            case "chunk":
                {
                    await reader.ReadAsync(ct);
                    var obj = await JToken.ReadFromAsync(reader, ct).ConfigureAwait(false) as JObject;
                    // The limit is reset to 1000 before the branches below, so a request without a
                    // positive limit or pageSize uses 1000 rows.
                    Chunk.Limit = 1000L;
                    // needTotal is read independently of paging. With neither offset nor page,
                    // IsActive, Page and Offset keep their previous values while Limit is still
                    // reset to 1000.
                    if (obj.TryGetValue("needTotal", out var  needTotalToken))
                    {
                        Chunk.NeedTotal = needTotalToken.Value<bool>();
                    }

                    // An offset takes priority over page. Example: offset 250 with limit 100 gives
                    // Page 250 / 100 + 1 = 3 by integer division and keeps Offset 250, so the
                    // offset need not fall on a page boundary.
                    if (obj.TryGetValue("offset", out var offsetToken))
                    {
                        Chunk.IsActive = true;
                        var offset = offsetToken.Value<long>();
                        if (obj.TryGetValue("limit", out var limitToken))
                        {
                            var limit = limitToken.Value<long>();
                            if (limit > 0)
                            {
                                Chunk.Limit = limit;
                            }
                        }
                        Chunk.Page = offset / Chunk.Limit + 1;
                        Chunk.Offset = offset;
                    } else if(obj.TryGetValue("page", out var pageToken))
                    {
                        // Page-based form. Example: page 3 with pageSize 50 gives Offset (3 - 1) *
                        // 50 = 100. With pageSize 0 or missing, the limit stays 1000, so page 2
                        // gives Offset 1000.
                        Chunk.IsActive = true;
                        Chunk.Page = pageToken.Value<long>();
                        if (obj.TryGetValue("pageSize", out var pageSizeToken))
                        {
                            var pageSize = pageSizeToken.Value<long>();
                            if (pageSize > 0)
                            {
                                Chunk.Limit = pageSize;
                            }
                        }
                        Chunk.Offset = (Chunk.Page - 1) * Chunk.Limit;
                    }
                    
                }

                break;
            case "options": //options data
                {
                    await reader.ReadAsync(ct).ConfigureAwait(false);
                    // Only page-based paging is taken from this object, by ReadClientOptions.
                    var obj = await JToken.ReadFromAsync(reader, ct).ConfigureAwait(false);
                    var options = (JObject)obj;
                    ReadClientOptions(options);

                }
                break;
            case "settings": //settings
                {
                    await reader.ReadAsync(ct).ConfigureAwait(false);
                    var obj = await JToken.ReadFromAsync(reader, ct).ConfigureAwait(false);
                    // The whole Settings dictionary is replaced rather than merged;
                    // GetDataExportSettings reads its date and time format keys.
                    Settings = obj.ToObject<Dictionary<string, object>>();
                }
                break;
            case "data":
                {
                    await reader.ReadAsync().ConfigureAwait(false);
                    var obj = await JToken.ReadFromAsync(reader).ConfigureAwait(false);
                    // ClientData is likewise replaced as a whole with the request's "data" object.
                    ClientData = obj.ToObject<Dictionary<string, object>>();
                }
                break;
            case "aux":
            {
                    // A null or missing boolean counts as false.
                    var value = await reader.ReadAsBooleanAsync(ct).ConfigureAwait(false);
                    IsAuxiliary = value ?? false;
                    break;
            }
        }
    }

    /// <summary>
    /// Reads request options and puts them in the <see cref="Chunk"/> object
    /// </summary>
    /// <param name="clientOptions">JSON token for "options" attribute in request.</param>
    protected virtual void ReadClientOptions(JObject clientOptions)
    {
        // Only page-based paging is read here, with the same rules as the "chunk" page branch: the
        // limit defaults to 1000, a positive pageSize overrides it, and NeedTotal is not touched.
        // Without a page, Chunk is left unchanged.
        if (clientOptions.TryGetValue("page", out var pageToken))
        {
            Chunk.IsActive = true;
            Chunk.Page = pageToken.Value<long>();
            Chunk.Limit = 1000L;
            if (clientOptions.TryGetValue("pageSize", out var pageSizeToken))
            {
                var pageSize = pageSizeToken.Value<long>();
                if (pageSize > 0)
                {
                    Chunk.Limit = pageSize;
                }
            }
            // Example: page 4 with pageSize 25 gives Offset (4 - 1) * 25 = 75.
            Chunk.Offset = (Chunk.Page - 1) * Chunk.Limit;
        }
    }

    #endregion // Public methods

    #region IDisposable Pattern

    /// <summary>
    /// Dispose data of EasyQuery manager
    /// </summary>
    /// <param name="disposing">if "true" - method has been called directly or indirectly by a user's code</param>
    protected virtual void Dispose(bool disposing)
    {
    }


    /// <summary>
    /// Releases all resources used by the current instance of the EasyQueryManager class.
    /// </summary>
    public void Dispose() 
    {
        // The base Dispose(bool) does nothing, so any cleanup comes from subclasses that override
        // it.
        Dispose(true);
        GC.SuppressFinalize(this);
    }


    #endregion
}
