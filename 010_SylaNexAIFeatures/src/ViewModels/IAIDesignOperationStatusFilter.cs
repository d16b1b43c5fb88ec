using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// Filters treatments by their AI design status (ongoing or completed) and by deletion, and tells
/// when treatments of a status become available.
/// </summary>
public interface IAIDesignOperationStatusFilter : IDisposable
{
    event EventHandler FilterChanged;

    event EventHandler<AIDesignOperationStatus> StatusBecameAvailable;

    bool ShowOngoing { get; set; }

    bool ShowCompleted { get; set; }

    bool IsDeletedProjectsShown { get; set; }

    bool Accepts(TreatmentDescription treatment);
}
