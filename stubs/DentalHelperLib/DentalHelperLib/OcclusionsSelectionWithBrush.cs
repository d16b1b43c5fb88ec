// Stand-in for the CAD host's DentalHelperLib.OcclusionsSelectionWithBrush: marks mesh areas of parts with a brush (the marking itself is the host's geometry kernel).
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public class OcclusionsSelectionWithBrush
    {
        public OcclusionsSelectionWithBrush(bool showSphere, int featureLabelMarker)
        {
        }

        // The marks kept in the part's texture coordinates and its deformation weights are the host's mesh data: nothing is kept here.
        public void RestoreDeformationWeightsFromTextureCoordinates(ToothPart part)
        {
        }

        public void StoreDeformationWeightsToTextureCoordinates(ToothPart part)
        {
        }

        public void RevisualizeAccordingDeformWeights(ToothPart part)
        {
        }

        public void Deselect(ToothPart part)
        {
        }

        public double BrushRadius { get; private set; }

        public bool Enabled { get; private set; } = true;

        public static FeatureLabel GetBrushSelectionFeatureLabelMarker() => FeatureLabel.None;

        // The marking is the host's kernel: no part is marked here.
        public static bool IsSomethingMarked(List<ToothPart> parts) => false;

        // Whether any part has a texture with pixels in the channel.
        public static bool AreHereActiveTextures(List<ToothPart> parts, int textureChannel)
            => parts != null && parts.Any(p => p.GetTexture(textureChannel) is Texture texture && !texture.IsNull);

        public void InitializeBrush(List<ToothPart> parts, Viewer viewer, DentalGUIHelper.ValueSlider radiusSlider)
        {
            BrushRadius = radiusSlider.Value ?? 0;
        }

        public void BrushRadiusChanged(Viewer viewer, double radius) => BrushRadius = radius;

        public void EnabeOrDisable(List<ToothPart> parts, bool enable) => Enabled = enable;

        public void DestroyBrush(List<ToothPart> parts, Viewer viewer)
        {
        }

        public void DeselectAll(List<ToothPart> parts)
        {
        }

        public void BackupAllWithBrushSelection(List<ToothPart> parts)
        {
        }

        public void OnUndoRedo(List<ToothPart> parts, bool isUndo)
        {
        }
    }
}
