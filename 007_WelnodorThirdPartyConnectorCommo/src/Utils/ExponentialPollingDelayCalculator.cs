using System;

namespace Welnodor.ThirdPartyConnector.Common.Utils;

/// <summary>
/// Produces doubling delays that start at the base delay, holds each value for
/// delayChangesEveryXSteps calls, and caps them at the maximum delay.
/// </summary>
public class ExponentialPollingDelayCalculator
{
    private readonly TimeSpan _baseDelay;
    private readonly TimeSpan _maxDelay;
    private readonly uint _delayChangesEveryXSteps;
    private readonly double _maxDelayReachedAttempt;

    public ExponentialPollingDelayCalculator(
        TimeSpan baseDelay,
        TimeSpan maxDelay,
        uint delayChangesEveryXSteps = 1)
    {
        if (baseDelay <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(baseDelay), "Base delay must not be zero or negative.");
        }

        if (maxDelay < baseDelay)
        {
            throw new ArgumentOutOfRangeException(nameof(maxDelay), "Maximum delay must not be smaller than base delay.");
        }

        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(delayChangesEveryXSteps);

        _baseDelay = baseDelay;
        _maxDelay = maxDelay;
        _delayChangesEveryXSteps = delayChangesEveryXSteps;

        // This is the first attempt index that returns the maximum. Example: base 1 s, max 10 s, 2
        // steps gives ceil(log2 10) = 4, times 2 = attempt 8, while attempts 6 and 7 still return
        // 8 s.
        _maxDelayReachedAttempt = Math.Ceiling(Math.Log(_maxDelay / _baseDelay, 2)) * _delayChangesEveryXSteps;
    }

    /// <summary>
    /// Calculates the next delay to apply.
    /// </summary>
    public TimeSpan GetNextDelay()
    {
        var result = GetDelayForStep(_currentStep);
        _currentStep++;
        _totalDelayedTime += result;
        return result;
    }

    /// <summary>
    /// The amount of execution steps that were already executed with this calculator instance.
    /// </summary>
    public uint ExecutedDelaysCount => _currentStep;

    private TimeSpan GetDelayForStep(uint attempt)
    {
        var exponentialAttempt = (int)Math.Floor((double)(attempt / _delayChangesEveryXSteps));
        // Below this attempt, base times 2^exponent stays under maxDelay, so the multiplication
        // never exceeds the cap.
        if (attempt >= _maxDelayReachedAttempt)
        {
            return _maxDelay;
        }

        return new TimeSpan(_baseDelay.Ticks * (long)Math.Pow(2, exponentialAttempt));
    }

    private uint _currentStep;
    private TimeSpan _totalDelayedTime = TimeSpan.Zero;
    public TimeSpan TotalDelayedTime => _totalDelayedTime;
}
