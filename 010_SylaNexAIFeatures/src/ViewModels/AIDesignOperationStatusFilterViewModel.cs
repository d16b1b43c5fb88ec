using System.Collections.ObjectModel;
using System.Collections.Specialized;
using SylaNex.DataAccess.Model.Treatment;
using GalaSoft.MvvmLight;

namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// Observes the treatments' status sources. Ongoing means uploading, starting or running; a status
/// becomes available when the first treatment takes it.
/// </summary>
internal class AIDesignOperationStatusFilterViewModel : ViewModelBase, IAIDesignOperationStatusFilter
{
    /// <summary>
    /// ShowOngoing gates only these statuses; Completed is gated by ShowCompleted, and every other
    /// status is always shown.
    /// </summary>
    private static readonly AIDesignOperationStatus[] OngoingStatuses =
        [AIDesignOperationStatus.UploadPending, AIDesignOperationStatus.Queued, AIDesignOperationStatus.Starting, AIDesignOperationStatus.Running, AIDesignOperationStatus.InProgress];

    private readonly ObservableCollection<TreatmentDescription> _treatments;
    /// <summary>
    /// The sources whose StatusChanged is subscribed; as a set, each source is subscribed at most
    /// once.
    /// </summary>
    private readonly HashSet<IAIDesignOperationStatusSource> _sources = [];
    private bool _showOngoing = true;
    private bool _showCompleted = true;
    private bool _isDeletedProjectsShown;

    public AIDesignOperationStatusFilterViewModel(ObservableCollection<TreatmentDescription> treatments, bool isDeletedProjectsShown)
    {
        _treatments = treatments;
        _isDeletedProjectsShown = isDeletedProjectsShown;
        _treatments.CollectionChanged += OnTreatmentsChanged;
        // The first Reset subscribes to the sources already present and raises FilterChanged once.
        OnTreatmentsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    /// <summary>
    /// The empty delegate lets the events be raised without a null check.
    /// </summary>
    public event EventHandler FilterChanged = delegate { };

    public event EventHandler<AIDesignOperationStatus> StatusBecameAvailable = delegate { };

    public bool ShowOngoing { get => _showOngoing; set { if (Set(ref _showOngoing, value)) FilterChanged(this, EventArgs.Empty); } }

    public bool ShowCompleted { get => _showCompleted; set { if (Set(ref _showCompleted, value)) FilterChanged(this, EventArgs.Empty); } }

    public bool IsDeletedProjectsShown { get => _isDeletedProjectsShown; set { if (Set(ref _isDeletedProjectsShown, value)) FilterChanged(this, EventArgs.Empty); } }

    public bool Accepts(TreatmentDescription treatment)
    {
        // With IsDeletedProjectsShown off, a treatment whose Moonlighting is 1 is rejected before
        // its status is looked at.
        if (!_isDeletedProjectsShown && treatment.Moonlighting == 1)
            return false;
        // A treatment without a status source is accepted.
        if (treatment.AIDesignStatus is not IAIDesignOperationStatusSource source)
            return true;
        return source.Status == AIDesignOperationStatus.Completed ? _showCompleted
            : !OngoingStatuses.Contains(source.Status) || _showOngoing;
    }

    public void Dispose()
    {
        _treatments.CollectionChanged -= OnTreatmentsChanged;
        foreach (var source in _sources)
            source.StatusChanged -= OnSourceStatusChanged;
        _sources.Clear();
    }

    private void OnTreatmentsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // The set is rebuilt from the whole collection on every change, so the event arguments are
        // not read and Reset and item changes are handled alike.
        var current = _treatments.Select(x => x.AIDesignStatus).OfType<IAIDesignOperationStatusSource>().ToHashSet();
        // ToList takes the difference before _sources changes; Except is lazy and would otherwise
        // enumerate the set while it is modified.
        foreach (var gone in _sources.Except(current).ToList())
        {
            gone.StatusChanged -= OnSourceStatusChanged;
            _sources.Remove(gone);
        }
        foreach (var added in current.Except(_sources).ToList())
        {
            added.StatusChanged += OnSourceStatusChanged;
            _sources.Add(added);
        }
        FilterChanged(this, EventArgs.Empty);
    }

    private void OnSourceStatusChanged(object sender, EventArgs e)
    {
        // A status becomes available when exactly one source holds it, the one that just changed.
        // With two sources Running, one moving to Completed raises the event for Completed.
        if (sender is IAIDesignOperationStatusSource source && _sources.Count(x => x.Status == source.Status) == 1)
            StatusBecameAvailable(this, source.Status);
        FilterChanged(this, EventArgs.Empty);
    }
}
