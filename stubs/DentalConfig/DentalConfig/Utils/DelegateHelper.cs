// Stand-in for the CAD host's retry helper (DentalConfig.Utils.DelegateHelper).
namespace DentalConfig.Utils
{
    public static class DelegateHelper
    {
        public static OpResult ExecuteActionUntilCompleteOrTriesExceeded(Action action, string retryId, int tries, int delayMilliseconds)
        {
            var errors = new List<Exception>();
            for (var i = 0; i < tries; i++)
            {
                try
                {
                    action();
                    return OpResult.FromSuccess();
                }
                catch (Exception e)
                {
                    errors.Add(new Exception($"{retryId}: try {i + 1} of {tries} failed.", e));
                }

                if (i + 1 < tries)
                {
                    Thread.Sleep(delayMilliseconds);
                }
            }

            return OpResult.FromError<object>(errors);
        }
    }
}
