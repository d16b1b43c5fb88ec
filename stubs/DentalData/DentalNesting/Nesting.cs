// Stand-in for the CAD host's nesting engine (DentalNesting.Nesting): holds the nesting's parameters, supports and disconnect state.
namespace DentalNesting
{
    public class Nesting : INesting
    {
        public class DisableRenderEffectsHolder : System.IDisposable
        {

        public DisableRenderEffectsHolder()
        {
        }

        // Held by the nesting GUI while the render effects are switched off.
        public DisableRenderEffectsHolder(Nesting nesting)
        {
        }
            public void Dispose()
            {
            }
        }

        private bool? _disconnectParamsWhereDefinedByUserResetOverride;

        public static MaterialBlockTypeProvider MaterialBlockTypeProvider { get; set; }

        public static bool HideScaleFactors { get; set; }

        public static bool ArePathsEqual(string a, string b) => a != null && b != null && string.Equals(System.IO.Path.GetFullPath(a), System.IO.Path.GetFullPath(b), System.StringComparison.OrdinalIgnoreCase);

        public static string TranslateScaleFactorForDisplay(NestingScaleFactorDisplayType type) => DentalConfig.ConfigBase.Translation[type.ToString()];

        public static string ConvertScaleFactorForDisplayString(MaterialBlock materialBlock) => materialBlock.ScaleFactor.ToString();

        public List<Reconstruction> Reconstructions { get; set; } = new List<Reconstruction>();

        public MaterialBlock MaterialBlock { get; set; }

        public DentalData.Scene Scene { get; set; }

        public List<Reconstruction> ReconstructionsWhichArePartOfLastWrittenNestingFile { get; set; } = new List<Reconstruction>();

        // Reads the host's blank library and machine descriptors; there are none here.
        public static void InitBlankLibraryAndMachineDescriptors()
        {
        }

        public bool InPremillAbutmentMode { get; set; }

        public bool PreformPlacementUsed { get; set; }

        public Dictionary<NestingParam, double> NestingParameters { get; } = new Dictionary<NestingParam, double>();

        public List<Support> Supports { get; set; } = new List<Support>();

        public MachineDescriptor CurrentMachineDescriptor { get; set; }

        public DentalBaseDotNet.ViewerObject MaterialBlockSupportHolderArea { get; set; }

        public double DisconnectAfterMillingPercentage { get; set; } = double.NaN;

        public double DisconnectAfterMillingPercentageMin { get; set; }

        public double DisconnectAfterMillingPercentageMax { get; set; } = 100;

        public DisconnectAfterMillingType DisconnectAfterMillingType { get; set; }

        public bool DisconnectAfterMillingForbidden { get; set; }

        public bool DisconnectAfterMillingPercentageSupported => CurrentMachineDescriptor?.RunCNCSettings?.DisconnectAfterMillingPercentageSupported == true;

        public bool DisconnectParamsWhereDefinedByUserReset { get; set; }

        public List<Stabilizer> Stabilizers { get; } = new List<Stabilizer>();

        // Adds the stabilizer to the nesting for the given reconstruction.
        public void AddStabilizer(Stabilizer stabilizer, Reconstruction forReconstruction)
        {
            stabilizer.Nesting = this;
            Stabilizers.Add(stabilizer);
        }

        public double GetNestingParameterOrDefault(NestingParam param) => NestingParameters.TryGetValue(param, out var value) ? value : double.NaN;

        public bool? DisconnectParamsWhereDefinedByUserResetIsActive() => _disconnectParamsWhereDefinedByUserResetOverride;

        public void DisconnectParamsWhereDefinedByUserResetOverride(bool? value) => _disconnectParamsWhereDefinedByUserResetOverride = value;
        public Nesting()
        {
        }

        public Nesting(bool ForNesting)
        {
        }

        public bool IsTemporaryHiddenNestingButForRemoteControl { get; set; }

        public DentalBaseDotNet.Vec3 MachineAxisX { get; set; } = DentalBaseDotNet.Vec3.AxisX;

        public DentalBaseDotNet.Vec3 MachineAxisY { get; set; } = DentalBaseDotNet.Vec3.AxisY;

        public DentalBaseDotNet.Vec3 MaterialBlockSupportHolderAreaAxis { get; set; }

        public DentalBaseDotNet.ViewerObject MachineOrbitDecorator { get; set; }

