// Stand-in for the CAD host's DentalConfig.OpResult factory: builds operation results.
namespace DentalConfig
{
    public static class OpResult
    {
        public static OpResult<T> FromSuccess<T>(T value = default)
        {
            return new OpResult<T> { Success = true, Value = value };
        }
    }
}
