/*
 * Adds an extension method that returns the CAD window held by a processor view.
 */
using DentalHelperLib;

namespace DentalProcessorControls
{
    public static class DentalCADWindowExtensionMethods
    {
        public static DentalCADWindow GetDentalCADWindow(this IProcessorControl proc)
        {
            // The direct cast throws unless proc is a ProcessorViewBase; a null or other-typed
            // window gives null.
            if (((ProcessorViewBase)proc).DentalCADWindow is DentalCADWindow dentalCADWindow)
                return dentalCADWindow;
            return null;
        }
    }
}
