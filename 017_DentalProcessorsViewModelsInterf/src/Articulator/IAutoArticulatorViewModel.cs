/*
 * Async view model of the automatic articulator, loaded with an AutoArticulatorModel through the
 * generic load and unload pair. It reports whether dynamic occlusion is possible in general and
 * right now, with a reason text and an error flag. It also reports imprint state and the processor
 * that applied the tilt project. Finalize, Reject and RerunArticulatorIfNecesarry close, discard
 * or repeat the run.
 */
using System.Threading.Tasks;
using DentalConfig;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Articulator;

namespace DentalProcessors.ViewModels.Interface.Articulator;

public interface IAutoArticulatorViewModel
    : IGenericAsyncViewModel<AutoArticulatorModel>
{
    /// <summary>
    /// Two separate await helpers are exposed, a general one and one for the articulator run.
    /// </summary>
    AsyncAwaitHelperBase AsyncAwaitHelperBase
    {
        get;
    }
    AsyncAwaitHelperBase AutoArticulatorAsyncAwaitHelper
    {
        get;
    }
    string DynamicOcclusionCurrentlyNotPossibleReason
    {
        get;
    }
    bool DynamicOcclusionCurrentlyPossible
    {
        get;
        set;
    }
    bool DynamicOcclusionHasError
    {
        get;
    }
    bool DynamicOcclusionPossible
    {
        get;
    }
    bool NonAutoArticulatorResultsAvailable
    {
        get;
    }
    bool AutoArticulatorInUse
    {
        get;
    }
    bool ArticulatorImprintChanged
    {
        get;
        set;
    }
    bool AutoArtiImprintExists
    {
        get;
    }
    bool IsJawMotionImprint
    {
        get;
    }
    IAutoArticulatorProcessor ProcessorThatAppliedTiltProject
    {
        get;
    }

    Task<bool> Finalize();
    void Reject();
    /// <summary>
    /// force defaults to false when left out.
    /// </summary>
    Task RerunArticulatorIfNecesarry(bool force = false);
}
