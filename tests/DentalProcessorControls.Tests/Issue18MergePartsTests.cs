using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using DentalProcessors;

namespace DentalProcessorControls.Tests
{
    public class Issue18MergePartsTests
    {
        // The full names of the types the DentalProcessorControls assembly declares, read from its metadata (the control
        // types themselves cannot be loaded without WPF).
        private static HashSet<string> ControlAssemblyTypeNames()
        {
            using var stream = File.OpenRead(typeof(ThimbleCrownSelectNextStepProcessorControl).Assembly.Location);
            using var pe = new PEReader(stream);
            var reader = pe.GetMetadataReader();
            return reader.TypeDefinitions.Select(h => reader.GetTypeDefinition(h))
                .Select(t => reader.GetString(t.Namespace) + "." + reader.GetString(t.Name)).ToHashSet();
        }

        [Fact]
        public void TheHostCreatesTheMergeControlForTheMergeStepsButNotForTheMonoblockMerge()
        {
            var names = ControlAssemblyTypeNames();
            foreach (var processor in new MergePartsProcessor[] { new MergePartsProcessor(), new SurgicalGuideMergePartsProcessor(), new SurgicalGuideMergeFixationGuideProcessor() })
            {
                Assert.Equal("DentalProcessorControls.MergePartsProcessorControl", processor.ControlTypeName);
                Assert.Contains(processor.ControlTypeName, names);
            }
            Assert.Equal("DentalProcessorControls.ProstheticMergeToMonoblockProcessorControl", new ProstheticMergeToMonoblockProcessor().ControlTypeName);
        }
    }
}
