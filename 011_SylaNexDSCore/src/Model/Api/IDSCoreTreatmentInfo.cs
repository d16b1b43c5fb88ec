using System.Collections.Generic;

namespace SylaNex.DSCore.Model.Api;

/// <summary>
/// Contract for one treatment section of a scan case. The default members cover the common
/// single-tooth case.
/// </summary>
public interface IDSCoreTreatmentInfo
{
    /// <summary>
    /// The list of teeth that are affected by this treatment.
    /// </summary>
    public List<int> GetToothNumbers();

    /// <summary>
    /// Identifies the treatment type, e.g. WORKING_MODEL for working models.
    /// </summary>
    public string GetServiceName();

    /// <summary>
    /// By default the service name is the only name tried when looking up a mapping.
    /// </summary>
    public IList<string> GetPossibleMappingNames()
    {
        return new List<string> { GetServiceName() };
    }
        
    /// <summary>
    /// Empty by default, meaning there are no nested treatment sections.
    /// </summary>
    public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups()
    {
        return [];
    }

    /// <summary>
    /// True if the restoration type is one where the same restoration naturally applies for all teeth on a jaw.
    /// For example, a full-arch framework. But not, for example, a multi-unit bridge that spans only part of the arch (since the other
    /// part of the arch may have a completely different restoration).
    /// These restorations will be combined into a single database object (rather than creating one per tooth).
    /// This method won’t be called for any restorations for which IsDatabaseObjectCreationEnabled is false.
    /// </summary>
    public bool IsJawBasedRestoration()
    {
        return false;
    }

    /// <summary>
    /// If IsJawBasedRestoration is true, return the jaw of this restoration. This method won’t be called for any restorations for which IsDatabaseObjectCreationEnabled or IsJawBasedRestoration is false.
    /// </summary>
    public Jaw GetAffectedJaw() => Jaw.None;

    /// <summary>
    /// Note key to use instead of the default if the treatment groups children together to a notes entry, e.g. for a single tooth anatomy this is "ScanImport06.Notes.ANATOMY_INDIVIDUAL.Treatments.Action".
    /// </summary>
    public string? GetTreatmentGroupNoteKey() => null;
}
