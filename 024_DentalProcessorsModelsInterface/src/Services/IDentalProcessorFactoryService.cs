/*
 * Declares generic creation of a processor and lookup of its concrete type, both optionally
 * preferring the models namespace. The constraint admits only classes implementing IIProcessor.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface IDentalProcessorFactoryService
{
    TProcessor CreateProcessor<TProcessor>(bool preferModelsNamespace = true) where TProcessor : class, IIProcessor;

    Type GetConcreteTypeOfProcessor<TProcessor>(bool preferModelsNamespace = true) where TProcessor : class, IIProcessor;
}
