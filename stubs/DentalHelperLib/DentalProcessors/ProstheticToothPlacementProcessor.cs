// Stand-in for the CAD host's DentalProcessors.ProstheticToothPlacementProcessor: places prosthetic teeth on the jaw.
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class ProstheticToothPlacementProcessor : DentalHelperLib.IProcessor
    {
        // Which tooth sets the selection lists show.
        public enum ScalableLibraryFilter
        {
            Any,
            ShowOnlyScalable,
            ShowOnlyNonScalable,
            NotScalable = ShowOnlyNonScalable,
            OptionallyScalable = ShowOnlyScalable,
        }

        // Whether the second molars are placed.
        public enum PlacementOfSecondMolar
        {
            IfPossible,
            Always,
            Never,
        }

        // Fitting a disk on the plane to the jaw meshes is the host kernel's; the given start values stay.
        public static void FindDiskCenterAndRadiusForPlaneVisualization(CPlane plane, List<ViewerObject> objects, ref float radius, ref Vec3 center)
        {
        }

        // The host's licence check of a tooth library: with no licence here, every library is locked.
        public static bool? IsToothLibraryLocked(ProstheticToothSet set) => true;

        // The host places the library model of the tooth where its prosthetic tooth is; nothing is placed here.
        public static void PlaceOriginalProstheticToothLibraryModelAccordingToProstheticTooth(Tooth tooth)
        {
        }

        // Whether later processors changed the prosthetic tooth; unknown (null) here.
        public static bool? WasProstheticToothPossiblyChangedByProcessors(ToothPart prostheticTooth, bool strict) => null;

        // The host's default sets for fixed-size teeth; none are found here, so the references stay as given.
        public static void DefaultScalableSets(ref ProstheticToothSet.PosteriorSet posteriorLeft, ref ProstheticToothSet.PosteriorSet posteriorRight,
            ref ProstheticToothSet.AnteriorUpperSet anteriorUpper, ref ProstheticToothSet.AnteriorLowerSet anteriorLower, Jaw jaw, Func<ProstheticToothSet, bool> filter)
        {
        }

        // The host fits the sets to the measured jaw distances; none is found here.
        public static void FindBestPosteriorSets(double distance3436, double distance4446, out ProstheticToothSet.PosteriorSet left, out ProstheticToothSet.PosteriorSet right, Jaw jaw, Func<ProstheticToothSet, bool> filter)
        {
            left = null;
            right = null;
        }

        public static void FindBestAnteriorSets(double distance1323, out ProstheticToothSet.AnteriorUpperSet upper, out ProstheticToothSet.AnteriorLowerSet lower, Jaw jaw, Func<ProstheticToothSet, bool> filter)
        {
            upper = null;
            lower = null;
        }

        public static ProstheticToothSet FindCompatibleAnteriorSet(ProstheticToothSet set, Jaw jaw, Func<ProstheticToothSet, bool> filter) => null;

        // The choices stored with the teeth by an earlier run of the processor.
        public string PreviouslySelectedPosteriorSetLeft { get; set; }
        public string PreviouslySelectedPosteriorSetRight { get; set; }
        public string PreviouslySelectedAnteriorUpper { get; set; }
        public string PreviouslySelectedAnteriorLower { get; set; }
        public ScalableLibraryFilter? PreviouslySelectedScalableLibraryFilter { get; set; }
        public bool? PreviouslySelectedScaleOptionallyScalableTeeth { get; set; }
        public PlacementOfSecondMolar PreviouslySelectedPlacementOptionForSecondMolar { get; set; }
        public ProstheticToothPreset PreviouslySelectedPreset { get; set; }

        public string GetPreviouslySelectedPosteriorSetLeft() => PreviouslySelectedPosteriorSetLeft;
        public string GetPreviouslySelectedPosteriorSetRight() => PreviouslySelectedPosteriorSetRight;
        public string GetPreviouslySelectedAnteriorUpper() => PreviouslySelectedAnteriorUpper;
        public string GetPreviouslySelectedAnteriorLower() => PreviouslySelectedAnteriorLower;
        public ScalableLibraryFilter? GetPreviouslySelectedScalableLibraryFilter() => PreviouslySelectedScalableLibraryFilter;
        public bool? GetPreviouslySelectedScaleOptionallyScalableTeeth() => PreviouslySelectedScaleOptionallyScalableTeeth;
        public PlacementOfSecondMolar GetPreviouslySelectedPlacementOptionForSecondMolar() => PreviouslySelectedPlacementOptionForSecondMolar;

        // The stored preset; with onlyIfInCache, only while the preset cache still holds it.
        public ProstheticToothPreset GetPreviouslySelectedPresetIfAvailable(bool onlyIfInCache)
            => !onlyIfInCache || ProstheticToothPreset.CachedPresets.Contains(PreviouslySelectedPreset) ? PreviouslySelectedPreset : null;

        // Per tooth number: the scaling mode and whether the tooth was joined to its mesial and distal neighbour.
        public Dictionary<int, Tuple<ProstheticToothScalingMode, bool, bool>> ScalingModesAndConnectorInformationForTeethBeforeProcessorWasRun(Dictionary<Tooth, ProstheticToothScalingMode> scalingModes)
            => scalingModes.ToDictionary(kvp => kvp.Key.ToothNumber, kvp => Tuple.Create(kvp.Value, kvp.Key.ConnectToMesialNeighbor, kvp.Key.ConnectToDistalNeighbor));

        public static ProstheticToothPreset FindBestPreset(double distance1323, double distance3436, double distance4446, List<ProstheticToothPreset> presets, Jaw jaw) => null;

        // The denture transformation stored by an earlier run; null when none.
        public Matrix4? PreviousDentureTransformation { get; set; }

        // Setting the teeth up from the library is the host kernel's; the choice is kept as the one to remember.
        public void PlacePosteriorTeeth(ProstheticToothSet.PosteriorSet left, ProstheticToothSet.PosteriorSet right, PlacementOfSecondMolar placementOfSecondMolar, bool scaleOptionallyScalableTeeth, ScalableLibraryFilter filter)
        {
            PreviouslySelectedPosteriorSetLeft = left?.Identifier;
            PreviouslySelectedPosteriorSetRight = right?.Identifier;
            PreviouslySelectedPlacementOptionForSecondMolar = placementOfSecondMolar;
            PreviouslySelectedScaleOptionallyScalableTeeth = scaleOptionallyScalableTeeth;
            PreviouslySelectedScalableLibraryFilter = filter;
        }

        public void PlaceAnteriorTeeth(ProstheticToothSet.AnteriorUpperSet upper, ProstheticToothSet.AnteriorLowerSet lower, bool scaleOptionallyScalableTeeth, ScalableLibraryFilter filter)
        {
            PreviouslySelectedAnteriorUpper = upper?.Identifier;
            PreviouslySelectedAnteriorLower = lower?.Identifier;
            PreviouslySelectedScaleOptionallyScalableTeeth = scaleOptionallyScalableTeeth;
            PreviouslySelectedScalableLibraryFilter = filter;
        }

        public void PlacePreset(ProstheticToothPreset preset, PlacementOfSecondMolar placementOfSecondMolar, bool scaleOptionallyScalableTeeth)
        {
            PreviouslySelectedPreset = preset;
            PreviouslySelectedPlacementOptionForSecondMolar = placementOfSecondMolar;
            PreviouslySelectedScaleOptionallyScalableTeeth = scaleOptionallyScalableTeeth;
        }
    }
}
