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
    }
}
