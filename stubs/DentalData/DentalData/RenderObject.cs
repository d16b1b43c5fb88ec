// Stand-in for the CAD host's DentalData.RenderObject: an object drawn with render effect parameters.
namespace DentalData;

public class RenderObject
{
    public Dictionary<string, object> RenderEffectParameters { get; } = new();

    public void SetRenderEffectParameter(string name, object value) => RenderEffectParameters[name] = value;
}
