// Stand-in for the CAD host's DentalHelperLib.NextStepOption: what the wizard does after a step that offers a choice.
namespace DentalHelperLib
{
    public enum NextStepOption
    {
        DesignRestorations,
        DoneAbortAfterMe,
        Expert,
        Operator,
        SmileDesign,
        ContinueInWizard,
        Done,
        Production,
        Continue,
        DesignNow,
        Editor,
        ExecuteOverdentureOption,
        ExecuteThimbleCrownScriptOption,
        FreeformMerge,
        LastScene,
        MergePartsDesignImplantSuprastructure,
        ModelBuilder,
        NextProcessor,
        NextStepForAfterPartialFrameworkToPartialCADOptimization,
        NextStepForAfterPartialFrameworkToPartialGingivaLiveself,
        RunPartialCADSoftware,
        SuprastructureSelection,
        DesignOrthoRestorativeNow,
        DesignVirtualPreparationsNow,
        BridgeSplit,
    }
}
