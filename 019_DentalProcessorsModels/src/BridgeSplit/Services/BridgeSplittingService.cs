/*
 * Cuts a bridge into two parts along a splitter, checks that the cut is consistent, hands the
 * parts to the tooth assignment service and updates the scene. SplitBridge first looks for
 * splitters already in the bridge. With one, it is placed on the model; with several, each is
 * reapplied through its own processor and model, in tooth-number order; otherwise the model's own
 * splitter is used. A single split runs a fixed sequence: bake transforms, run the native split
 * into two new parts, check the preparation and bottom cuts, assign tooth and parts, set metadata,
 * then change the scene.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Services;
using DentalHelperLib;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.BridgeSplit.Models;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using DentalProcessors.Models.Interface.Services;
using DentalServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalProcessors.Models.BridgeSplit.Services;

internal class BridgeSplittingService : IBridgeSplittingService
{
    private readonly IBridgeModelFactoryService bridgeModelFactory;
    private readonly IBridgeSplitMetaDataService metaDataService;
    private readonly DentalBaseDotNet.IBridgeSplitDotNet bridgeSplitDotNet;
    private readonly DentalProcessors.Models.Interface.Services.IDentalProcessorFactoryService processorFactoryService;
    private readonly IBridgeSplitToothAssignmentService toothAssignmentService;
    private readonly IToothPartFactoryService toothPartFactoryService;
    private readonly IBridgeSplitConfigService configService;
    private readonly IBridgeSplitterInBridgeService splitterInBridgeService;

    public BridgeSplittingService(IBridgeModelFactoryService BridgeModelFactory, IBridgeSplitMetaDataService MetaDataService, DentalBaseDotNet.IBridgeSplitDotNet BridgeSplitDotNet, IDentalProcessorFactoryService ProcessorFactoryService, IBridgeSplitToothAssignmentService BridgeSplitToothPartAssignmentService, IToothPartFactoryService ToothPartFactoryService, IBridgeSplitConfigService ConfigService, IBridgeSplitterInBridgeService BridgeSplitterInBridgeService)
    {
        bridgeModelFactory = BridgeModelFactory;
        metaDataService = MetaDataService;
        bridgeSplitDotNet = BridgeSplitDotNet;
        processorFactoryService = ProcessorFactoryService;
        toothAssignmentService = BridgeSplitToothPartAssignmentService;
        toothPartFactoryService = ToothPartFactoryService;
        configService = ConfigService;
        splitterInBridgeService = BridgeSplitterInBridgeService;
    }

    public RetVal SplitBridge(BridgeSplitModel splitModel, AsyncOperationWatchDog watchDog)
    {
        var splitters = splitterInBridgeService.FindExistingSplittersForBridge(splitModel.CurrentBridge);
        // A single found splitter replaces any splitter the model held. With none found, the
        // model's own splitter must be set, or SplitBridgeSingle throws.
        if (splitters != null && splitters.Count() == 1)
        {
            splitModel.BridgeSplitter = splitters.First();
        }

        if (splitters != null && splitters.Count() > 1)
        {
            return ReapplyMultipleSplitters(splitModel, splitters, watchDog);
        }
        else
        {
            return SplitBridgeSingle(splitModel, watchDog);
        }
    }

    public bool IsSplit(BridgeSplitModel splitModel)
    {
        // Both parts are set only after the native split and the cut check succeed.
        return splitModel.BridgePart1 != null && splitModel.BridgePart2 != null;
    }

    public bool PartIsValidForBridgeSplit(BridgeSplitModel model)
    {
        return bridgeSplitDotNet.IsValidForSplitBridge(model.CurrentBridge);
    }

    private RetVal SplitBridgeSingle(BridgeSplitModel splitModel, AsyncOperationWatchDog watchDog)
    {
        ArgumentNullException.ThrowIfNull(splitModel.BridgeSplitter, nameof(splitModel.BridgeSplitter));
        ArgumentNullException.ThrowIfNull(splitModel.CurrentBridge, nameof(splitModel.CurrentBridge));
        // A NaN or infinite mesial axis is rejected here, because the native split receives it
        // directly.
        if (splitModel.BridgeSplitter.AxisMesial.isNaN_Or_Infinity)
        {
            throw new ArgumentException("AxisMesial is required on the BridgeSplitter");
        }

        // Transforms are baked into the meshes and part axes of both splitter and bridge before
        // the native call uses their geometry.
        splitModel.BridgeSplitter.ApplyTransformationToMeshAndToothPartAxes();
        splitModel.CurrentBridge.ApplyTransformationToMeshAndToothPartAxes();

        // Two empty parts of the bridge's type, in the same scene, receive the split output. When
        // the native split or the cut check fails, they are never stored on the model.
        var tp1 = toothPartFactoryService.CreateToothPart(splitModel.CurrentBridge.PartType, splitModel.CurrentBridge.Scene);
        var tp2 = toothPartFactoryService.CreateToothPart(splitModel.CurrentBridge.PartType, splitModel.CurrentBridge.Scene);

        if (bridgeSplitDotNet.SplitBridge(splitModel.CurrentBridge, splitModel.BridgeSplitter, splitModel.BridgeSplitter.AxisMesial, tp1, tp2, watchDog) != RetVal.OK)
        {
            return RetVal.UNKNOWN_ERROR;
        }

        var splitIsValidRes = CheckSplitIsValid(splitModel.CurrentBridge, splitModel.BridgeSplitter, tp1, tp2);
        if (splitIsValidRes.Success == false)
        {
            return RetVal.UNKNOWN_ERROR;
        }

        // A cut through a preparation fixes the tooth and sets IsSplitThroughPreparation.
        // AssignTooth then keeps that tooth without prompting, and AssignToothParts gives it both
        // parts.
        var tooth = splitIsValidRes.Result;
        if (tooth != null)
        {
            splitModel.AssignedTooth = tooth;
            splitModel.IsSplitThroughPreparation = true;
        }

        splitModel.BridgePart1 = tp1;
        splitModel.BridgePart2 = tp2;

        // The parts must be on the model before AssignToothParts, which throws on null parts or a
        // null AssignedTooth; that is why AssignTooth runs first.
        toothAssignmentService.AssignTooth(splitModel);
        toothAssignmentService.AssignToothParts(splitModel);
        metaDataService.SetMetaData(splitModel);
        UpdatePartsForScene(splitModel.BridgeSplitter, splitModel.CurrentBridge, tp1, tp2);

        return RetVal.OK;
    }

    private RetVal ReapplyMultipleSplitters(BridgeSplitModel splitModel, IEnumerable<ToothPart> existingSplitters, AsyncOperationWatchDog watchDog)
    {
        if (splitModel.CurrentBridge == null || existingSplitters == null)
        {
            return RetVal.NOT_INITIALIZED;
        }

        var count = existingSplitters.Count();
        var failedTeeth = new List<Tooth>();
        var transparentToggle = false;
        // Splitters are applied in order of their tooth's extended number, each on a fresh
        // processor and model built from the splitter's teeth. A model that cannot be built is
        // skipped and does not count as a failure.
        foreach (var splitter in existingSplitters.OrderBy(splitter => splitter.Tooth.ToothNumber.TOOTH_NUMBER_TO_EXTENDED()))
        {
            var p = processorFactoryService.CreateProcessor<IBridgeSplitProcessor>(true);
            if (p == null)
            {
                throw new ToothProcessorException("Could not create IBridgeSplitProcessor");
            }
            p.Teeth = splitter.Teeth;

            var bridgeSplitModel = bridgeModelFactory.CreateBridgeSplitModelForProcessor(p);
            if (bridgeSplitModel == null)
            {
                continue;
            }

            try
            {
                bridgeSplitModel.BridgeSplitter = splitter;
                var success = SplitBridgeSingle(bridgeSplitModel, watchDog);
                if (success != RetVal.OK)
                {
                    failedTeeth.Add(splitter.Tooth);
                    continue;
                }

                // Alternates half opacity across successive splits. With transparentToggle false,
                // the part whose tooth has the higher extended number gets 0.5 (part 1 on a tie);
                // with it true, the lower one does. The toggle flips only when both parts exist,
                // so three splits in order give higher, lower, higher.
                if (configService.BridgeSplitTransparencyMode > 0)
                {
                    if (bridgeSplitModel.BridgePart1 != null && bridgeSplitModel.BridgePart2 != null)
                    {
                        if (bridgeSplitModel.BridgePart1.Tooth.ToothNumber.TOOTH_NUMBER_TO_EXTENDED() < bridgeSplitModel.BridgePart2.Tooth.ToothNumber.TOOTH_NUMBER_TO_EXTENDED())
                        {
                            if (!transparentToggle)
                            {
                                bridgeSplitModel.BridgePart2.Opacity = 0.5;
                            }
                            else
                            {
                                bridgeSplitModel.BridgePart1.Opacity = 0.5;
                            }

                        }
                        else
                        {
                            if (transparentToggle)
                            {
                                bridgeSplitModel.BridgePart2.Opacity = 0.5;
                            }
                            else
                            {
                                bridgeSplitModel.BridgePart1.Opacity = 0.5;
                            }
                        }
                        transparentToggle = !transparentToggle;
                    }
                }
            }
            catch (ToothProcessorException)
            {
                // A ToothProcessorException from assignment, such as teeth found on both sides of
                // the split tooth, marks this splitter's tooth as failed, and the loop moves on to
                // the next splitter.
                failedTeeth.Add(splitter.Tooth);
            }
            finally
            {
                // The processor is disposed whether the split succeeded, failed or threw.
                p.Dispose();
            }
        }
        if (failedTeeth.Count > 0)
        {
            // Failed teeth are listed by display number, joined with spaces. Aggregate needs a
            // non-empty list, which the count check ensures.
            SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("BridgeSplitProcessor.ReapplyFailed",
                failedTeeth.Select(t => t.ToothNumberForDisplay).Aggregate((tn1, tn2) => tn1 + " " + tn2)));
        }

        // Partial success counts as OK: with three splitters and one failure, ReappliedSplits is
        // set and OK is returned. Only when every attempted splitter fails is UNKNOWN_ERROR
        // returned.
        if (failedTeeth.Count < count)
        {
            splitModel.ReappliedSplits = true;
            return RetVal.OK;
        }
        return RetVal.UNKNOWN_ERROR;
    }

    /// <summary>
    /// The margin and bottom checks must agree. If neither found a cut, the result is success with
    /// no tooth. If both found one, success needs the same tooth from both, and no tooth from
    /// either is an error. Any exception becomes an error result, including ToDictionary throwing
    /// on duplicate tooth numbers in the centers.
    /// </summary>
    private OpResult<Tooth> CheckSplitIsValid(ToothPart currentBridge, ToothPart bridgeSplitter, ToothPart bridgePart1, ToothPart bridgePart2)
    {
        try
        {
            var (margin, toothFromMargin) = WasPreparationCut(currentBridge, bridgeSplitter, bridgePart1, bridgePart2);
            var (bottom, toothFromBottom) = WasBottomCut(currentBridge, bridgePart1, bridgePart2);
            if (margin != bottom)
            {
                return OpResult.FromError<Tooth>("margin was cut but toothNumber could not be determined");
            }

            if (margin && toothFromMargin == null && toothFromBottom == null)
            {
                return OpResult.FromError<Tooth>("margin was cut but toothNumber could not be determined");
            }

            if (margin && toothFromMargin != toothFromBottom)
            {
                return OpResult.FromError<Tooth>("margin and bottom was cut in different teeth");
            }

            if (margin)
            {
                return OpResult.FromSuccess(toothFromMargin);
            }

            return OpResult.FromSuccess<Tooth>();
        }
        catch (Exception e)
        {
            return OpResult.FromError<Tooth>("Split was not valid. " + e.Message);
        }
    }

    /// <summary>
    /// Applies to the bridge part types in the configured list, or to a bridge where any tooth
    /// holds a part of the configured type. In those cases both checks report no cut.
    /// </summary>
    private bool IgnoreCutChecks(ToothPart currentBridge)
    {
        return configService.IgnoreCheckPreparationCutOnBridgeParts.Contains(currentBridge.PartType) ||
               currentBridge.Teeth.Any(t => t.GetPartByType(configService.IgnoreCheckPreparationCutOnBridgeWithTeethOfParts) != null);
    }

    private (bool Cut, Tooth? ThroughTooth) WasPreparationCut(ToothPart currentBridge, ToothPart bridgeSplitter, ToothPart bridgePart1, ToothPart bridgePart2)
    {
        if (IgnoreCutChecks(currentBridge))
        {
            return (false, null);
        }

        // Only teeth with a center are passed, keyed by tooth number. A native result of 0 or more
        // counts as a cut. A positive result is looked up among the bridge teeth and gives null
        // when nothing matches; 0 gives a cut with no tooth; a negative result means no cut.
        var centers = currentBridge.Teeth.Where(t => t.Center != null).ToDictionary(t => t.ToothNumber, t => t.Center!.Value);
        var toothNumber = bridgeSplitDotNet.WasPreparationCut(currentBridge, bridgeSplitter, bridgePart1, bridgePart2, centers);
        var tooth = currentBridge.Teeth.FirstOrDefault(tooth => toothNumber > 0 && tooth.ToothNumber == toothNumber);
        return (toothNumber >= 0, tooth);
    }

    private (bool Cut, Tooth? ThroughTooth) WasBottomCut(ToothPart currentBridge, ToothPart bridgePart1, ToothPart bridgePart2)
    {
        if (IgnoreCutChecks(currentBridge))
        {
            return (false, null);
        }

        // Uses the same reading as the preparation check: 0 is a cut with no tooth, and below 0 is
        // no cut.
        var centers = currentBridge.Teeth.Where(t => t.Center != null).ToDictionary(t => t.ToothNumber, t => t.Center!.Value);
        var cutThroughToothNumber = bridgeSplitDotNet.WasBottomCut(currentBridge, bridgePart1, bridgePart2, centers);
        var tooth = currentBridge.Teeth.FirstOrDefault(tooth => cutThroughToothNumber > 0 && tooth.ToothNumber == cutThroughToothNumber);
        return (cutThroughToothNumber >= 0, tooth);
    }

    private void UpdatePartsForScene(ToothPart bridgeSplitter, ToothPart currentBridge, ToothPart bridgePart1, ToothPart bridgePart2)
    {
        // The original bridge is hidden and RemovePart is called on it before the new parts get
        // their type's color and opacity.
        currentBridge.Visible = false;
        currentBridge.RemovePart();

        bridgePart1.SetColorAndOpacityByType();
        bridgePart2.SetColorAndOpacityByType();

        // In transparency mode, part 2 is set to half opacity after the type color and opacity
        // have been applied, so this value wins.
        if (configService.BridgeSplitTransparencyMode > 0)
        {
            bridgePart2.Opacity = 0.5;
        }

        bridgePart1.IsAddedToViewer = true;
        bridgePart2.IsAddedToViewer = true;
        // The splitter stays in the scene hidden, with serialization enabled for it.
        bridgeSplitter.Visible = false;
        bridgeSplitter.SerializationDisabled = false;
    }
}