        public DentalBaseDotNet.ViewerObject MaterialBlockAllowedNonCollisionAreaWhereMaterialSpaceDistanceWasTrimmedAway { get; set; }

        public void Dispose() => Clear();

        public void SetCurrentMachineDescriptor(MachineDescriptor machine, bool allowNestingReferences) => CurrentMachineDescriptor = machine;

        public void SetMaterialBlock(MaterialBlock block, bool addToScene, MachineDescriptor machine)
        {
            MaterialBlock = block;
            if (block != null)
                block.Nesting = this;
            CurrentMachineDescriptor = machine ?? CurrentMachineDescriptor;
        }

        // The host places the block in the machine's coordinate system; the block stays as it is here.
        public void UpdateMaterialBlockCoordinateSystemForMachine(bool force)
        {
        }

        // The host takes back the render effects it gave the objects for the blank; none are given here.
        public static void RemoveRenderEffectsForViewerObjects(List<DentalBaseDotNet.ViewerObject> objects, DentalBaseDotNet.ViewerObject blank, string materialDescriptor, double opacity)
        {
        }
        public static string ConvertScaleFactorForDisplayString(MaterialBlockTypeDescriptor descriptor, NestingScaleFactorDisplayType displayType, double scaleFactor) => scaleFactor.ToString();

        // While a lock lives, the nesting creates no supports by itself.
        public class AutomaticSupportGenerationTemporarilyDisabledLock : System.IDisposable
        {
            public AutomaticSupportGenerationTemporarilyDisabledLock(Nesting nesting)
            {
            }

            public void Dispose()
            {
            }
        }

        // While a blank loads, its visuals are updated once at the end (or not, see DisposeWithoutTriggeringUpdate).
        public class LoadingMaterialBlockUpdateVisualsLock : System.IDisposable
        {
            public LoadingMaterialBlockUpdateVisualsLock(Nesting nesting)
            {
            }

            public void DisposeWithoutTriggeringUpdate()
            {
            }

            public void Dispose()
            {
            }
        }

        // While a holder lives, render effect updates wait; they run once on Dispose.
        public class UpdateRendereEffectsHolder : System.IDisposable
        {
            public UpdateRendereEffectsHolder(Nesting nesting)
            {
            }

            public void Dispose()
            {
            }
        }

        public string CNCFileObjectName { get; set; }

        public bool Limit4AxisMachineMovement { get; set; }

        public bool NestingRenderEffectsSupported { get; set; }

        public bool NestingWasWritten { get; set; }

        public bool NestingWasWrittenFlagOnly { get; set; }

        public string NestingWrittenFileName { get; set; }

        public bool TemporaryDisableSceneMouseDownMoveAndUpEvents { get; set; }

        public bool RestrictMovementToZ { get; set; }

        public bool ShowAxes { get; set; }

        public bool ShowMachineParts { get; set; }

        public bool ShowColliders { get; set; }

        public bool ShowCNCSimulation { get; set; }

        public NestingMode Mode { get; set; }

        public bool DisconnectAfterMillingOnReconstruction { get; set; }

        public int VisibleLayerCount { get; set; }

        public bool VisualizeProductionBlankOnConstruction { get; set; }

        public bool VisualizeUndercutsFromTop { get; set; }

        public bool VisualizeUndercutsFromBottom { get; set; }

        public bool HasData => MaterialBlock != null || Reconstructions.Count > 0;

        public int ReconstructionCount => Reconstructions.Count;

        public int ReconstructionsCountWithoutStabilizerAndCollisionObjects => Reconstructions.Count(r => !(r is Stabilizer) && !(r is ColliderReconstruction));

        public IEnumerable<DentalBaseDotNet.ViewerObject> AllObjects => Reconstructions.Cast<DentalBaseDotNet.ViewerObject>().Concat(Supports);

        public void AddReconstruction(Reconstruction rec, bool doABarcodeSearch = true, bool addToOtherNestingExecutionDependentLists = true, bool? alignToWorldXYAndMoveIntoBlank = null)
        {
            if (!Reconstructions.Contains(rec))
                Reconstructions.Add(rec);
            rec.Nesting = this;
            rec.IsAddedToNesting = true;
        }

        public void RemoveReconstruction(Reconstruction rec)
        {
            Reconstructions.Remove(rec);
            rec.IsAddedToNesting = false;
        }

        public void RemoveReconstructionAndItsStabilizerAndCollisionObjects(Reconstruction rec) => RemoveReconstruction(rec);

