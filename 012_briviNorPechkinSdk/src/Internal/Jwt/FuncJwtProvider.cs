/*
 * Adapts a delegate to IJwtProvider, passing the context and cancellation token straight through
 * to it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk.Internal.Jwt
{
    internal sealed class FuncJwtProvider : IJwtProvider
    {
        private readonly Func<IJwtProviderContext, CancellationToken, Task<string>> _func;
        
        public FuncJwtProvider(Func<IJwtProviderContext, CancellationToken, Task<string>> func)
        {
            _func = func ?? throw new ArgumentNullException(nameof(func));
        }

        /// <summary>
        /// Checks for a null task before awaiting, so a delegate that returns null yields a
        /// descriptive InvalidOperationException instead of a NullReferenceException.
        /// </summary>
        public async Task<string> GetJwtAsync(IJwtProviderContext context, CancellationToken token)
        {
            var task = _func(context, token);
            
            if (task == null)
            {
                throw new InvalidOperationException("JWT provider function returned null instead of task.");
            }

            return await task.ConfigureAwait(false);
        }
    }
}
