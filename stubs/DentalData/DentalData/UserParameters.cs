// Stand-in for the CAD host's DentalData.UserParameters: named values a jaw keeps with the project.
namespace DentalData;

public class UserParameters
{
    private readonly Dictionary<string, object> values = new();

    public object this[string key]
    {
        get => values.TryGetValue(key, out var v) ? v : null;
        set => values[key] = value;
    }

    public T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
}
