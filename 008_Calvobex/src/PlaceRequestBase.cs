using System.Collections.Generic;
using System.Data;
using Calvobex.GoogleMap.Places;

/// <summary>
/// Serves as a base class for place requests that search by query, keyword or place types.
/// </summary>
internal abstract class PlaceRequestBase
{
    /// <summary>
    /// The search query.
    /// </summary>
    private string m_Query;

    /// <summary>
    /// The keyword to match.
    /// </summary>
    private string m_Keyword;

    /// <summary>
    /// The place types to filter by.
    /// </summary>
    private List<PlaceTypeOption> m_PlaceTypes;

    /// <summary>
    /// Gets or sets the search query.
    /// </summary>
    public string Query
    {
        get { return m_Query; }
        set { m_Query = value; }
    }

    /// <summary>
    /// Gets or sets the keyword.
    /// </summary>
    public string Keyword
    {
        get { return m_Keyword; }
        set { m_Keyword = value; }
    }

    /// <summary>
    /// Gets or sets the place types.
    /// </summary>
    public List<PlaceTypeOption> PlaceTypes
    {
        get { return m_PlaceTypes; }
        set { m_PlaceTypes = value; }
    }

    protected PlaceRequestBase()
    {
        Query = null;
        Keyword = null;
        PlaceTypes = null;
    }

    /// <summary>
    /// Validates that a query, a keyword or at least one place type is set.
    /// </summary>
    public virtual void Validate()
    {
        if (!string.IsNullOrEmpty(Query))
        {
            return;
        }

        if (!string.IsNullOrEmpty(Keyword))
        {
            return;
        }

        if (PlaceTypes == null || PlaceTypes.Count <= 0)
        {
            throw new NoNullAllowedException("Query, Keyword or PlaceTypes must be set.");
        }
    }
}
