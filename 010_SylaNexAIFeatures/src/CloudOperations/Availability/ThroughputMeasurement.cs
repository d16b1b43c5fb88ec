using System;
using System.Diagnostics.CodeAnalysis;

namespace SylaNex.AIFeatures.CloudOperations.Availability;

/// <summary>
/// Reports measured throughput and a derived connection rating (1 slow - 5 fast).
/// </summary>
/// <param name="UploadBytesPerSecond">uploaded bytes per second. 0 means too fast to measure</param>
/// <param name="DownloadBytesPerSecond">downloaded bytes per second. 0 means too fast to measure</param>
/// <param name="TotalUploadedBytes">bytes uploaded in total</param>
/// <param name="TotalDownloadedBytes">bytes downloaded in total</param>
/// <param name="TotalElapsed">total time measuring</param>
public record ThroughputMeasurement(long UploadBytesPerSecond, long DownloadBytesPerSecond, long TotalUploadedBytes, long TotalDownloadedBytes, TimeSpan TotalElapsed)
{
    /// <summary>
    /// 0 bps meaning could not be measured
    /// </summary>
    public static readonly ThroughputMeasurement Empty = new(0, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// 1 slow - 5 fast.
    /// </summary>
    public int ConnectionRating1to5
    {
        get
        {
            // The slower direction decides the rating. Example: 500 KiB/s up and 3 MiB/s down
            // gives a bottleneck of 500 * 1024 bytes/s, so rating 2.
            long bottleneck = Math.Min(UploadBytesPerSecond, DownloadBytesPerSecond);
            // Thresholds are in KiB per second. A 0 on either side, as in Empty, yields rating 1.
            return bottleneck switch
            {
                < (300 * 1024) => 1,
                < (600 * 1024) => 2,
                < (1200 * 1024) => 3,
                < (2000 * 1024) => 4,
                _ => 5,
            };
        }
    }
}
