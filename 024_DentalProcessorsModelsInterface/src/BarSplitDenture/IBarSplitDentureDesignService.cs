/*
 * Declares the operations around a bar split denture design. They check whether a design is
 * possible for a set of teeth, build a model from them, and create or update the model's spline in
 * a scene. They also compute click targets for the spline, finish or discard an unfinished curve,
 * and persist it to mesh metadata.
 */
namespace DentalProcessors.Models.Interface.BarSplitDenture;

public interface IBarSplitDentureDesignService
{
    bool DesignCouldBePossible(IEnumerable<Tooth> teeth);

    IBarSplitDentureDesignModel CreateDesignModel(IEnumerable<Tooth> teeth);

    void CreateOrUpdateSpline(IScene scene, IBarSplitDentureDesignModel model, bool makeVisible, bool setActive, bool allowLoadFromMeshMetaData);

    List<ToothPart> GetPotentialClickTargetObjectsForSpline(IBarSplitDentureDesignModel m);

    List<ToothPart> SplineUpdateClickTargetObjects(IBarSplitDentureDesignModel m);

    bool SplineFinishAndCloseOrDestroyUnfinishedCurve(IBarSplitDentureDesignModel m, bool forceCloseLongerCurves, bool saveToMeshMetaData);

    /// <summary>
    /// The two overloads share a name but differ in reach: this one returns a list of tooth parts,
    /// while the next one targets a single given part and returns nothing.
    /// </summary>
    List<ToothPart> SplineCurveSaveToMetaData(IBarSplitDentureDesignModel m);
        
    void SplineCurveSaveToMetaData(IBarSplitDentureDesignModel m, ToothPart toThisToothPartOnly);

    List<ToothPart> GetSplineMeshMetaDataCandidates(IBarSplitDentureDesignModel m, bool forStoringNewCurveToMakeSureItIsInAllRelevantParts);
}
