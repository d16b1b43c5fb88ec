using System;

namespace SylaNex.DSCore.FormatConversion;

/// <summary>
/// Marks a model property for the notes. When Converter is set, that type produces the note
/// entries.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class AddToNotesAttribute : Attribute
{
    /// <summary>
    /// If true, the foreign value is simply translated into the default translation format "CaseImport.KeyValue.Foreign";
    /// </summary>
    public bool TranslateValue { get; set; }

    /// <summary>
    /// Value used in conjunction with TranslateValue. A translation format "CaseImport.KeyValue.Foreign" is used per default. If this value is set, it is used as translation format instead.
    /// </summary>
    /// <example>DSCore.Case.User.GivenName</example>
    public string? TranslationKey { get; set; }

    /// <summary>
    /// A translation string the should be used instead of the default "CaseImport.NotesForeignKeyValue.Foreign" string.
    /// This one is used in conjunction with TranslateValue and allows to store the property name in a seperate place. So save a value "Mustermann" whose name is "DSCore.Case.User.FamilyName".
    /// Passing this key, you may create a notes entry at the end in the form "CaseImport.NotesForeignKeyValue.Foreign" with [PROPERTY = "FamilyName"], [VALUE = "Mustermann"] .
    /// </summary>
    public string? TranslationKeyForDescription { get; set; }

    public Type? Converter { get; set; }

    public NoteAssignmentMode NoteAssignmentMode { get; set; }

    public string? FallbackTranslationKeyForValueIfNull { get; set; }

    /// <summary>
    /// True by default, so null values produce no note unless a property opts out. Connector opts
    /// out and uses a fallback key.
    /// </summary>
    public bool HideIfValueIsNull { get; set; } = true;
}
