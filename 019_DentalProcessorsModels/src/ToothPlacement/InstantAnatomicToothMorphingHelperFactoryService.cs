using DentalProcessors.Models.Interface.ToothPlacement;
using OnTheFlyFreeforming = HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming;

namespace DentalProcessors.Models.ToothPlacement;

/// <summary>
/// Creates the host's on-the-fly freeforming engine for the scene, its modules set as the settings say.
/// </summary>
internal class InstantAnatomicToothMorphingHelperFactoryService : IIInstantAnatomicToothMorphingHelperFactoryService
{
    public IInstantAnatomicToothMorphingHelper Create(Scene? scene = null)
    {
        var helper = new OnTheFlyFreeforming(scene);
        helper.SetInitStatesAccordingToApplicationSettings();
        return helper;
    }
}
