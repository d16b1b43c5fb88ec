/*
 * Shared WPF binding converters. Most turn a value into localized text by adding a translation key
 * prefix to its string form. The rest format durations, turn UTC times into local time, scale byte
 * counts to kilobytes, and build preview link labels. Null input gives null in every converter
 * except the duration converter.
 */
using System;
using System.Windows.Data;
using DentalConfig;
using DentalConfig.Converters;
using SylaNex.AIFeatures.ViewModels;
using SylaNex.AIFeatures.Utilities;

namespace SylaNex.AIFeatures.Views;

internal static class ValueConverters {
    /// <summary>
    /// For example, a value whose ToString is Foo is looked up as AIDesign.Operations.Foo.
    /// </summary>
    public static readonly IValueConverter OperationIdTranslationConverter = new GenericValueConverter(
        (value, _, _, _) => value == null ? null : Translate(value, "AIDesign.Operations."));

    public static readonly IValueConverter OperationStatusTranslationConverter = new GenericValueConverter(
        (value, _, _, _) => value == null ? null : Translate(value, "AIDesign.CloudOperationStatus."));

    public static readonly IValueConverter OperationFaultCodeTranslationConverter = new GenericValueConverter(
        (value, _, _, _) => value == null ? null : Translate(value, "AIDesign.CloudOperationFaultCode."));

    public static readonly IValueConverter AIDesignOperationStatusTranslationConverter = new GenericValueConverter(
        (value, _, _, _) => value == null ? null : Translate(value, "AIDesign.AIDesignOperationStatus."));

    /// <summary>
    /// A null duration still goes to FormatDuration, so the formatter decides what an absent value
    /// shows; values that are not a TimeSpan give null.
    /// </summary>
    public static readonly IValueConverter DurationTranslationConverter = new GenericValueConverter(
        (value, _, _, _) => value switch {
            TimeSpan ts => DurationDisplay.FormatDuration(ts),
            null => DurationDisplay.FormatDuration(null),
            _ => null,
        });

    public static readonly IValueConverter AIFeaturesStatusTranslationConverter = new GenericValueConverter(
        (value, _, _, _) => value == null ? null : Translate(value, "AIDesign.AIFeaturesStatus."));

    public static readonly IValueConverter ConnectionRatingTranslationConverter = new GenericValueConverter(
        (value, _, _, _) => value == null ? null : Translate(value, "AIDesign.CloudSpeedMeasurement.Rating."));

    /// <summary>
    /// DateTime.ToLocalTime treats a value of Unspecified kind as UTC and returns a Local-kind
    /// value unchanged.
    /// </summary>
    public static readonly IValueConverter UtcToLocalTimeConverter = new GenericValueConverter(
        (value, _, _, _) => value is DateTime dt ? dt.ToLocalTime() : null);

    /// <summary>
    /// Integer division truncates, so 1536 gives 1 and 1023 gives 0. Only a boxed long matches; an
    /// int value gives null.
    /// </summary>
    public static readonly IValueConverter LongToKilobytesConverter = new GenericValueConverter(
        (value, _, _, _) => value is long byteValue ? byteValue / 1024 : null);

    public static readonly IValueConverter DesignPreviewLinkTranslationConverter = new GenericValueConverter(
        (value, _, _, _) => value is AIDesignPreviewViewModel.PreviewLink link
            ? link.IsBridge
                ? ConfigBase.Translation.StringFormat("AIDesign.AIDesignPreviewView.BridgeLinkTextFormat", link.Id)
                : ConfigBase.Translation.StringFormat("AIDesign.AIDesignPreviewView.ToothLinkTextFormat", link.Id)
            : null);

    // Translates a key with the given prefix; falls back to the raw key so unknown values still render.
    private static string Translate(object key, string prefix) {
        // The null-conditional only guards this line. The fallback key.ToString() is safe to reach
        // because every caller returns null for a null value before calling.
        var translationKey = prefix + (key?.ToString());
        string translatedText = null;
        return ConfigBase.Translation.TryTranslate(translationKey, ref translatedText)
            ? translatedText
            : key.ToString();
    }
}
