// Stand-in for the CAD host's DentalHelperLib.Streams.ReadStreamWithProgress: a read stream that reports how much of
// the inner stream has been read, in percent.
using System.IO;

namespace DentalHelperLib.Streams;

public class ReadStreamWithProgress : Stream
{
    private readonly Stream _inner;
    private readonly Action<double> _progressPercentage;

    public ReadStreamWithProgress(Stream inner, Action<double> progressPercentage)
    {
        _inner = inner;
        _progressPercentage = progressPercentage;
    }

    public override bool CanRead => _inner.CanRead;
    public override bool CanSeek => _inner.CanSeek;
    public override bool CanWrite => false;
    public override long Length => _inner.Length;

    public override long Position
    {
        get => _inner.Position;
        set => _inner.Position = value;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        int read = _inner.Read(buffer, offset, count);
        if (_inner.Length > 0)
            _progressPercentage?.Invoke(100.0 * _inner.Position / _inner.Length);
        return read;
    }

    public override void Flush() => _inner.Flush();
    public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
}
