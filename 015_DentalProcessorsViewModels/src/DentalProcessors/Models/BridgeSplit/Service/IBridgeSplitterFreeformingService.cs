/*
 * Declares the operations a bridge splitter freeforming service provides. These cover preparing
 * splitters for a movement mode and updating the freeform direction in a scene. They also cover
 * orientation from an axis or from a transformation, and resetting settings for a whole bridge
 * split model or for one tooth part. Enabling, disabling or reactivating existing splitters
 * belongs here too, as does asking whether any splitter is active for a processor type string.
 */
using DentalConfig.ComponentModel;
using DentalBaseDotNet;
using DentalProcessors.Models.Interface.BridgeSplit.Models;
using DentalProcessors.ViewModels.Interface.BridgeSplit;
using DentalData;
using System.Resources;
using System.Runtime.CompilerServices;
using EnumerableExtensions;

namespace DentalProcessors.Models.BridgeSplit.Service
{
  public interface IBridgeSplitterFreeformingService
  {
    public void PrepareSplitterForFreeforming(BridgeSplitterMovementMode movementMode, BridgeSplitModel model);
    public void UpdateFreeformingDirection(Scene scene, Vec3 axis);
    public void ResetFreeformSettings(BridgeSplitModel model);
    public void ResetFreeformSettings(ToothPart p);
    public void UpdateSplitterOrientation(BridgeSplitModel splitModel, Vec3 newAxis);
    public void ToggleExistingSplitters(bool enableElseDisable, BridgeSplitModel splitModel, BridgeSplitterMovementMode movementMode);
    public bool IsAnySplitterActive(BridgeSplitModel splitModel, string processorTypeString);
    public void UpdateSplitterOrientationFromTransformation(BridgeSplitModel splitModel);
    public void ReactivateExistingSplitters(BridgeSplitModel model);
  }
}
