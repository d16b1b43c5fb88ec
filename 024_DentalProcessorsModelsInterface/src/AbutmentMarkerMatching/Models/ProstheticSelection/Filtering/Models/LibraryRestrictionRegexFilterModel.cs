/*
 * Base filter with a caller-chosen disable flag; its predicate starts by accepting every config.
 */
namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;

public class LibraryRestrictionRegexFilterModel : ImplantConfigFilterModelBase
{
    public LibraryRestrictionRegexFilterModel(bool canBeDisabled) : base(canBeDisabled) { }
}
