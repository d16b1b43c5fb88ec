using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using DentalProcessors;

namespace DentalProcessorControls.Tests
{
    public class Issue23OrthoRestorativesCorrectPlacementProcessorControlTests
    {
        // The full names of the types the DentalProcessorControls assembly declares, read from its metadata (the control
        // types themselves cannot be loaded without WPF).
        private static HashSet<string> ControlAssemblyTypeNames()
        {
            using var stream = File.OpenRead(typeof(DentalProcessorControls.NestingControls.NestingAddRemoveMeshProcessor).Assembly.Location);
            using var pe = new PEReader(stream);
            var reader = pe.GetMetadataReader();
            return reader.TypeDefinitions.Select(h => reader.GetTypeDefinition(h))
                .Select(t => reader.GetString(t.Namespace) + "." + reader.GetString(t.Name)).ToHashSet();
        }

        [Fact]
        public void TheHostCreatesTheOrthoRestorativesPlacementControlForBothRestorativePlacementSteps()
        {
            var names = ControlAssemblyTypeNames();
            foreach (var processor in new CorrectPlacementProcessorNew[] { new OrthoRestorativesCorrectInitialToothPlacementProcessor(), new OrthoRestorativesCorrectPlacementProcessor() })
            {
                Assert.Equal("DentalProcessorControls.Ortho.OrthoRestorativesCorrectPlacementProcessorControl", processor.ControlTypeName);
                Assert.Contains(processor.ControlTypeName, names);
            }
        }
    }
}
