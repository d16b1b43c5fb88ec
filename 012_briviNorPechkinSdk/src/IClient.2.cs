/*
 * Public client contract: a disposable client that reports whether it is disposed and consumes
 * asynchronously, with cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk
{
    public interface IClient : IDisposable
    {
        bool IsDisposed { get; }

        Task<ConsumeResult> ConsumeAsync(ConsumeArgs args, CancellationToken stoppingToken);
    }
}
