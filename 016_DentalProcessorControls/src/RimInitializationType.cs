/*
 * Internal sources a rim can be initialized from, numbered 0 to 3.
 */
namespace DentalProcessorControls
{
    internal enum RimInitializationType
    {
        ModelAnalysis = 0,
        OppositeRim = 1,
        GothicArchTracer = 2,
        PriorRun = 3
    }
}
