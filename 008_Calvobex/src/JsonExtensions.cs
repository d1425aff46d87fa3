using System.Collections.Generic;

internal static class JsonExtensions
{
    #region To Json

    /// <summary>
    /// Serialize StringPair to json.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    internal static string ToJson(this StringPair obj)
    {
        return JsonHelper.Serialize<StringPair>(obj);
    }

    /// <summary>
    /// Serialize list of StringPair to json.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    internal static string ToJson(this List<StringPair> obj)
    {
        return JsonHelper.Serialize<List<StringPair>>(obj);
    }

    #endregion

    #region To object

    /// <summary>
    /// Deserialize object to <see cref="StringPair"/>
    /// </summary>
    /// <param name="jsonData"></param>
    /// <returns></returns>
    internal static StringPair FromJson(this string jsonData)
    {
        return JsonHelper.Deserialize<StringPair>(jsonData);
    }

    /// <summary>
    /// Deserialize object to <see cref="List{StringPair}"/>
    /// </summary>
    /// <param name="jsonData"></param>
    /// <returns></returns>
    internal static List<StringPair> FromJsonList(this string jsonData)
    {
        return JsonHelper.Deserialize<List<StringPair>>(jsonData);
    }

    #endregion
}
