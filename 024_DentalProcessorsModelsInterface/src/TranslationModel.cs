namespace DentalProcessors.Models.Interface;

/// <summary>
/// Model to use for translated database contents.
/// </summary>
/// <remarks>
/// Initializes a new instance of the <see cref="TranslationModel{TValue}"/>.
/// </remarks>
/// <param name="Value">Value to display in the UI.</param>
/// <param name="TranslationKey">Key of the database string linking to translation.</param>
public record TranslationModel<TValue>(TValue Value, string TranslationKey);
