/*
 * Thread-safe boolean stored as an int, because Interlocked.CompareExchange works on int; the
 * default value of 0 reads as false.
 */
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Threading
{
    [ExcludeFromCodeCoverage]
    internal sealed class InterlockedBoolean
    {
        private const int TRUE = 1;
        private const int FALSE = 0;

        private int _value;

        public bool GetValue()
        {
            return Convert(_value);
        }

        public bool TrySetValue(bool newValue, bool oldValue)
        {
            int newValueInt = Convert(newValue);
            int oldValueInt = Convert(oldValue);

            // Returns true only if the stored value equalled oldValue and was swapped; for
            // example, TrySetValue(true, false) on a false value succeeds once and then fails.
            return Interlocked.CompareExchange(ref _value, newValueInt, oldValueInt) == oldValueInt;
        }

        private static int Convert(bool value)
        {
            return value ? TRUE : FALSE;
        }

        private static bool Convert(int value)
        {
            return value == TRUE;
        }

    }
}
