/*
 * Record wrapping a settable, nullable CancellationTokenSource; every holder of one instance sees
 * a replaced source.
 */
using System.Threading;

namespace DentalProcessorControls.SmileDesign.ViewModels;

public record SharedCancellationTokenSource
{
    public CancellationTokenSource? CancellationTokenSource { get; set; }
}
