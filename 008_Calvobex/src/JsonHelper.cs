using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

/// <summary>
/// json工具类
/// </summary>
internal static class JsonHelper
{
    /// <summary>
    /// 序列化属性设置
    /// </summary>
    private static readonly JsonSerializerSettings _jss;

    static JsonHelper()
    {
        //首字母小写，默认设置
        _jss = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
    }

    /// <summary>
    /// 序列化
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="source">被序列化的对象</param>
    /// <returns>json结果</returns>
    internal static string Serialize<T>(T source)
    {
        return JsonConvert.SerializeObject(source, _jss);
    }

    /// <summary>
    /// 反序列化
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="source">json字符串</param>
    /// <returns>反序列化结果</returns>
    internal static T Deserialize<T>(string source)
    {
        return JsonConvert.DeserializeObject<T>(source, _jss);
    }

}
