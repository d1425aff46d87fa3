/*
 * Defines the errors the query manager throws and a service provider that resolves nothing. The
 * not-found exceptions derive from EasyQueryManagerException and build their message by appending
 * the missing model or query ID, so catching the base type covers all of them.
 */
namespace Korzh.EasyQuery.Services;

/// <summary>
/// Base excpetion class for all errors connected with EasyQueryManager
/// </summary>
public class EasyQueryManagerException : Exception
{
    /// <summary>
    /// Creates an exception with the specified message
    /// </summary>
    public EasyQueryManagerException(string message) : base(message)
    {

    }
}


/// <summary>
/// The exception which is thrown when EasyQuery manager cannot find a specific data model in model loader
/// </summary>
public class ModelNotFoundException : EasyQueryManagerException
{

    /// <summary>
    /// Returns there was an error retreiving a model from a ModelLoader
    /// </summary>
    public ModelNotFoundException(string modelId) : base("Model is not found: " + modelId)
    {

    }
}


/// <summary>
/// The exception which is thrown when EasyQuery manager cannot find specific query in query store
/// </summary>
public class QueryNotFoundException : EasyQueryManagerException
{
    /// <summary>
    /// Returns there was an error retreiving a query from a QueryStore
    /// </summary>
    public QueryNotFoundException(string querylId) : base("Query is not found: " + querylId)
    {

    }
}

/// <summary>
/// Represents empty service provider (EasyQuery services are not used)
/// </summary>
public sealed class EmptyServiceProvider : IServiceProvider
{
    /// <summary>
    /// Always returns null
    /// </summary>
    public object? GetService(Type serviceType)
    {
        // Every lookup yields null, so the manager falls back and gets no logger or caching
        // service from the container.
        return null;
    }
}
