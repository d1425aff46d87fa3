/*
 * Wraps a list of data features into a GeoJSON-style FeatureCollection dictionary, with each
 * feature converted by its own ToDictionary.
 */
using Calvobex.GoogleMap.DataLayers;
using System.Collections.Generic;

/// <summary> 
/// Extenssion class 'List.ToFeatureCollection()'
/// </summary>
internal static class FeatureCollectionExtensions
{
    #region Fields

    private const string type = "type";
    private const string typeFeatureCollectionValue = "FeatureCollection";
    private const string features = "features";

    #endregion

    #region Methods

    internal static object ToFeatureCollection(this List<DataFeature> data)
    {
        object[] features;
        Dictionary<string, object> result;


        // A null or empty list gives null, not an empty collection.
        if (data == null || data.Count <= 0)
            return null;

        result = new Dictionary<string, object>() { { type, typeFeatureCollectionValue } };

        features = new object[data.Count];

        for (int i = 0; i < data.Count; i++)
        {
            features[i] = data[i].ToDictionary();
        }

        // The local array named features hides the constant of that name here, so the key is
        // written out.
        result.Add("features", features);

        return result;
    }

    #endregion
}
