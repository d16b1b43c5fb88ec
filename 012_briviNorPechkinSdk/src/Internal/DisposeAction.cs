/*
 * Wraps an action in an IDisposable that runs it at most once, even across repeated or concurrent
 * Dispose calls, by guarding it with a OneTimeSwitch.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using briviNor.Pechkin.Sdk.Internal.Threading;

namespace briviNor.Pechkin.Sdk.Internal
{
    [ExcludeFromCodeCoverage]
    internal sealed class DisposeAction : IDisposable
    {
        private readonly OneTimeSwitch _switch;
        private readonly Action _action;

        public DisposeAction(Action action)
        {
            _action = action;
            _switch = new OneTimeSwitch();
        }

        public DisposeAction()
            : this(() => { })
        {
        }

        public void Dispose()
        {
            if (_switch.TrySet() == false)
            {
                return;
            }

            _action();
        }

        /// <summary>
        /// Each call returns a fresh no-op instance, with its own switch.
        /// </summary>
        public static DisposeAction Empty()
        {
            return new DisposeAction();
        }
    }
}
