/*
 * Builds note entries from an object by reflecting over its public properties and handling each
 * one that carries an AddToNotesAttribute. A property that names a converter type goes to that
 * converter, which may call back into this service for nested objects. Every other property
 * becomes one translated line of text. Results carry the caller's affected teeth and the
 * attribute, and a message is added only once per call.
 */
using DentalConfig;
using log4net;
using System.Reflection;
using static System.Activator;

namespace SylaNex.DSCore.FormatConversion
{
    /// <summary>
    /// Uses custom attributes to determine the properties of a class to include in notes.
    /// </summary>
    internal class NotesAttributeParserService
    {
        private static readonly ILog _logger = LogManager.GetLogger("ScanImport06");
        private readonly ITranslationProvider _translations;

        public NotesAttributeParserService(ITranslationProvider translations)
        {
            _translations = translations;
        }

        public List<AddToNotesResult> GetNotes(object? treatmentInfo, string serviceName, List<int> affectedTeeth)
        {
            List<AddToNotesResult> results = new List<AddToNotesResult>();
            if (treatmentInfo is null) { return results; }

            PropertyInfo[] members = treatmentInfo.GetType().GetProperties();

            foreach (PropertyInfo member in members)
            {
                // Only the first AddToNotesAttribute on a property is used.
                AddToNotesAttribute? annotation = member.GetCustomAttributes<AddToNotesAttribute>().FirstOrDefault();
                if (annotation is null) { continue; }

                object? value = member.GetValue(treatmentInfo, null);

                // Check if a specific converter is specified
                if (annotation.Converter is not null)
                {
                    try
                    {
                        // Activator.CreateInstance needs a public parameterless constructor, and a
                        // created type that is not an IPropertyToNotesConverter is ignored without
                        // a log entry.
                        IPropertyToNotesConverter? converter = CreateInstance(annotation.Converter) as IPropertyToNotesConverter;
                        if (converter is not null)
                        {
                            var convertedResults = converter.Convert(serviceName, member.Name, value, annotation, affectedTeeth);
                            results.AddRange(convertedResults);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including exceptions thrown inside the converter itself, is
                        // logged and costs only this property's notes.
                        _logger.Error($"Could not use converter for service '{serviceName}' and property '{member.Name}'.");
                    }

                    // Once a converter is named, the property never reaches the plain text
                    // handling below, whether or not the converter produced anything.
                    continue;
                }

                // If no explicit converter could be used, fall back to plain Note handling
                if (annotation.HideIfValueIsNull && value is null) { continue; }
                
                // The description key comes from TranslationKeyForDescription, then
                // TranslationKey, then the default ScanImport06.Notes.{service}.{property}.
                string translationDescriptionKey = !string.IsNullOrEmpty(annotation.TranslationKeyForDescription) ? annotation.TranslationKeyForDescription :
                    !string.IsNullOrEmpty(annotation.TranslationKey) ? annotation.TranslationKey : $"ScanImport06.Notes.{serviceName}.{member.Name}";

                string valueString = value?.ToString() ?? string.Empty;
                // A null value takes its text from the fallback key when one is configured; only
                // otherwise does TranslateValue look up a text per value.
                if (value is null && annotation.FallbackTranslationKeyForValueIfNull is not null) 
                {
                    string fallbackKey = annotation.FallbackTranslationKeyForValueIfNull;
                    bool hasFallback = _translations.TryTranslate(fallbackKey, ref valueString);
                    if(!hasFallback) 
                    {
                        _logger.Error($"No translation provided for value '{value}' of treatment option '{fallbackKey}'.");
                    }
                }
                else if (annotation.TranslateValue)
                {
                    string sourceValue = value is null ? "NULL" : (value.ToString() ?? string.Empty);
                    string valueTranslationKeyPrefix = !string.IsNullOrEmpty(annotation.TranslationKey) ? annotation.TranslationKey : $"ScanImport06.Notes.{serviceName}.{member.Name}";
                    // For example, service Crown, property Margin, value Deep and no
                    // TranslationKey give ScanImport06.Notes.Crown.Margin.Value.Deep, and a null
                    // value uses the segment NULL.
                    valueTranslationKeyPrefix = $"{valueTranslationKeyPrefix}.Value.{sourceValue}";

                    bool hasTranslation = _translations.TryTranslate(valueTranslationKeyPrefix, ref valueString);
                    if (!hasTranslation)
                    {
                        _logger.Error($"No translation provided for value '{value}' of treatment option '{valueTranslationKeyPrefix}'.");
                    }
                }
                
                // The value text is passed as the format argument of the description translation.
                string translation = _translations.StringFormat(translationDescriptionKey, valueString);

                // A result equal to the key counts as a missing translation, and the note falls
                // back to "PropertyName: value".
                if (translation == translationDescriptionKey)
                {
                    _logger.Error("No translation provided for treatment option '" + translationDescriptionKey + "'.");
                    translation = $"{member.Name}: {valueString}";
                }

                // Skips a message already present among this call's results, including results
                // returned by converters earlier in the loop.
                if (!results.Any(n => n.Message == translation))
                {
                    var result = new AddToNotesResult
                    {
                        Message = translation,
                        AffectedTeeth = affectedTeeth,
                        Attribute = annotation
                    };
                    results.Add(result);
                }
            }

            return results;
        }
    }
}
