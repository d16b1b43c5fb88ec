// Stand-in for the CAD host's DentalProcessors.AdjustingOcclusionsProcessor: adapts restorations to antagonists and neighbours (the cut and deformation are the host's geometry kernel).
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class AdjustingOcclusionsProcessor : IProcessor
    {
        public static bool DynamicOcclusionsSupported { get; set; }

        public bool adjustingToOcclusionsIsExecutable { get; set; }

        public bool adjustingToNeighborsIsExecutable { get; set; }

        // Whether the last adaptation was approximal; null before any.
        public bool? LastActionWasApproximal { get; set; }

        public UndoRedoControlInformation m_UndoRedoControlInformation = new UndoRedoControlInformation();

        private readonly Dictionary<ToothPart, double?> _distanceToAntagonist = new();
        private readonly Dictionary<ToothPart, double?> _distanceToNeighbor = new();
        private readonly Dictionary<int, AdjustingOcclusionsParam> _occlusionParams = new();
        private bool _adaptRestorationsOnUpper;

        public double PullApproximalDepthForCut { get; private set; }

        public void clearThresholdsAndRequiredCusps() => _occlusionParams.Clear();

        public void setParameters(int toothnumber, double threshold_cusp1, double threshold_cusp2, double threshold_cusp3, double threshold_cusp4, double threshold_cusp5, bool[] cusp_requires_occlusion)
        {
            _occlusionParams[toothnumber] = new AdjustingOcclusionsParam
            {
                toothnumber = toothnumber,
                threshold_cusp1 = threshold_cusp1,
                threshold_cusp2 = threshold_cusp2,
                threshold_cusp3 = threshold_cusp3,
                threshold_cusp4 = threshold_cusp4,
                threshold_cusp5 = threshold_cusp5,
                cusp_requires_occlusion = cusp_requires_occlusion
            };
        }

        // The overridden distance, else the part's tooth's intermediate thickness parameter.
        public double GetDesiredDistanceToAntagonist(ToothPart part)
            => _distanceToAntagonist.TryGetValue(part, out var d) && d != null ? d.Value : part.Tooth.GetConstructionParam(ConstructionParam.IntermediateMinThicknessCrownFoilArea);

        public void OverrideDistanceToAntagonistForReducedParts(ToothPart part, double? distance) => _distanceToAntagonist[part] = distance;

        public void OverrideDistanceToAntagonistForAnatomicParts(ToothPart part, double? distance) => _distanceToAntagonist[part] = distance;

        public double GetDesiredDistanceToNeighbor(ToothPart part)
            => _distanceToNeighbor.TryGetValue(part, out var d) && d != null ? d.Value : part.Tooth.GetConstructionParam(ConstructionParam.IntermediateMinThicknessGaps);

        public void OverrideDistanceToNeighbor(ToothPart part, double? distance) => _distanceToNeighbor[part] = distance;

        public void setPullApproximalDepthForCut(double depth) => PullApproximalDepthForCut = depth;

        public bool isThereAreRestorationsOnBothJaws()
            => ApplicableTeeth.Any(t => t.IsUpper == true) && ApplicableTeeth.Any(t => t.IsLower == true);

        public bool isAdaptRestorationsOnUpper() => _adaptRestorationsOnUpper;

        public void setAdaptRestorationsOnUpper(bool upper) => _adaptRestorationsOnUpper = upper;

        public void CutOcclusions(bool dynamic) => LastActionWasApproximal = false;

        public void AutoAdjustOcclusions(bool dynamic) => LastActionWasApproximal = false;

        public void DeformAddDesiredOcclusions(bool dynamic) => LastActionWasApproximal = false;

        public void AdaptApproximal(bool autoAdjust, bool pullToNeighbor) => LastActionWasApproximal = true;
    }
}
