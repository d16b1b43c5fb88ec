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

        public object MaterialBlockSupportHolderArea { get; set; }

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
    }
}
