/*
 * Nesting GUI modes: default, hidden, or hidden for the INCAD nesting case.
 */
namespace DentalProcessorControls.NestingControls
{
    public enum NestingGUIHiddenMode
    {
        Default,
        IsHiddenNestingGUIMode,
        IsHiddenNestingGUIModeForINCADNesting
    }
}
