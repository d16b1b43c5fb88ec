// Stand-in for the CAD host's DentalConfig.TypeExtensions cast helpers (CastExtension).
namespace DentalConfig.TypeExtensions;

public static class CastExtension
{
    public static T As<T>(this object value) where T : class => (T)value;
}
