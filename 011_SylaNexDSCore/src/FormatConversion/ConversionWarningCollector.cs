using System.Collections.Generic;
using System.Linq;
using System.Text;
using DentalConfig;

namespace SylaNex.DSCore.FormatConversion;

/// <summary>
/// Collects warnings that arose while converting a scan case. These can then be "flushed" as a string using ToNotes().
/// </summary>
internal class ConversionWarningCollector
{
    private readonly ITranslationProvider _translationProvider;
    /// <summary>
    /// Keyed by tooth number. Each tooth's messages keep insertion order and skip duplicates.
    /// </summary>
    private readonly Dictionary<int, List<string>> _toothSpecificWarnings = new();
    private readonly List<string> _generalWarnings = new();
    private readonly List<IEnumerable<string>> _warningGroups = new();

    public ConversionWarningCollector(ITranslationProvider translationProvider)
    {
        _translationProvider = translationProvider;
    }

    public void AddRemarkToEachTooth(string userFacingMessage, IEnumerable<int> toothNumbers)
    {
        foreach (int toothNumber in toothNumbers)
        {
            AddRemarkToSingleTooth(userFacingMessage, toothNumber);
        }
    }

    /// <summary>
    /// Adding the same message twice to one tooth keeps one copy, while different teeth each keep
    /// their own.
    /// </summary>
    public void AddRemarkToSingleTooth(string userFacingMessage, int toothNumber)
    {
        if (!_toothSpecificWarnings.ContainsKey(toothNumber))
        {
            _toothSpecificWarnings.Add(toothNumber, new List<string>());
        }
        if (!_toothSpecificWarnings[toothNumber].Contains(userFacingMessage))
        {
            _toothSpecificWarnings[toothNumber].Add(userFacingMessage);
        }
    }

    /// <summary>
    /// Add a group of strings that will be combined as a group in the notes. The method will insert a blank line after the given strings.
    /// </summary>
    public void AddMessageGroup(IEnumerable<string> userFacingMessages)
    {
        // The sequence is stored as given and enumerated only in ToNotes. Groups are not
        // deduplicated.
        _warningGroups.Add(userFacingMessages);
    }

    public void AddRemark(string userFacingMessage)
    {
        if (!_generalWarnings.Contains(userFacingMessage))
        {
            _generalWarnings.Add(userFacingMessage);
        }
    }

    /// <summary>
    /// Output order is header, general remarks, a blank line, each group followed by a blank line,
    /// then teeth in ascending order. E.g. general "A" and tooth 21 with "B" and "C" gives header,
    /// A, blank, tooth 21 heading, B, C, blank.
    /// </summary>
    public string ToNotes()
    {
        // Only if not empty start with title
        if (_generalWarnings.Count == 0 && _toothSpecificWarnings.Count == 0 && _warningGroups.Count == 0)
        {
            return string.Empty;
        }

        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine(_translationProvider["ScanImport06.CaseImport.Remarks"]);
        foreach (string generalWarning in _generalWarnings)
        {
            stringBuilder.AppendLine(generalWarning);
        }
        // Insert blank line if tooth specific warnings follow to make it easier to distinguish them from general ones
        if (_generalWarnings.Count > 0)
        {
            stringBuilder.AppendLine();
        }

        foreach (var warningGroup in _warningGroups)
        {
            foreach (var messages in warningGroup)
            {
                stringBuilder.AppendLine(messages);
            }
            stringBuilder.AppendLine();
        }

        foreach (var warningGroup in _toothSpecificWarnings.OrderBy(t => t.Key))
        {
            // Tooth keys are shown in the configured dental notation rather than as stored.
            string displayedToothNumber = I18nProvider.GetToothNumberForDisplay(warningGroup.Key, Config.ApplicationSettings.DentalNotation);
            stringBuilder.AppendLine(_translationProvider.StringFormat("ScanImport06.CaseImport.RemarksForTooth", displayedToothNumber));
            stringBuilder.AppendLine(string.Join(Environment.NewLine, warningGroup.Value));
            stringBuilder.AppendLine();
        }

        return stringBuilder.ToString();
    }
}
