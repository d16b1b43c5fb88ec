// Stand-in for the CAD host's DentalConfig.TypeExtensions object helpers.
namespace DentalConfig.TypeExtensions;

public static class ObjectExtensions
{
    public static T As<T>(this object value) where T : class => (T)value;
}
