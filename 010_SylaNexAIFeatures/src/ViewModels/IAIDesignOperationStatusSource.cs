using SylaNex.AIFeatures.CloudOperations;
using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// The AI design status of one treatment, as the host's treatment lists show it.
/// </summary>
public interface IAIDesignOperationStatusSource
{
    event EventHandler<EventArgs> StatusChanged;

    event EventHandler<EventArgs> ExpectedFinishTimeChanged;

    long TreatmentRecordId { get; }

    TreatmentDescription Treatment { get; }

    AIDesignOperationStatus Status { get; }

    DateTime? OperationStartTime { get; }

    DateTime? ExpectedFinishTime { get; }

    Task Initialize();

    void RefreshEstimatedRemainingDuration();

    bool RegistersWatchersWith(ICloudOperationWatcherManager watcherManager);
}
