/*
 * Measures upload and download rates against a gRPC monitoring service by timing repeated calls.
 * MeasureThroughput first sends a random payload of uploadSize bytes, then requests downloadSize
 * bytes back, each timed by Measure over the given iterations. It turns bytes over elapsed seconds
 * into rates, records them as error-reporting metadata in KB and returns them.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using Solveren.Rpc.Monitoring.V1;
using Google.Protobuf;
using Grpc.Core;
using Grpc.Net.Client;
using welnodor.Maintenance;
using System.Globalization;

namespace SylaNex.AIFeatures.CloudOperations.Availability;

internal class ConnectivityGauge : IGrpcClient<ConnectivityGauge>
{
    /// <summary>
    /// Timings under one millisecond give a rate of 0 instead of a division by a tiny or zero
    /// duration.
    /// </summary>
    const double MinMeasurableElapsedSeconds = 1.0 / 1000;

    readonly MonitoringService.MonitoringServiceClient _monitoringServiceClient;

    public ConnectivityGauge(CallInvoker invoker)
    {
        _monitoringServiceClient = new(invoker);
    }

    public static ConnectivityGauge Create(CallInvoker invoker) => new(invoker);

    /// <summary>
    /// Measure upload and download speeds.
    /// </summary>
    /// <param name="uploadSize">length of sent bytes in each iteration</param>
    /// <param name="downloadSize">length of received bytes in each iteration</param>
    /// <param name="iterations">number of iterations</param>
    /// <param name="cancellationToken">stops the operation</param>
    public async Task<ThroughputMeasurement> MeasureThroughput(int uploadSize, int downloadSize, int iterations, CancellationToken cancellationToken = default)
    {
        // Each size and the iteration count must be at least 1, or ArgumentOutOfRangeException is
        // thrown before any call.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(uploadSize, 0);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(downloadSize, 0);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(iterations, 0);

        SolverenAppInfo.StatisticsLogUsage("CloudMeasureThroughput");

        var payload = new byte[uploadSize];
        Random.Shared.NextBytes(payload);
        // UnsafeWrap wraps the buffer without copying, and the same request is resent in every
        // iteration; upload fully finishes before download starts.
        TimeSpan elapsedUpload = await Measure(new MeasureThroughputRequest { Payload = UnsafeByteOperations.UnsafeWrap(payload.AsMemory()) }, iterations, cancellationToken);
        TimeSpan elapsedDownload = await Measure(new MeasureThroughputRequest { RxPayloadLength = downloadSize }, iterations, cancellationToken);

        // Example: 65536 bytes, 4 iterations, 0.5 s gives 262144 / 0.5 = 524288 bytes per second,
        // truncated to long; totals multiply as long to avoid int overflow.
        ThroughputMeasurement measurement = new(
            elapsedUpload.TotalSeconds < MinMeasurableElapsedSeconds ? 0 : (long)((double)uploadSize * iterations / elapsedUpload.TotalSeconds),
            elapsedDownload.TotalSeconds < MinMeasurableElapsedSeconds ? 0 : (long)((double)downloadSize * iterations / elapsedDownload.TotalSeconds),
            (long)uploadSize * iterations, (long)downloadSize * iterations,
            elapsedUpload + elapsedDownload);

        var ts = DateTime.UtcNow;

        // Integer division by 1024 reports values under 1 KB as 0; the timestamp is UTC, formatted
        // with invariant culture.
        DentalConfig.ErrorReporting.AddMetaData("DentalCADRPC_LastThroughputMeasurementUploadKBytesPerSecond", (measurement.UploadBytesPerSecond / 1024).ToString());
        DentalConfig.ErrorReporting.AddMetaData("DentalCADRPC_LastThroughputMeasurementUploadedKBytes", (measurement.TotalUploadedBytes / 1024).ToString());
        DentalConfig.ErrorReporting.AddMetaData("DentalCADRPC_LastThroughputMeasurementDownloadKBytesPerSecond", (measurement.DownloadBytesPerSecond / 1024).ToString());
        DentalConfig.ErrorReporting.AddMetaData("DentalCADRPC_LastThroughputMeasurementDownloadKBytes", (measurement.TotalDownloadedBytes / 1024).ToString());
        DentalConfig.ErrorReporting.AddMetaData("DentalCADRPC_LastThroughputMeasurementTime", ts.ToString(DentalConfig.ErrorReporting.DateTimeStampStringFormat, CultureInfo.InvariantCulture));

        // Reached only when both phases complete; cancellation or RPC errors propagate and skip
        // this log.
        SolverenAppInfo.StatisticsLogUsage("CloudMeasureThroughput.Success");

        return measurement;
    }

    private async Task<TimeSpan> Measure(MeasureThroughputRequest request, int iterations, CancellationToken cancellationToken)
    {
        // One stopwatch runs only around each awaited call, so its Elapsed is the summed call time
        // across iterations.
        var stopwatch = new Stopwatch();
        for (int i = 0; i < iterations; ++i)
        {
            stopwatch.Start();
            await _monitoringServiceClient.MeasureThroughputAsync(request, cancellationToken: cancellationToken);
            stopwatch.Stop();
        }
        return stopwatch.Elapsed;
    }

    public void Dispose()
    {
    }
}
