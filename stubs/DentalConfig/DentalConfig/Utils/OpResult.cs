// Stand-in for the CAD host's operation result (DentalConfig.Utils.OpResult): success or the errors that occurred.
namespace DentalConfig.Utils
{
    public class OpResult
    {
        public bool Success { get; init; }

        public List<Exception> Errors { get; init; } = [];

        public void ThrowFirstError() => throw (Errors.FirstOrDefault() ?? new InvalidOperationException("operation failed"));

        public static OpResult<T> FromSuccess<T>(T result) => new OpResult<T> { Success = true, Result = result };

        public static OpResult<T> FromError<T>(Exception error) => new OpResult<T> { Errors = [error] };

        public static OpResult<T> FromError<T>(string error) => FromError<T>(new Exception(error));
    }

    public class OpResult<T> : OpResult
    {
        public T Result { get; init; }
    }
}
