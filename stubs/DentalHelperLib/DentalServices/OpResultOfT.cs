// Stand-in for the CAD host's DentalServices.OpResult<T>.
namespace DentalServices;

public record OpResult<T>(bool Success, T Result, string Error);
