/*
 * Declares creation of an instant anatomic tooth morphing helper, taking an optional scene that
 * defaults to null.
 */
namespace DentalProcessors.Models.Interface.ToothPlacement;

public interface IIInstantAnatomicToothMorphingHelperFactoryService
{
    IInstantAnatomicToothMorphingHelper Create(Scene? scene = null);
}
