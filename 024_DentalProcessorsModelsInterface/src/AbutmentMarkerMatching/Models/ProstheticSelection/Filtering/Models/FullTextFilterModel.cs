namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;

/// <summary>
/// A model for the search string filter in the restoration selection.
/// Can only search for the name of the prosthetic (i.e. the ChildConfigName) since that is the only searchable string that the library library part relevant to the Configs displayed here has.
/// </summary>
public class FullTextFilterModel : ImplantConfigFilterModelBase
{
    /// <summary>
    /// The string that is used to filter the prosthetics.
    /// Does not have any effect by simply changing, as this string is only used when the user presses enter or after a typical delay without input.
    /// </summary>
    public string? SearchString { get; set; }
    
    /// <summary>
    /// The string that is to be used for the Filtering after User input. 
    /// </summary>
    public string? AppliedSearchString { get; set; } = null;

    /// <summary>
    /// Both strings start null and the inherited predicate accepts every config, so an untouched
    /// search hides nothing. Editing SearchString alone changes nothing until AppliedSearchString
    /// is set.
    /// </summary>
    public FullTextFilterModel() : base(canBeDisabled: true) { }
}
