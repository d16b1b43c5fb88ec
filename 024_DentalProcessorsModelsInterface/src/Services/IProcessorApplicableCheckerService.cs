/*
 * Declares generic checks of whether a processor type applies to a set of teeth, both in general
 * and in the wizard. One variant returns an integer priority instead of a bool.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface IProcessorApplicableCheckerService
{
    bool IsApplicableProcessor<TProcessor>(IEnumerable<Tooth> tryTeeth) where TProcessor : class, IIProcessor;
    bool IsApplicableProcessorInWizard<TProcessor>(IEnumerable<Tooth> tryTeeth) where TProcessor : class, IIProcessor;
    int IsApplicableProcessorInWizardWithPriority<TProcessor>(IEnumerable<Tooth> tryTeeth, int? overrideHighPriorityValueWithThis) where TProcessor : class, IIProcessor;
    /// <summary>
    /// Returns the applicable teeth paired with an integer. With both optional arguments omitted,
    /// the wizard calculation is off and no priority override is given.
    /// </summary>
    Tuple<List<Tooth>, int> GetApplicableTeethOfProcessor<TProcessor>(IEnumerable<Tooth> tryTeeth, bool calculateForWizard = false, int? overrideHighPriorityValueWithThis = null) where TProcessor : class, IIProcessor;
}
