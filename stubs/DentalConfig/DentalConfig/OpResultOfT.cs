// Stand-in for the CAD host's DentalConfig.OpResult<T>: an operation's outcome and its result.
namespace DentalConfig
{
    public class OpResult<T> : OpResult
    {
        public T Result { get; set; }
    }
}
