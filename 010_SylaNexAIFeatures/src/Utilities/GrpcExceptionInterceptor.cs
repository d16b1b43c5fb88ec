/*
 * A gRPC client interceptor that changes how call failures reach the caller, for every call kind.
 * An RpcException whose inner exception is a CloudOperationException or an
 * OperationCanceledException is unwrapped, so the inner exception is thrown instead. A
 * network-level failure becomes an AuthenticationException with fault code ServiceUnavailable.
 * Unary and client-streaming responses pass through HandleResponse, while server and duplex
 * response streams pass through the nested AsyncStreamReader, which applies the same two rules on
 * each MoveNext. Network translation is skipped once the relevant cancellation token is signaled,
 * so failures caused by cancelling propagate unchanged.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DentalConfig.Utils;
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.CloudOperations.Authentication;
using Grpc.Core;
using Grpc.Core.Interceptors;

namespace SylaNex.AIFeatures.Utilities;

internal partial class GrpcExceptionInterceptor : Interceptor
{
	/// <summary>
	/// The inner call starts at once and only its response task is replaced, so translation happens
	/// when the caller awaits the response; headers, status, trailers and disposal come straight
	/// from the inner call.
	/// </summary>
	public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(TRequest request, ClientInterceptorContext<TRequest, TResponse> context, AsyncUnaryCallContinuation<TRequest, TResponse> continuation)
	{
		var call = continuation(request, context);

		return new AsyncUnaryCall<TResponse>(
			HandleResponse(call.ResponseAsync, context.Options.CancellationToken),
			call.ResponseHeadersAsync,
			call.GetStatus,
			call.GetTrailers,
			call.Dispose
		);
	}

	/// <summary>
	/// The response task is translated as in the unary case, and the request stream is wrapped
	/// together with the call's cancellation token.
	/// </summary>
	public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(ClientInterceptorContext<TRequest, TResponse> context, AsyncClientStreamingCallContinuation<TRequest, TResponse> continuation)
	{
		var inner = continuation(context);

		return new AsyncClientStreamingCall<TRequest, TResponse>(
			new ClientStreamWriter<TRequest>(inner.RequestStream, context.Options.CancellationToken),
			HandleResponse(inner.ResponseAsync, context.Options.CancellationToken),
			inner.ResponseHeadersAsync,
			inner.GetStatus,
			inner.GetTrailers,
			inner.Dispose
		);
	}

	/// <summary>
	/// Only the response stream is wrapped; its reader checks cancellation against the token passed
	/// to each MoveNext, not against the call options token.
	/// </summary>
	public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(TRequest request, ClientInterceptorContext<TRequest, TResponse> context, AsyncServerStreamingCallContinuation<TRequest, TResponse> continuation)
	{
		var call = continuation(request, context);

		return new AsyncServerStreamingCall<TResponse>(
			new AsyncStreamReader<TResponse>(call.ResponseStream),
			call.ResponseHeadersAsync,
			call.GetStatus,
			call.GetTrailers,
			call.Dispose
		);
	}

	public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(ClientInterceptorContext<TRequest, TResponse> context, AsyncDuplexStreamingCallContinuation<TRequest, TResponse> continuation)
	{
		var call = continuation(context);

		return new AsyncDuplexStreamingCall<TRequest, TResponse>(
			new ClientStreamWriter<TRequest>(call.RequestStream, context.Options.CancellationToken),
			new AsyncStreamReader<TResponse>(call.ResponseStream),
			call.ResponseHeadersAsync,
			call.GetStatus,
			call.GetTrailers,
			call.Dispose
		);
	}

	private async Task<TResponse> HandleResponse<TResponse>(Task<TResponse> inner, CancellationToken cancellationToken)
	{
		try
		{
			return await inner.ConfigureAwait(false);
		}
		catch (RpcException ex) when (ex.InnerException is CloudOperationException or OperationCanceledException)
		{
			// Throwing the stored inner exception drops the RpcException wrapper, and its stack
			// trace restarts from this point.
			throw ex.InnerException;
		}
		catch (Exception ex) when (IsNetworkFailure(ex, cancellationToken))
		{
			// The filter runs before any unwinding, so exceptions that are not network failures
			// propagate untouched.
			throw ToServiceUnavailable(ex);
		}
	}

	/// <summary>
	/// Once cancellation has been requested this returns false, so a transport error caused by
	/// cancelling is not reported as service unavailable.
	/// </summary>
	private static bool IsNetworkFailure(Exception? exception, CancellationToken cancellationToken)
	{
		return !cancellationToken.IsCancellationRequested && IsNetworkFailure(exception);
	}

	/// <summary>
	/// For example, an RpcException wrapping an HttpRequestException with NameResolutionError
	/// counts as a network failure, because the RpcException branch recurses into its inner
	/// exception; any other type counts only if a SocketException is nested in it.
	/// </summary>
	private static bool IsNetworkFailure(Exception? exception)
	{
		return exception switch
		{
			IOException or SocketException => true,
			HttpRequestException http => IsNetworkUnreachable(http),
			RpcException rpc => IsNetworkFailure(rpc.InnerException),
			null => false,
			_ => exception.FindInnerExceptionOfType<SocketException>() is not null,
		};
	}

	/// <summary>
	/// The four connection-level error kinds count directly, and any other kind counts only if a
	/// SocketException is nested inside it.
	/// </summary>
	private static bool IsNetworkUnreachable(HttpRequestException exception)
	{
		return exception.HttpRequestError switch
		{
			HttpRequestError.SecureConnectionError or HttpRequestError.NameResolutionError or HttpRequestError.ConnectionError or HttpRequestError.ProxyTunnelError => true,
			_ => exception.FindInnerExceptionOfType<SocketException>() is not null,
		};
	}

	/// <summary>
	/// The original exception is kept as the inner exception and its message is reused.
	/// </summary>
	private static AuthenticationException ToServiceUnavailable(Exception exception)
	{
		return new AuthenticationException("", exception.Message, exception)
		{
			FaultCode = CloudOperationFaultCode.ServiceUnavailable
		};
	}

	/// <summary>
	/// Current passes straight through, and only MoveNext translates failures.
	/// </summary>
	private class AsyncStreamReader<T>(IAsyncStreamReader<T> reader) : IAsyncStreamReader<T>
	{
		private IAsyncStreamReader<T> _reader = reader;

		public T Current => _reader.Current;

		public async Task<bool> MoveNext(CancellationToken cancellationToken)
		{
			try
			{
				return await _reader.MoveNext(cancellationToken).ConfigureAwait(false);
			}
			catch (RpcException ex) when (ex.InnerException is CloudOperationException or OperationCanceledException)
			{
				throw ex.InnerException;
			}
			catch (Exception ex) when (IsNetworkFailure(ex, cancellationToken))
			{
				throw ToServiceUnavailable(ex);
			}
		}
	}
}
