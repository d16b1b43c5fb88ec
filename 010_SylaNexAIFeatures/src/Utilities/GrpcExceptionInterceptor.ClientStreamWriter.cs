using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Grpc.Core.Interceptors;
using SylaNex.AIFeatures.CloudOperations;

namespace SylaNex.AIFeatures.Utilities;

internal partial class GrpcExceptionInterceptor : Interceptor
{
    /// <summary>
    /// Wraps the client-stream <c>Task</c>-returning methods (<c>WriteAsync</c>,
    /// <c>CompleteAsync</c>) and delegates <c>WriteOptions</c> to the inner
    /// instance.
    /// <para>
    /// An <see cref="RpcException"/> whose inner exception is a
    /// <see cref="CloudOperationException"/> or an
    /// <see cref="OperationCanceledException"/> is unwrapped; a network failure
    /// is rethrown as a service-unavailable exception.
    /// </para>
    /// </summary>
    private class ClientStreamWriter<T> : IClientStreamWriter<T>
    {
        private readonly IClientStreamWriter<T> _writer;
        /// <summary>
        /// This token is only handed to IsNetworkFailure; the wrapper never cancels anything with
        /// it.
        /// </summary>
        private readonly CancellationToken _cancellationToken;

        public ClientStreamWriter(IClientStreamWriter<T> writer, CancellationToken cancellationToken)
        {
            _writer             = writer;
            _cancellationToken  = cancellationToken;
        }

        /// <inheritdoc/>
        public WriteOptions? WriteOptions
        {
            get => _writer.WriteOptions;
            // The value goes straight to the inner writer, so options set here apply to the real
            // stream.
            set => _writer.WriteOptions = value;
        }

        /// <inheritdoc/>
        public async Task CompleteAsync()
        {
            // The mapped-error catch comes first, so an RpcException carrying a
            // CloudOperationException or cancellation is never turned into service-unavailable.
            // Exceptions matching neither filter propagate unchanged.
            try
            {
                await _writer.CompleteAsync().ConfigureAwait(false);
            }
            catch (RpcException ex) when (ex.InnerException is CloudOperationException or OperationCanceledException)
            {
                // Callers receive the inner exception itself, not the RpcException wrapping it.
                throw ex.InnerException;
            }
            catch (Exception ex) when (IsNetworkFailure(ex, _cancellationToken))
            {
                throw ToServiceUnavailable(ex);
            }
        }

        /// <inheritdoc/>
        public async Task WriteAsync(T message)
        {
            // This mirrors CompleteAsync, so writing and completing fail the same way.
            try
            {
                await _writer.WriteAsync(message).ConfigureAwait(false);
            }
            catch (RpcException ex) when (ex.InnerException is CloudOperationException or OperationCanceledException)
            {
                throw ex.InnerException;
            }
            catch (Exception ex) when (IsNetworkFailure(ex, _cancellationToken))
            {
                throw ToServiceUnavailable(ex);
            }
        }
    }
}
