using DentalConfig.ComponentModel;
using DentalData;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;

/// <summary>
/// A filter that can be used for the filtering of selectable prosthetic systems and their prosthetics in the selection menu of the <see cref="MarkerMatchingMainModel"/>.
/// </summary>
public interface IImplantConfigFilterModel
{
    /// <summary>
    /// A special filtering predicate that servers to filter a number of <see cref="ImplantConfig"/>'s during the prosthetic selection.
    /// </summary>
    Func<ImplantConfig, bool> FilterPredicate { get; set; }

    /// <summary>
    /// Whether this particular filter model can be disabled.
    /// For example, a full text search filter should only be deactivateable, when all other filters that can be deactivated are set to a state that will already disable the full text filter. Therefore, it should not be actively deactivatable by the user.
    /// </summary>
    bool CanBeDisabled { get; }
}

public class ImplantConfigFilterModelBase : NotifyPropertyChangedBase, IImplantConfigFilterModel
{
    /// <summary>
    /// Fixed at construction and exposed read-only through CanBeDisabled, so the choice cannot
    /// change later.
    /// </summary>
    private readonly bool canBeDisabled;
    
    /// <inheritdoc cref="IImplantConfigFilterModel.FilterPredicate"/>
    public Func<ImplantConfig, bool> FilterPredicate { get; set; }
    
    /// <inheritdoc cref="IImplantConfigFilterModel.CanBeDisabled"/>
    public bool CanBeDisabled => canBeDisabled;
    
    public ImplantConfigFilterModelBase(bool canBeDisabled = true)
    {
        this.canBeDisabled = canBeDisabled;
        // An accept-all default, so a new filter excludes nothing and FilterPredicate is non-null
        // right after construction. A combined filter only narrows once a real predicate is
        // assigned.
        FilterPredicate = _ => true;
    }
}
