using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Immutable JSON tree of settings addressed by dotted paths ("tracking.screenshots.settings").
/// </summary>
public class DynamicSettings
{
    /// <summary>
    /// Camel-cased names and enums written as names, for values added through Update and read
    /// through Get.
    /// </summary>
    internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        Converters = { new StringEnumConverter() },
        TypeNameHandling = TypeNameHandling.Auto
    });

    internal readonly JObject Root;

    public DynamicSettings() : this(new JObject()) { }

    // Empty text is empty settings; text that is not a JSON object throws.
    public DynamicSettings(string json) : this(string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json)) { }

    internal DynamicSettings(JObject root) => Root = root;

    /// <summary>
    /// Null when a segment is missing or an earlier one is not an object: "a.b" over "a": 5 gives
    /// null.
    /// </summary>
    internal JToken GetToken(string path) => path.Split('.').Aggregate((JToken)Root, (t, key) => (t as JObject)?[key]);

    /// <summary>
    /// Missing and JSON null both give default(T), e.g. false for bool.
    /// </summary>
    public T Get<T>(string path)
    {
        var token = GetToken(path);
        return token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>(Serializer);
    }

    /// <summary>
    /// A JToken is stored as given; other values are serialized with Serializer.
    /// </summary>
    public DynamicSettings Update(string path, object value) =>
        Change(path, value as JToken ?? (value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer)));

    public DynamicSettings Delete(string path) => Change(path, null);

    /// <summary>
    /// Works on a deep copy, so this instance and every earlier snapshot stay unchanged.
    /// </summary>
    private DynamicSettings Change(string path, JToken value)
    {
        var root = (JObject)Root.DeepClone();
        Set(root, path, value);
        return new DynamicSettings(root);
    }

    // A null value removes the key.
    internal static void Set(JObject root, string path, JToken value)
    {
        var keys = path.Split('.');
        var parent = root;
        foreach (var key in keys[..^1])
        {
            // A non-object on the path is replaced: setting "a.b" to 1 over "a": 5 gives "a":
            // {"b": 1}. Deleting under a missing parent changes nothing.
            if (parent[key] is not JObject child)
            {
                if (value == null) return;
                parent[key] = child = new JObject();
            }
            parent = child;
        }
        if (value == null) parent.Remove(keys[^1]);
        else parent[keys[^1]] = value;
    }

    public override string ToString() => Root.ToString();
}
