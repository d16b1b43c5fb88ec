// Stand-in for the CAD host's nesting engine (DentalNesting.Nesting): holds the nesting's parameters, supports and disconnect state.
namespace DentalNesting
{
    public class Nesting : INesting
    {
        public class DisableRenderEffectsHolder : System.IDisposable
        {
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

        // Empties the nesting (its block and reconstructions).
        public void Clear(bool removeFromScene = true)
        {
            MaterialBlock = null;
            Reconstructions.Clear();
        }

        public void Dispose() => Clear();

        // The host reloads the machine's collision objects; there are none here.
        public void ReloadCollisionObjects(bool force)
        {
        }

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
    }
}
