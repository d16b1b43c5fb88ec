/*
 * Checks that every control type name a processor reports exists as a type in the
 * DentalProcessorControls assembly. ControlAssemblyTypeNames reads the type names straight from
 * that assembly's metadata through a PE reader, so the WPF control types never have to load. The
 * first test pins the shared add/remove mesh control for three processor types. The second finds
 * every concrete processor that overrides ControlTypeName and compares each namespaced name
 * against that metadata set.
 */
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using DentalProcessorControls.NestingControls;
using DentalProcessors;

namespace DentalProcessorControls.Tests
{
    public class ProcessorControlTypeNameTests
    {
        // The full names of the types the DentalProcessorControls assembly declares, read from its metadata (the control
        // types themselves cannot be loaded without WPF).
        internal static HashSet<string> ControlAssemblyTypeNames()
        {
            // Opens the assembly file at its load location and reads it as raw bytes, so no type
            // in it is instantiated or resolved.
            using var stream = File.OpenRead(typeof(NestingAddRemoveMeshProcessor).Assembly.Location);
            using var pe = new PEReader(stream);
            var reader = pe.GetMetadataReader();
            // Each name is the namespace, a dot and the type name. Nested types have an empty
            // namespace in metadata, so they appear as "." plus their own name.
            return reader.TypeDefinitions.Select(h => reader.GetTypeDefinition(h))
                .Select(t => reader.GetString(t.Namespace) + "." + reader.GetString(t.Name)).ToHashSet();
        }

        [Fact]
        public void TheHostCreatesTheAddRemoveMeshControlForTheMeshStepsItHosts()
        {
            var names = ControlAssemblyTypeNames();
            // CorrectJawRelationProcessor and NestingAddRemoveMeshProcessor are used as
            // AddRemoveMeshProcessor here, and all three must report the same control.
            foreach (var processor in new AddRemoveMeshProcessor[] { new AddRemoveMeshProcessor(), new CorrectJawRelationProcessor(), new NestingAddRemoveMeshProcessor() })
            {
                Assert.Equal("DentalProcessorControls.AddRemoveMeshProcessorControl", processor.ControlTypeName);
                Assert.Contains(processor.ControlTypeName, names);
            }
        }
    
        [Fact]
        public void EveryControlAHostProcessorNamesExplicitlyIsDeclaredInThePart()
        {
            var names = ControlAssemblyTypeNames();
            Type[] types;
            // GetTypes throws ReflectionTypeLoadException when some types cannot load. The types
            // that did load are taken from the exception instead.
            try { types = typeof(AddRemoveMeshProcessor).Assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            // Keeps concrete IProcessor types whose ControlTypeName getter is declared on the type
            // itself, so an inherited value is checked only through the type that declares it.
            var processors = types
                .Where(t => typeof(DentalHelperLib.IProcessor).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetProperty(nameof(DentalHelperLib.IProcessor.ControlTypeName))?.GetMethod?.DeclaringType == t);
            var named = processors
                .Select(t => ((DentalHelperLib.IProcessor)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t)).ControlTypeName)
                .Where(n => n != null && n.StartsWith("DentalProcessorControls.") && !n.Contains(','))
                .ToList();
            // Stops the test from passing when the filter finds nothing.
            Assert.NotEmpty(named);
            Assert.All(named, n => Assert.Contains(n, names));
        }
}
}
