/*
 * Declares loading an implant part from a config into a scene as a given part type, returning the
 * ToothPart, and a reload call driven by a ReloadImplantPartModel.
 */
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services
{
    public interface ILoadImplantPartsService
    {
        ToothPart LoadImplantPart(ImplantConfig config, Scene scene, ToothPartType type);

        /// <summary>
        /// Takes the same model type that the IReloadImplantPartHandler callbacks receive.
        /// </summary>
        void ReloadImplantPartIfExpectedAndMissing(ReloadImplantPartModel model);
    }
}
