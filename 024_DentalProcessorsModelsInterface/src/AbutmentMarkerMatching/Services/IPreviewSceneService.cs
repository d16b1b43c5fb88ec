/*
 * Declares two updates that each apply an implant config to a given preview scene, one for
 * matching and one for the prosthetic preview.
 */
using DentalData;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services
{
    public interface IPreviewSceneService
    {
        void UpdatePreviewForMatching(Scene previewScene, ImplantConfig implantConfig);

        void UpdateProstheticPreview(Scene previewScene, ImplantConfig implantConfig);
    }
}
