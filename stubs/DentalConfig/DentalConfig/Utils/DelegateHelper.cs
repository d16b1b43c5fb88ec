// Stand-in for the CAD host's retry helper (DentalConfig.Utils.DelegateHelper).
namespace DentalConfig.Utils
{
    public static class DelegateHelper
    {
        /// <summary>Runs the action until it succeeds or has failed the given number of tries, waiting between tries.</summary>
        public static OpResult ExecuteActionUntilCompleteOrTriesExceeded(Action action, string name, int tries, int delayMilliseconds)
        {
            var errors = new List<Exception>();
            for (var i = 0; i < tries; i++)
            {
                try
                {
                    action();
                    return new OpResult { Success = true, Errors = errors };
                }
                catch (Exception ex)
                {
                    errors.Add(ex);
                    Thread.Sleep(delayMilliseconds);
                }
            }
            return new OpResult { Errors = errors };
        }
    }
}
