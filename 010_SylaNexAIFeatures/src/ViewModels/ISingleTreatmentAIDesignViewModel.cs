using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// AI design of the treatment open in the host.
/// </summary>
public interface ISingleTreatmentAIDesignViewModel : IDisposable
{
    void DesignIfEligible(Treatment treatment);

    Task RequestDesign(Treatment treatment);
}
