/*
 * Builds a bite-opening model from a given jaw through one factory method.
 */
namespace DentalProcessorControls.BiteOpening.Services
{
    using DentalData;
    using DentalProcessorControls.BiteOpening.Models;

    public interface IBiteOpeningModelFactoryService
    {
        BiteOpeningModel Create(IJaw jaw);
    }
}
