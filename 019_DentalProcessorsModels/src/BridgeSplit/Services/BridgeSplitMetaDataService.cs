/*
 * Writes metadata onto the two halves of a split bridge. Each half first copies the original
 * bridge's mesh data, then records the tooth it was applied for, the insertion axis and any cut
 * through a preparation. Finally, attachment data is refreshed from the splitter. Both halves, the
 * original bridge and the assigned tooth must be set before calling.
 */
using DentalData;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.Models.Interface.BridgeSplit.Models;
using DentalProcessors.Models.Interface.BridgeSplit.Services;

namespace DentalProcessors.Models.BridgeSplit.Services;

internal class BridgeSplitMetaDataService(IAttachmentMetaDataService attachmentMetaDataService) : IBridgeSplitMetaDataService
{
    internal IAttachmentMetaDataService AttachmentMetaDataService { get; } = attachmentMetaDataService;

    public void SetMetaData(BridgeSplitModel splitModel)
    {
        ArgumentNullException.ThrowIfNull(splitModel.BridgePart1);
        ArgumentNullException.ThrowIfNull(splitModel.BridgePart2);
        ArgumentNullException.ThrowIfNull(splitModel.CurrentBridge);
        ArgumentNullException.ThrowIfNull(splitModel.AssignedTooth);

        // Both halves are labelled with the same assigned tooth number.
        this.SetMetaDataForBridgePart(splitModel, splitModel.BridgePart1, splitModel.AssignedTooth!);
        this.SetMetaDataForBridgePart(splitModel, splitModel.BridgePart2, splitModel.AssignedTooth!);

        splitModel.BridgeSplitter?.SetProcessorsUsed("DentalProcessors.BridgeSplitProcessor");
    }

    private void SetMetaDataForBridgePart(BridgeSplitModel splitModel, ToothPart bridgePart, Tooth assignedTooth)
    {
        // Copying the original bridge data must come first. The label check below reads the copied
        // "A" entry, and the later writes override copied keys.
        bridgePart.SetMeshData_FromMesh(splitModel.CurrentBridge!, true);
        // If the copied A tooth number belongs to one of this half's teeth, the number goes under
        // the B key instead. For example, if A was 12 and this half contains tooth 12, B is
        // written.
        bridgePart.SetMeshData_Int(
            this.IsAppliedForToothBLabelNeeded(bridgePart) ? "BridgeSplitAppliedForToothB" : "BridgeSplitAppliedForToothA",
            assignedTooth.ToothNumber);
        // Stored under the shared key so that GetCurrentBridgeAxis can restore this axis on a
        // later split.
        bridgePart.SetMeshData_Direction(BridgeSplitAxisService.BridgeSplitterLastAxisMetaKey, splitModel.BridgeAxisInsertion, true, true);
        if (splitModel.IsSplitThroughPreparation)
        {
            // Written only when the split went through a preparation; otherwise any copied value
            // is left as it was.
            bridgePart.SetMeshData_Int("BridgeSplitterCutThroughPreparation", assignedTooth.ToothNumber);
        }

        this.SetAttachmentMetaData(splitModel, bridgePart);

        bridgePart.SetProcessorsUsed("DentalProcessors.BridgeSplitProcessor");
    }

    /// <summary>
    /// The attachment steps run in this order: refresh sub-object tooth numbers, drop merged
    /// attachments that are too far away, merge in data from the splitter, then record the engine
    /// build.
    /// </summary>
    private void SetAttachmentMetaData(BridgeSplitModel splitModel, ToothPart bridgePart)
    {
        AttachmentMetaDataService.UpdateSubObjectToothNumbers(bridgePart);
        AttachmentMetaDataService.RemoveMergedAttachmentInformationFromMetaDataThatAreTooFarAway(bridgePart);
        AttachmentMetaDataService.StoreMergedAttachmentInformationIntoMetaData(
            bridgePart,
            splitModel.BridgeSplitter!,
            true,
            true);
        AttachmentMetaDataService.StoreEngineBuildIntoSubObjectMetaData(bridgePart, "BridgeSplitProcessor");
    }

    private bool IsAppliedForToothBLabelNeeded(ToothPart bridgePart)
    {
        var toothNumberA = bridgePart.GetMeshData_Int("BridgeSplitAppliedForToothA");
        if (toothNumberA is null)
        {
            return false;
        }
        return bridgePart.Teeth.Any(t =>t.ToothNumber == toothNumberA);
    }
}
