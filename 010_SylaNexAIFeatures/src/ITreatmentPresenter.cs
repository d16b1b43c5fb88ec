using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures;

/// <summary>
/// The host's way to show treatments that notifications point at.
/// </summary>
public interface ITreatmentPresenter
{
    void ShowTreatmentsInLoadDialog(IReadOnlyList<long> treatmentIds);

    void LoadTreatmentClosingLoadDialogIfOpen(Treatment treatment);
}
