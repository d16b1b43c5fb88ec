/*
 * Reports whether an articulator resimulation may run now, and exposes its AsyncAwaitHelper.
 */
using DentalHelperLib;

namespace DentalProcessorControls
{
    public interface IAllowArticulatorResimulate
    {
        bool ArticulatorResimulatePossibleRightNow { get; }

        AsyncAwaitHelper AsyncAwaitHelper { get; }
    }
}
