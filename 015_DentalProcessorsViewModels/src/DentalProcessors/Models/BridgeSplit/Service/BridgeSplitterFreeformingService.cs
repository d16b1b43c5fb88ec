using DentalBaseDotNet;
using DentalData;
using DentalProcessors.Models.Interface.BridgeSplit.Models;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using DentalProcessors.ViewModels.Interface.BridgeSplit;

namespace DentalProcessors.Models.BridgeSplit.Service
{
  /// <summary>
  /// Lets the user move or turn the bridge splitter: the splitter of the split model is the part
  /// that can be freeformed, and its insertion axis follows each placement.
  /// </summary>
  public class BridgeSplitterFreeformingService : IBridgeSplitterFreeformingService
  {
    private readonly IBridgeSplitterPlacementService PlacementService;
    private readonly IBridgeSplitterInBridgeService InBridgeService;

    public BridgeSplitterFreeformingService(IBridgeSplitterPlacementService placementService, IBridgeSplitterInBridgeService inBridgeService)
    {
      PlacementService = placementService;
      InBridgeService = inBridgeService;
    }

    /// <summary>
    /// The mode the splitter was last prepared for; null while it is not freeformed.
    /// </summary>
    public BridgeSplitterMovementMode? MovementMode { get; private set; }

    /// <summary>
    /// The direction along which the splitter is moved.
    /// </summary>
    public Vec3? FreeformingDirection { get; private set; }

    public void PrepareSplitterForFreeforming(BridgeSplitterMovementMode movementMode, BridgeSplitModel model)
    {
      if (model?.BridgeSplitter is not ToothPart splitter)
        return;

      splitter.FreeformingAllowed = true;
      splitter.IsMouseCollider = MouseColliderState.Enabled;
      MovementMode = movementMode;
      if (movementMode == BridgeSplitterMovementMode.Move)
        UpdateFreeformingDirection(splitter.Scene, model.BridgeAxisInsertion);
    }

    public void UpdateFreeformingDirection(Scene scene, Vec3 axis)
    {
      FreeformingDirection = axis;
    }

    public void ResetFreeformSettings(BridgeSplitModel model)
    {
      if (model?.BridgeSplitter is ToothPart splitter)
        ResetFreeformSettings(splitter);
    }

    public void ResetFreeformSettings(ToothPart p)
    {
      p.FreeformingAllowed = false;
      MovementMode = null;
      FreeformingDirection = null;
    }

    public void UpdateSplitterOrientation(BridgeSplitModel splitModel, Vec3 newAxis)
    {
      splitModel.BridgeAxisInsertion = newAxis;
      if (splitModel.BridgeSplitter is ToothPart splitter)
        PlacementService.PlaceSplitter(splitModel, splitter);
      if (MovementMode == BridgeSplitterMovementMode.Move)
        UpdateFreeformingDirection(splitModel.BridgeSplitter?.Scene, newAxis);
    }

    public void ToggleExistingSplitters(bool enableElseDisable, BridgeSplitModel splitModel, BridgeSplitterMovementMode movementMode)
    {
      if (splitModel?.BridgeSplitter is not ToothPart splitter)
        return;

      splitter.Visible = enableElseDisable;
      if (enableElseDisable)
        PrepareSplitterForFreeforming(movementMode, splitModel);
      else
        ResetFreeformSettings(splitter);
    }

    /// <summary>
    /// A splitter is active while it is shown and can be freeformed.
    /// </summary>
    public bool IsAnySplitterActive(BridgeSplitModel splitModel, string processorTypeString)
      => splitModel?.BridgeSplitter is { IsDisposedViewerObject: false, Visible: true, FreeformingAllowed: true };

    /// <summary>
    /// After the user turned the splitter, its insertion axis is read back from its placement.
    /// </summary>
    public void UpdateSplitterOrientationFromTransformation(BridgeSplitModel splitModel)
    {
      if (splitModel?.BridgeSplitter is not ToothPart splitter)
        return;

      splitModel.BridgeAxisInsertion = splitter.MatrixToWorld.MultDirMatrix(splitter.AxisOcclusal);
      if (MovementMode == BridgeSplitterMovementMode.Move)
        UpdateFreeformingDirection(splitter.Scene, splitModel.BridgeAxisInsertion);
    }

    /// <summary>
    /// Takes the splitter already placed in the current bridge (e.g. after an undo) as the
    /// model's splitter again.
    /// </summary>
    public void ReactivateExistingSplitters(BridgeSplitModel model)
    {
      if (model?.CurrentBridge is null)
        return;

      if (InBridgeService.FindExistingSplittersForBridge(model.CurrentBridge)?.FirstOrDefault() is ToothPart splitter)
      {
        model.BridgeSplitter = splitter;
        model.BridgeAxisInsertion = splitter.MatrixToWorld.MultDirMatrix(splitter.AxisOcclusal);
      }
    }
  }
}
