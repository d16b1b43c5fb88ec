using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace SylaNex.AIFeatures.Utilities;

/// <summary>
/// Provides extension methods for gRPC streaming related operations.
/// </summary>
public static class GrpcExtensions
{
	/// <summary>
	/// Writes a stream to the gRPC streaming call in chunks of the specified size.
	/// </summary>
	public static async Task WriteChunkedStream<T>(
		this IAsyncStreamWriter<T> writer,
		Stream stream,
		int chunkSize,
		Func<ReadOnlyMemory<byte>, T> headMessageFactory,
		Func<ReadOnlyMemory<byte>, T> tailMessageFactory,
		CancellationToken cancellationToken)
	{
		ArgumentOutOfRangeException.ThrowIfNegativeOrZero(chunkSize);
		// Each chunk becomes one message, so the chunk size must be between 1 and 1,048,576 bytes.
		ArgumentOutOfRangeException.ThrowIfGreaterThan(chunkSize, 1024 * 1024); // Max chunk size is 1MB

		var headWritten = false;
		var buffer = new byte[chunkSize];
		while (true)
		{
			// A read may return fewer bytes than the buffer holds, so message sizes vary. An empty
			// stream sends no message at all, not even a head message.
			var bytesRead = await stream.ReadAsync(buffer, cancellationToken);
			if (bytesRead is 0)
			{
				break;
			}

			// The data shares the reused buffer and is overwritten by the next read. A message
			// that keeps it past WriteAsync must copy it.
			var data = buffer.AsMemory(0, bytesRead);
			var message = headWritten
				? tailMessageFactory(data)
				: headMessageFactory(data); // First message is special

			// Cancellation is observed only by the read, so a write that has started is not
			// cancelled by the token.
			await writer.WriteAsync(message, CancellationToken.None);
			headWritten = true;
		}
	}
}
