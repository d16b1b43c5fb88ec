/*
 * Settings for the cloud operation monitor: an optional execution timeout and a parallel
 * calculation limit.
 */
namespace SylaNex.AIFeatures.CloudOperations;

using System;

internal class CloudOperationMonitorOptions
{
    public TimeSpan? OperationExecutionTimeout { get; set; }
    public int MaxParallelCalculations { get; set; }
}
