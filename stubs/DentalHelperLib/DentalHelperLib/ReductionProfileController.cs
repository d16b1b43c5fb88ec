// Stand-in for the CAD host's DentalHelperLib.ReductionProfileController: holds the bone reduction masks of a processor; placing and
// shaping a mask cube in the scene is the host's interaction and geometry.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public class ReductionProfileController
    {
        public ReductionProfileController()
        {
        }

        public ReductionProfileController(IProcessor processor)
        {
            Processor = processor;
        }

        public IProcessor Processor { get; }

        public void Dispose() => ReductionMasks.Clear();

        public List<ReductionMaskCube> ReductionMasks { get; } = new List<ReductionMaskCube>();

        public UndoRedoControlInformation m_maskUndoRedoControlInformation { get; set; } = new UndoRedoControlInformation();

        public event Action<ReductionMaskCube> MaskCubePlacementFinished;

        public event Action AnythingChangedThatRequiresRecalculation;

        public ReductionMaskCube ActiveMask { get; private set; }

        // How far below and above its placement a mask reaches.
        public float ReductionMaskOffsetBelow { get; private set; }

        public float ReductionMaskOffsetAbove { get; private set; }

        public void SetReductionMaskOffsets(float below, float above)
        {
            ReductionMaskOffsetBelow = below;
            ReductionMaskOffsetAbove = above;
        }

        public void ShowHideMasks(bool show)
        {
            foreach (var mask in ReductionMasks)
                mask.IsProfileVisible = mask.Visible = show;
        }

        // Starts the interactive placement of a new mask cube on the part; the host's scene interaction ends it with
        // MaskCubePlacementFinished.
        public void AddBoneReductionMask(ToothPart part, Vec3 gumDirection, Vec3 center)
        {
        }

        public void cancel()
        {
        }

        public void RemoveMask(ReductionMaskCube mask)
        {
            ReductionMasks.Remove(mask);
            AnythingChangedThatRequiresRecalculation?.Invoke();
        }

        public void RemoveAllMasks()
        {
            ReductionMasks.Clear();
            AnythingChangedThatRequiresRecalculation?.Invoke();
        }

        public void SetActiveBoneReductionMask(ReductionMaskCube mask)
        {
            ActiveMask = mask;
        }

        // The masks in their stored form.
        public List<BoneReductionMask> backupMasks()
        {
            return ReductionMasks.Select(m => new BoneReductionMask { placement_matrix = m.MatrixToWorld }).ToList();
        }

        public void restoreMasks(IEnumerable<BoneReductionMask> masks, bool withInteraction, bool isUpper)
        {
            restoreMasksWithoutInteraction(masks, isUpper);
        }

        public void restoreMasksWithoutInteraction(IEnumerable<BoneReductionMask> masks, bool isUpper)
        {
            ReductionMasks.Clear();
            foreach (var mask in masks)
                ReductionMasks.Add(new ReductionMaskCube { MatrixToWorld = mask.placement_matrix });
            AnythingChangedThatRequiresRecalculation?.Invoke();
        }

        // Rebuilds the mask meshes after an undo or redo; the meshes are the host's.
        public void UpdateAllMasks()
        {
            AnythingChangedThatRequiresRecalculation?.Invoke();
        }

        // The plane (normal, origin) of each bone reduction mask; making them is the host's geometry, so none is made here.
        public static List<Tuple<DentalBaseDotNet.Vec3, DentalBaseDotNet.Vec3>> CreatePlaneInfosFromReductionMasks(DentalData.Scene scene, IEnumerable<BoneReductionMask> masks, bool lowerJaw)
            => new List<Tuple<DentalBaseDotNet.Vec3, DentalBaseDotNet.Vec3>>();
    }
}
