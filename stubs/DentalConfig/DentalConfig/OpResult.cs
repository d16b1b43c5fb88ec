// Stand-in for the CAD host's operation result (DentalConfig.OpResult).
namespace DentalConfig
{
    public class OpResult
    {
        public bool Success => Errors.Count == 0;

        public List<Exception> Errors { get; } = new();

        public static OpResult FromSuccess() => new();

        public static OpResult<T> FromSuccess<T>(T result = default) => new() { Result = result };

        public static OpResult FromError(Exception error)
        {
            var res = new OpResult();
            res.Errors.Add(error);
            return res;
        }

        public static OpResult FromError(string message) => FromError(new Exception(message));

        public static OpResult<T> FromError<T>(Exception error) => FromError<T>(new[] { error });

        public static OpResult<T> FromError<T>(string message) => FromError<T>(new Exception(message));

        public static OpResult<T> FromError<T>(IEnumerable<Exception> errors)
        {
            var res = new OpResult<T>();
            res.Errors.AddRange(errors);
            return res;
        }

        public void ThrowFirstError() => throw Errors[0];

        public string GetErrorMessage() => string.Join(Environment.NewLine, Errors.Select(e => e.Message));
    }

    public class OpResult<T> : OpResult
    {
        public T Result { get; set; }
    }
}
