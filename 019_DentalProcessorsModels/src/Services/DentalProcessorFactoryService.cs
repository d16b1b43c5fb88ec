/*
 * Maps a processor interface to a concrete class by reflection and, on request, creates an
 * instance. GetConcreteTypeOfProcessor first swaps in the interface named by
 * ProcessorExistsInCLIWithDifferentInterfaceAttribute, if the type carries one. It then builds a
 * class name by dropping the "I" that follows the namespace prefix. It looks in the models
 * namespace first and in the DentalProcessors assembly second. CreateProcessor uses that type with
 * Activator and returns null whenever no usable instance results.
 */
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Services;
using System;
using System.Reflection;

namespace DentalProcessors.Models.Services
{
    internal class DentalProcessorFactoryService : IDentalProcessorFactoryService
    {
        /// <summary>
        /// Checks if TProcessor has an attribute with type ProcessorExistsInCLIWithDifferentInterfaceAttribute.
        /// If yes the attribute value CLIInterfaceType will be consumed and looked up.
        /// Else it will try to lookup the concrete type based on removing the 'I' prefix of the interface name
        /// as provided via TProcessor.Fullname.
        /// </summary>
        public TProcessor CreateProcessor<TProcessor>(bool preferModelsNamespace = true) where TProcessor : class, IIProcessor
        {
            Type concretTypeOfProcessor = GetConcreteTypeOfProcessor<TProcessor>(preferModelsNamespace);

            if (concretTypeOfProcessor == null)
            {
                return default(TProcessor);
            }

            // Activator needs a parameterless constructor. An object that does not implement
            // TProcessor gives null, not an exception.
            if (Activator.CreateInstance(concretTypeOfProcessor) is TProcessor logic)
                return logic;

            return default(TProcessor);
        }

        public Type GetConcreteTypeOfProcessor<TProcessor>(bool preferModelsNamespace = true) where TProcessor : class, IIProcessor
        {
            Type typeOfProcessor = typeof(TProcessor);

            if (Attribute.GetCustomAttribute(typeOfProcessor, typeof(ProcessorExistsInCLIWithDifferentInterfaceAttribute), true) is ProcessorExistsInCLIWithDifferentInterfaceAttribute attribute)
            {
                if (!preferModelsNamespace)
                {
                    // Callers that opt out of the models namespace must name the CLI interface
                    // directly; otherwise this throws.
                    throw new InvalidOperationException($"Processor is defined in cli and in cSharp. Please use {attribute.CLIInterfaceType} as TProcessor.");
                }

                typeOfProcessor = attribute.CLIInterfaceType;
            }
            // A non-interface type, for example a concrete class passed as TProcessor, is returned
            // unchanged.
            if (typeOfProcessor.IsInterface)
            {
                // Example: "DentalProcessors.IExample" becomes "DentalProcessors.Example", and
                // "DentalProcessors.Models.Interface.IExample" passes the first replace untouched
                // and then becomes "DentalProcessors.Models.Example".
                string processor = typeOfProcessor.FullName?.Replace("DentalProcessors.I", "DentalProcessors.");
                processor = processor?.Replace("DentalProcessors.Models.Interface.I", "DentalProcessors.Models.");
                if (processor == null)
                    return null;

                // Without an assembly name, Type.GetType searches only the calling assembly and
                // the core library.
                typeOfProcessor = Type.GetType(processor);

                if (!preferModelsNamespace || typeOfProcessor == null)
                {
                    // "DentalProcessors.Models.Example" becomes
                    // "DentalProcessors.Example,DentalProcessors". A hit here replaces the models
                    // result unless it implements IDeprecatedProcessor, which is matched by simple
                    // interface name.
                    Type t = Type.GetType(processor.Replace("DentalProcessors.Models.", "DentalProcessors.") + ",DentalProcessors");
                    if (t != null && t.GetInterface(typeof(IDeprecatedProcessor).Name) == null)
                        typeOfProcessor = t;
                }
            }

            return typeOfProcessor;
        }
    }
}
