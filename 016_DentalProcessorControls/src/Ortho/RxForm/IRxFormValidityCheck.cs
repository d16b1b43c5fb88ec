/*
 * Checks an Rx form for teeth that the jaw lacks, then lets a caller choose to cancel the import
 * or ignore those teeth.
 */
using DentalData.SolverenOrtho.Model;
using System.Collections.Generic;

namespace DentalProcessorControls.Ortho.RxForm;

public interface IRxFormValidityCheck
{
    bool AreTeethInRxFormButNotInJaw(DentalData.SolverenOrtho.Model.RxForm rxForm, out IReadOnlyList<int> teethInRxButNotInJaw);

    SelectedResolution ResolveTeethInRxFormButNotInJaw(IReadOnlyList<int> teethInRxButNotInJaw);

    public enum SelectedResolution
    {
        CancelImport,
        IgnoreInvalidTeeth,
    }
}
