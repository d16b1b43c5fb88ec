// Stand-in for the CAD host's DentalConfig.OpResult<T>: an operation's success flag and value.
namespace DentalConfig
{
    public class OpResult<T>
    {
        public bool Success { get; set; }

        public T Value { get; set; }
    }
}
