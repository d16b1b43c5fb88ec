using System.Collections.Generic;

namespace SylaNex.DSCore.FormatConversion;

/// <summary>
/// One note produced by a converter. Attribute defaults to a new instance with default settings, so
/// it is non-null unless explicitly set to null.
/// </summary>
public class AddToNotesResult
{
    /// <summary>
    /// Information that should be added to the notes of a database object.
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// Use this to set the AffectedTeeth property generated output to a value deviating from the teeth affected by the current producing object.
    /// E.g. to module a single tooth restoration anatomy operation separately and have that operation affect a different tooth then the object it is in. 
    /// </summary>
    public List<int>? AffectedTeeth { get; set; }

    /// <summary>
    /// This attribute defines how the note was assigned, add need for special handling.
    /// If it is null, the note should be left as is (for already translated notes).
    /// If it is not null, any special handling should be added.
    /// </summary>
    public AddToNotesAttribute Attribute { get; set; } = new();
}
