/*
 * Adapts a fully loaded Treatment to IAITreatment by passing every member through to it. The scan
 * helper is built lazily, once, from both jaws' scan paths and the treatment's tooth list.
 * GetFullTreatment returns the wrapped object itself.
 */
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;
using SylaNex.DentalObjects.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SylaNex.AIFeatures;

internal class TreatmentWrapper : IAITreatment
{
    private Treatment _treatment;
    private TreatmentScanHelper? _scanHelper;

    public TreatmentWrapper(Treatment treatment)
    {
        _treatment = treatment;
    }

    public long RecordId => _treatment.RecordId;

    public string ProjectId => _treatment.GetProjectId();

    public Guid? ProjectGuid => _treatment.ProjectGUID;

    public string? ImportedOrderId => _treatment.ImportedOrderId;

    /// <summary>
    /// Built on the first read and cached, so tooth changes made afterwards are not seen by the
    /// helper.
    /// </summary>
    public TreatmentScanHelper ScanHelper => _scanHelper ??= CreateScanHelper();

    private TreatmentScanHelper CreateScanHelper()
    {
        (IReadOnlyCollection<string> upperJawScanFiles, IReadOnlyCollection<string> lowerJawScanFiles) = this.GetBothJawScanPaths();

        return new TreatmentScanHelper(upperJawScanFiles, lowerJawScanFiles, _treatment.ToothList.Select(x => (x.ToothId, x.WorkTypeString)));
    }

    public string GetProjectAbsolutePath() => _treatment.GetProjectAbsolutePath();

    public Treatment? GetFullTreatment() => _treatment;

    /// <summary>
    /// Calls GetAsToothWorkReducedList on every read instead of caching the result.
    /// </summary>
    public IList<ToothWorkReduced>? Teeth => _treatment.GetAsToothWorkReducedList();

    public bool IsMultidie => _treatment.IsMultiDieTreatment;
}
