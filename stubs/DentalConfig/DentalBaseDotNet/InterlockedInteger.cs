// Stand-in for the CAD host's InterlockedInteger: an integer counter used with ++/-- and compared as an int.
namespace DentalBaseDotNet
{
    public struct InterlockedInteger
    {
        private readonly int _value;

        private InterlockedInteger(int value)
        {
            _value = value;
        }

        public static implicit operator InterlockedInteger(int value) => new InterlockedInteger(value);

        public static implicit operator int(InterlockedInteger value) => value._value;

        public static InterlockedInteger operator ++(InterlockedInteger value) => new InterlockedInteger(value._value + 1);

        public static InterlockedInteger operator --(InterlockedInteger value) => new InterlockedInteger(value._value - 1);
    }
}
