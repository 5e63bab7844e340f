// Stand-in for the company's Core.Serialization library: JSON object conversion on Newtonsoft.Json.
using Newtonsoft.Json;

namespace Core.Serialization;

public interface IJsonObjectConverter<T>
{
    T Deserialize(string? json);
    string Serialize(T value);
}

/// <summary>
/// Blank text gives an empty object.
/// </summary>
public class JsonObjectConverter<T> : IJsonObjectConverter<T> where T : new()
{
    public T Deserialize(string? json) =>
        string.IsNullOrWhiteSpace(json) ? new T() : JsonConvert.DeserializeObject<T>(json) ?? new T();

    public string Serialize(T value) => JsonConvert.SerializeObject(value);
}
