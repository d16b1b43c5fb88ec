/*
 * Public contract for the consumption client: disposal state and a cancellable ConsumeAsync whose
 * token is optional.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk
{
    public interface IClient : IDisposable
    {
        bool IsDisposed { get; }

        Task<ConsumeResult> ConsumeAsync(ConsumeArgs args, CancellationToken stoppingToken = default);
    }
}
