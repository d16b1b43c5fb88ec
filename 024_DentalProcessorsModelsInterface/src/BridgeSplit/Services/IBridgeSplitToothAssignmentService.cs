/*
 * Declares two assignment steps on a bridge split model, one for a tooth and one for its tooth
 * parts.
 */
namespace DentalProcessors.Models.Interface.BridgeSplit.Services;

public interface IBridgeSplitToothAssignmentService
{
    void AssignTooth(BridgeSplitModel splitModel);
    void AssignToothParts(BridgeSplitModel splitModel);
}
