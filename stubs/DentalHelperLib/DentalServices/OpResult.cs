// Stand-in for the CAD host's DentalServices.OpResult.
namespace DentalServices;

public static class OpResult
{
    public static OpResult<T> FromError<T>(string error) => new(false, default, error);
    public static OpResult<T> FromSuccess<T>(T value = default) => new(true, value, null);
}
