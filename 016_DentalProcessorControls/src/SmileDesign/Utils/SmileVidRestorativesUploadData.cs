using System.Collections.Generic;
using System.Linq;
using DentalData;

namespace DentalProcessorControls.SmileDesign.Utils;

/// <summary>
/// What the smile video generator uploads as the planned tooth setup: the restoratives and the gingiva of each jaw
/// (null where none is uploaded).
/// </summary>
public class SmileVidRestorativesUploadData
{
    public List<ToothPart> Restoratives { get; set; }

    public ToothPart UpperGingiva { get; set; }

    public ToothPart LowerGingiva { get; set; }

    /// <summary>
    /// For the session events: the uploaded restoratives by tooth number and part type, and which gingivae go along.
    /// </summary>
    public string GetSessionInfoStringThatDescribeRestoratives()
    {
        string restoratives = string.Join(", ", (Restoratives ?? new List<ToothPart>()).Select(part => $"{part.Tooth?.ToothNumber}:{part.PartType}"));
        return $"Restoratives=\"{restoratives}\", UpperGingiva=\"{UpperGingiva?.PartType}\", LowerGingiva=\"{LowerGingiva?.PartType}\"";
    }
}
