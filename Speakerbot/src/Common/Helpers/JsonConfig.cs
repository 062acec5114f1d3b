using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

/// <summary>
/// The JSON serializers that the settings and stores read and write their files with (missing from the first commit;
/// written from its callers: camel-case names, lists replaced rather than appended to on reading, indented on writing).
/// </summary>
public static class JsonConfig
{
    public static readonly JsonSerializer ReadSerializer = new JsonSerializer
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace,
    };

    public static readonly JsonSerializer WriteSerializer = new JsonSerializer
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        Formatting = Formatting.Indented,
    };

    public static JsonSerializer LoadSerializer => ReadSerializer;

    public static JsonSerializer SaveSerializer => WriteSerializer;

    public static JsonSerializer Serializer => WriteSerializer;
}

/// <summary>Checks on JSON values read from old files (missing from the first commit; written from its callers).</summary>
public static class JTokenChecks
{
    public static bool IsNullOrEmpty(JToken token) =>
        token == null
        || token.Type == JTokenType.Null
        || token.Type == JTokenType.Undefined
        || (token.Type == JTokenType.String && string.IsNullOrEmpty(token.Value<string>()))
        || (token.Type == JTokenType.Array && !token.HasValues)
        || (token.Type == JTokenType.Object && !token.HasValues);
}
