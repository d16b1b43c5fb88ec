/*
 * Stream decorator that forwards every operation to an inner stream and reports the count returned
 * by each Read(byte[], int, int) call to an IProgress<int>. It disposes the inner stream only when
 * disposeInner is true.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace SylaNex.AIFeatures.Utilities;

/// <summary>
/// A stream wrapper that reports the number of bytes read through a progress interface.
/// </summary>
internal class ReadProgressReportingStream(Stream inner, IProgress<int> progress, bool disposeInner) : Stream
{
	private Stream inner = inner;
	private IProgress<int> progress = progress;
	private bool disposeInner = disposeInner;

	public override bool CanRead => inner.CanRead;
	public override bool CanSeek => inner.CanSeek;
	public override bool CanWrite => inner.CanWrite;
	public override long Length => inner.Length;
	public override long Position
	{
		get => inner.Position;
		set => inner.Position = value;
	}

	public override void Flush() => inner.Flush();
	public override int Read(byte[] buffer, int offset, int count)
	{
		int bytesRead = inner.Read(buffer, offset, count);
		// Each call reports only its own count, including zero at end of stream, so a receiver
		// wanting a total has to add the values up.
		progress.Report(bytesRead);
		return bytesRead;
	}

	public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
	public override void SetLength(long value) => inner.SetLength(value);
	public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);

	public override async ValueTask DisposeAsync()
	{
		if (disposeInner)
		{
			await inner.DisposeAsync();
		}

		await base.DisposeAsync();
	}

	protected override void Dispose(bool disposing)
	{
		// The inner stream is disposed only from explicit disposal, not from a finalizer call.
		if (disposeInner && disposing)
		{
			inner.Dispose();
		}

		base.Dispose(disposing);
	}
}
