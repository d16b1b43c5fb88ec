// Stand-in for the CAD host's exception helpers (DentalConfig.Utils.ExceptionHelper).
namespace DentalConfig.Utils
{
    public static class ExceptionHelper
    {
        // A cancellation anywhere in the chain of inner exceptions.
        public static bool IsOperationCancelledExceptionOrSimilarCause(Exception exception)
        {
            for (var e = exception; e != null; e = e.InnerException)
                if (e is OperationCanceledException)
                    return true;
            return false;
        }

        public static string GetExceptionMessageIncludingInnerExceptions(this Exception exception)
        {
            var messages = new List<string>();
            for (var e = exception; e != null; e = e.InnerException)
                messages.Add(e.Message);
            return string.Join(Environment.NewLine, messages);
        }

        /// <summary>The exception itself or the first of its inner exceptions (aggregates included) that is a T.</summary>
        public static T FindInnerExceptionOfType<T>(this Exception exception) where T : Exception =>
            (T)exception?.FindInExceptionGraph(e => e is T);

        public static Exception FindInExceptionGraph(this Exception exception, Func<Exception, bool> predicate)
        {
            if (exception == null)
                return null;
            if (predicate(exception))
                return exception;
            if (exception is AggregateException aggregate)
                return aggregate.InnerExceptions.Select(e => e.FindInExceptionGraph(predicate)).FirstOrDefault(e => e != null);
            return exception.InnerException.FindInExceptionGraph(predicate);
        }

        /// <summary>True for a cancellation anywhere in the exception chain; one found only inside is traced when asked.</summary>
        public static bool IsOperationCancelledExceptionOrSimilarCause(this Exception exception, bool logWarningIfNotWholeExceptionIsCancellation = true)
        {
            var cancellation = exception?.FindInnerExceptionOfType<OperationCanceledException>();
            if (cancellation != null && cancellation != exception && logWarningIfNotWholeExceptionIsCancellation)
                System.Diagnostics.Trace.TraceWarning($"cancellation inside {exception.GetType().Name}: {exception.Message}");
            return cancellation != null;
        }
    }
}
