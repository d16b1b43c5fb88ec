// Stand-in for the CAD host's DentalData.JawMovementLock: while it lives the jaw is not moved.
namespace DentalData;

public sealed class JawMovementLock : IDisposable
{
    public static int Count { get; private set; }

    public JawMovementLock() => Count++;
    public void Dispose() => Count--;
}
