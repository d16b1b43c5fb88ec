/*
 * Latch that goes from unset to set once and never back; TrySet returns true only for the first
 * caller, which lets Client and DisposeAction run disposal once.
 */
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Threading
{
    [ExcludeFromCodeCoverage]
    internal sealed class OneTimeSwitch
    {
        private readonly InterlockedBoolean _switch = new InterlockedBoolean();

        public bool IsSet()
        {
            return _switch.GetValue();
        }

        public bool TrySet()
        {
            return _switch.TrySetValue(true, false);
        }
    }
}
