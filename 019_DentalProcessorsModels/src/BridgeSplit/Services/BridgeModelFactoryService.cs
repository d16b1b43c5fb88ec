/*
 * Builds the split model for a processor's first applicable tooth. It finds the bridge part for
 * that tooth among the processor's input part types. When a bridge exists, it fills in the
 * insertion axis from the axis service and moves the current tooth to the middle of the bridge.
 */
using DentalData;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.BridgeSplit.Models;
using DentalProcessors.Models.Interface.BridgeSplit.Services;

namespace DentalProcessors.Models.BridgeSplit.Services;

internal class BridgeModelFactoryService(IBridgeSplitAxisService axisService) : IBridgeModelFactoryService
{
    internal IBridgeSplitAxisService AxisService { get; } = axisService;

    public BridgeSplitModel CreateBridgeSplitModelForProcessor(IIProcessor processor)
    {
        return CreateBridgeSplitModelForProcessor(
            processor.ApplicableTeeth[0],
            processor.ApplicableTeeth,
            processor.GetInputParts());
    }

    private BridgeSplitModel CreateBridgeSplitModelForProcessor(
        Tooth forTooth,
        IEnumerable<Tooth> allowedTeeth,
        ToothPartTypeCollection inputParts)
    {
        var splitModel = new BridgeSplitModel
        {
            CurrentTooth = forTooth,
            CurrentBridge = DetermineCurrentBridge(forTooth, allowedTeeth, inputParts),
            ApplicableTeeth = allowedTeeth
        };

        if (splitModel.CurrentBridge is null)
        {
            // Without a bridge, the model keeps its tooth and teeth but has no insertion axis set.
            return splitModel;
        }

        // ReSharper disable once PossiblyImpureMethodCallOnReadonlyVariable
        splitModel.BridgeAxisInsertion = this.AxisService.GetCurrentBridgeAxis(splitModel.CurrentBridge);
        // ReSharper disable once PossiblyImpureMethodCallOnReadonlyVariable
        splitModel.BridgeAxisInsertionDefault = splitModel.BridgeAxisInsertion;

        if (splitModel.CurrentBridge.Teeth.Count > 2)
        {
            var teeth = ToothSorter.GetSortedTeethAlongJaw(splitModel.CurrentBridge.Teeth);
            // The index picks the middle tooth along the jaw. For 5 teeth, (5-1)/2 = 2 is the
            // exact middle; for 4 teeth, (4-1)/2 = 1 is the lower of the two middle ones.
            splitModel.CurrentTooth = teeth[(teeth.Count-1) / 2];
        }

        return splitModel;
    }

    private ToothPart DetermineCurrentBridge(
        Tooth tooth,
        IEnumerable<Tooth> allowedTeeth,
        ToothPartTypeCollection inputParts)
    {
        // It first looks for a part whose teeth all lie in the allowed set. If there is none, it
        // falls back to the tooth's part of those types, which may also span teeth outside that
        // set.
        return tooth.GetPartsOfTypes(inputParts).FirstOrDefault(tp => tp.Teeth.All(t => allowedTeeth.Contains(t))) ?? tooth.GetPartByType(inputParts);
    }
}
