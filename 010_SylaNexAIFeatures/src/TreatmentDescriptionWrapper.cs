/*
 * Adapts a lightweight TreatmentDescription to IAITreatment, using an optional caller-supplied
 * tooth list in place of the full treatment's teeth. The identity and path members read straight
 * from the description. The scan helper is built once, on first access, from both jaws' scan paths
 * and the tooth list. No full treatment is held, so GetFullTreatment returns null.
 */
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SylaNex.AIFeatures;

internal class TreatmentDescriptionWrapper : IAITreatment
{
    private TreatmentDescription _treatment;
    /// <summary>
    /// Null when the caller gave no teeth; the scan helper then gets an empty tooth list and
    /// IsMultidie is false.
    /// </summary>
    private IList<ToothWorkReduced>? _teeth;
    private TreatmentScanHelper? _scanHelper;

    public TreatmentDescriptionWrapper(TreatmentDescription treatment, IList<ToothWorkReduced>? teeth = null)
    {
        _treatment = treatment;
        _teeth = teeth;
    }

    public long RecordId => _treatment.RecordId;

    public string ProjectId => _treatment.GetProjectId();

    public Guid? ProjectGuid => _treatment.ProjectGUID;

    public string? ImportedOrderId => _treatment.ImportedOrderId;

    /// <summary>
    /// Created on the first read and reused afterwards, so later changes on disk or to the teeth
    /// are not picked up.
    /// </summary>
    public TreatmentScanHelper ScanHelper => _scanHelper ??= CreateScanHelper();

    private TreatmentScanHelper CreateScanHelper()
    {
        (IReadOnlyCollection<string> upperJawScanFiles, IReadOnlyCollection<string> lowerJawScanFiles) = this.GetBothJawScanPaths();

        return new TreatmentScanHelper(upperJawScanFiles, lowerJawScanFiles, Teeth?.Select(x => (x.ToothId, x.WorkTypeString)).ToList() ?? new());
    }

    public string GetProjectAbsolutePath() => _treatment.FullPath;

    public Treatment? GetFullTreatment() => null;

    public IList<ToothWorkReduced>? Teeth => _teeth;

    /// <summary>
    /// Each ToothId must be a numeric string, or int.Parse throws; for example "49" gives true and
    /// "48" gives false.
    /// </summary>
    public bool IsMultidie => Teeth?.Any(x => int.Parse(x.ToothId) > 48) ?? false;
}
