/*
 * Internal import wizard steps: main axis, insertion direction, margin, occlusal, library
 * matching, final, reconstruction prompt, and continuation steps.
 */
namespace DentalProcessorControls.NestingControls
{
    internal enum ImportWizardSteps
    {
        MainAxis,
        InsertionDirection,
        AddMargin,
        SetOcclusal,
        ImplantLibraryMatching,
        Final,
        AskForReconstruction,
        ContinueWithNextMissingImplantMargin,
        ContinueWithNextCAMDrillHoleTopOrBottom
    }
}
