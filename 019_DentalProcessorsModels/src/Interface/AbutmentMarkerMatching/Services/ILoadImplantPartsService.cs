/*
 * Loads a library part of a given type into a scene and reloads a missing part onto a tooth.
 */
using DentalBaseDotNet;
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services
{
    public interface ILoadImplantPartsService
    {
        ToothPart LoadImplantPart(ImplantConfig config, Scene scene, ToothPartType type);

        void ReloadImplantPartIfExpectedAndMissing(ReloadImplantPartModel model);
    }
}
