namespace SylaNex.AIFeatures.CloudOperations;

using SylaNex.AIFeatures.CloudOperations.Availability;
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;

internal abstract partial class CloudOperationProvider<T>
{
    public string OperationId => T.Oid;

    /// <summary>
    /// The scene sent to the availability check: every tooth of the treatment. A tooth qualifies
    /// when its work type is eligible, the operation allows it and its implant type (if any) is
    /// a qualified one.
    /// </summary>
    private (SceneInfo Scene, int QualifiedReconstructionCount) GetSceneAndQualifiedReconstructionCount(Treatment treatment)
    {
        var hasMesialConnector = treatment.ToothList.GetMesialConnectorResolver();
        var scene = new SceneInfo(treatment.ToothList
            .Select(toothWork => new ToothInfo(
                Fdi: toothWork.FdiNumber(),
                ReconstructionType: toothWork.WorkTypeString,
                ImplantType: toothWork.ImplantType(),
                HasMesialConnector: toothWork.MesialConnector || hasMesialConnector(toothWork),
                ResidualDentitionType: _defaultResidualDentitionType,
                DesignStatus: toothWork.IsDesigned ? DesignStatus.Designed : DesignStatus.NotDesigned,
                VirtualToothExtractionType: toothWork.IsVirtualExtractionEnabled() ? "true" : "false"))
            .ToList());
        var qualifiedReconstructionCount = treatment.ToothList.Count(toothWork =>
            !_aiDesignNonEligibleReconstructions.Contains(toothWork.WorkTypeString)
            && T.IsAllowedFor(toothWork)
            && (toothWork.ImplantType() is not { Length: > 0 } implantType || _aiDesignQualifiedImplantTypes.Contains(implantType)));
        return (scene, qualifiedReconstructionCount);
    }
}
