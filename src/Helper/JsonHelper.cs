using System.Text.Json;

namespace QuaviNia.TaldeTia.Helper;

/// <summary>
/// JSON text of the values that entities keep as text.
/// </summary>
public static class JsonHelper
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public static string SerializeObject(object value)
    {
        return JsonSerializer.Serialize(value, Options);
    }

    /// <summary>
    /// The value of the JSON text; default for empty text.
    /// </summary>
    public static T Deserialize<T>(string json)
    {
        return string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, Options);
    }
}