        public void RemoveReconstructionFromBlockUnrevertable(Reconstruction rec, bool updateGUI = true) => RemoveReconstruction(rec);

        public void RemoveReconstructionFromBlockUnrevertable(List<Reconstruction> recs, bool updateGUI = true)
        {
            foreach (var rec in recs.ToList())
                RemoveReconstruction(rec);
        }

        public void AddSupport(Support support) => Supports.Add(support);

        public void SetMaterialBlock(MaterialBlock materialBlock, bool updateGUI, object reserved)
        {
            MaterialBlock = materialBlock;
            NestingWasWritten = false;
        }

        public void RemoveMaterialBlock()
        {
            MaterialBlock = null;
            NestingWasWritten = false;
        }

        // Empties the nesting: reconstructions, supports and blank.
        public void Clear(bool save = false)
        {
            foreach (var rec in Reconstructions)
                rec.IsAddedToNesting = false;
            Reconstructions.Clear();
            Supports.Clear();
            MaterialBlock = null;
            NestingWasWritten = false;
        }

        // The written state: the nesting is as in the file it was written to.
        public void NestingForceActivateWrittenStatus(string fileName)
        {
            NestingWrittenFileName = fileName;
            NestingWasWritten = true;
        }

        public void NestingInvalidateWrittenStatus(bool keepFlag)
        {
            NestingWasWritten = false;
            if (!keepFlag)
                NestingWasWrittenFlagOnly = false;
        }

        // The host's nesting writer is absent: the state is marked as written to the file name given.
        public bool Write(string fileName)
        {
            NestingForceActivateWrittenStatus(fileName);
            NestingWasWrittenFlagOnly = true;
            return true;
        }

        // The host's mesh readers are absent: no reconstruction is read.
        public Reconstruction ImportReconstructionFromFile(string fileName, bool addToNesting) => null;

        public List<Reconstruction> LoadSceneFile(string fileName, bool loadMaterialBlock) => null;

        // The host's placement kernel is absent: no imported placement or preform placement is applied.
        public bool? PlaceReconstructionAccordingToExternalImportedNestingInformation(Reconstruction rec, bool? updateGUI, bool forceAssignedBlank) => null;

        public bool InitPreformPlacement(Reconstruction rec, bool askUser) => false;

        public DentalBaseDotNet.Vec3? MoveReconstructionAwayFromMaterialBlockSupportHolderAreaIfRequired(Reconstruction rec, bool updateGUI, double distance) => null;

        // The host's geometry and drawing are absent: these change nothing here.
        public void PlaceReconstructions(List<Reconstruction> recs) { }
        public void CreateSupports(Reconstruction rec = null) { }
        public void CreateSupports(List<Reconstruction> recs, bool updateGUI, object reserved) { }
        public void CreateSupports(Reconstruction rec, bool updateGUI, object reserved) { }
        public void UpdateSupports(bool updateAll, bool createMissing, bool force, object reserved) { }
        public void UpdateSupportsEnqueueRemove(Reconstruction rec) { }
        public void RefreshIsInCNCFileFlags() { }
        public void ReloadCollisionObjects(bool updateGUI) { }
        public void SetDefaultView(bool zoomToFit) { }
        public void SetStandardView(string viewName) { }

        // Whether the scene shows the feature lines of the reconstructions.
        public bool ShowFeatureLineVisualizer { get; set; }

        // Cutting the reconstructions' material out of the blank is the host kernel's; the blank keeps its mesh here.
        public void RemoveReconstructionMaterialFromBlock(bool externalReconstructionWithError, List<Reconstruction> reconstructions)
        {
        }
        public void ShowHideAllParts() { }
        public void UpdateDistanceMarkerState(bool visible) { }
        public void UpdateRenderEffects() { }
        public void UpdateVisualizers() { }
        public void VisualizeCollisionMarkers() { }
        public void ResetAxes() { }
        public void Rotate4Axis() { }
        public void MinimizeHeight() { }
        public void Nesting_PreRegistrationEvent(object sender, List<DentalBaseDotNet.ViewerObject> movingParts) { }
        public void Nesting_OnRegistrationEvent(object sender, List<DentalBaseDotNet.ViewerObject> movingParts) { }

        // The host's nesting engine starts its static parts; nothing to start here.
        public static void InitStatic() { }

        // The host places one reconstruction in the blank; its placement kernel is absent.
        public void PlaceReconstruction(Reconstruction rec) { }
    }
}
