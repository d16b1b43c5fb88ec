/*
 * Internal contract for toggling hidden-surface display per tooth part, refreshing the jaw mesh,
 * initializing visualizers for a jaw, and clearing.
 */
namespace DentalProcessorControls
{
    using DentalData;

    internal interface IHiddenSurfaceVisualization
    {
        void VisualizeHiddenSurfaces(ToothPart p, bool on);
        void UpdateJawHiddenSurfaceScanMesh();
        void InitReconstructionVisualizers(Jaw jaw);
        void DisableAll();
        void Clear();
    }
}
