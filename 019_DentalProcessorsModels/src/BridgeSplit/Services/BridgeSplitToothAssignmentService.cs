/*
 * Decides which tooth a bridge split belongs to, then attaches the two split parts and the
 * splitter to the teeth of the original bridge. AssignTooth picks the split tooth from the
 * splitter position, and asks the user through a multi-choice box when several candidates remain.
 * AssignToothParts needs that tooth, both parts, the bridge and the splitter on the model. It
 * fills teeth in a fixed order: by distance to each part, then the split tooth where required,
 * then the remaining teeth by jaw side relative to the split tooth, and last the splitter.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Services.UI;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface.BridgeSplit.Models;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using DentalServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalProcessors.Models.BridgeSplit.Services;

internal class BridgeSplitToothAssignmentService : IBridgeSplitToothAssignmentService
{
    private readonly ITranslationProvider translation;
    private readonly IUIMessagingService uiMessagingService;
    private readonly IBridgeSplitConfigService configService;

    public BridgeSplitToothAssignmentService(ITranslationProvider Translation, IUIMessagingService UIMessagingService,
        IBridgeSplitConfigService ConfigService)
    {
        translation = Translation;
        uiMessagingService = UIMessagingService;
        configService = ConfigService;
    }

    public void AssignTooth(BridgeSplitModel splitModel)
    {
        // A tooth found by the preparation cut check is kept and no prompt appears. Without such a
        // cut, an existing AssignedTooth is only a candidate, placed first in the list.
        if (splitModel.IsSplitThroughPreparation && splitModel.AssignedTooth != null)
        {
            return;
        }

        var possibleTeeth = PossibleSplitTeeth(splitModel);
        if (possibleTeeth.Count == 0)
        {
            throw new ToothProcessorException("could not determine tooth for the split");
        }

        if (possibleTeeth.Count == 1)
        {
            splitModel.AssignedTooth = possibleTeeth[0];
        }
        else
        {
            // The returned selection is used as an index into possibleTeeth, so the items must
            // keep the candidate order.
            var selectionItems = possibleTeeth.Select(t => t.ToothNumberForDisplay).Select(s => MultiMessageBoxItemData.FromKeyword(s)).ToList();
            var selection = uiMessagingService.MultiMessageBoxShow(translation["SelectToothNumber"], translation["DentalProcessors.BridgeSplitProcessor.SplitAmbiguous"],
                selectionItems);
            splitModel.AssignedTooth = possibleTeeth[selection];
        }
    }

    public void AssignToothParts(BridgeSplitModel splitModel)
    {
        ArgumentNullException.ThrowIfNull(splitModel.BridgePart1, nameof(splitModel.BridgePart1));
        ArgumentNullException.ThrowIfNull(splitModel.BridgePart2, nameof(splitModel.BridgePart2));
        ArgumentNullException.ThrowIfNull(splitModel.CurrentBridge, nameof(splitModel.CurrentBridge));
        ArgumentNullException.ThrowIfNull(splitModel.AssignedTooth, nameof(splitModel.AssignedTooth));
        ArgumentNullException.ThrowIfNull(splitModel.BridgeSplitter, nameof(splitModel.BridgeSplitter));

        if (splitModel.BridgePart1.TriangleCount == 0 ||
            splitModel.BridgePart2.TriangleCount == 0)
        {
            throw new ArgumentException("bridge parts parts have no valid geometry");
        }

        // The jaw-side step reads the teeth each part already lists, so the distance step and the
        // split-tooth step must run before it.
        AssignTeethByDistanceToSplitter(splitModel.BridgePart1, splitModel.BridgePart2, splitModel.CurrentBridge.Teeth);
        AssignToBothPartsIfSplitThroughATooth(splitModel.BridgePart1, splitModel.BridgePart2, splitModel.AssignedTooth, splitModel.IsSplitThroughPreparation);
        AssignAllOtherTeethOfOriginalBridgeToTheSplitParts(splitModel.BridgePart1, splitModel.BridgePart2, splitModel.AssignedTooth, splitModel.CurrentBridge.Teeth);
        AssignToothToBridgeSplitterAndRemoveExistingSplitter(splitModel.AssignedTooth, splitModel.BridgeSplitter);
    }

    /// <summary>
    /// Each tooth with a known or neighbour-derived center gets the part whose nearest point is
    /// closer to that center. On equal distance part 2 wins, because the comparison is strict.
    /// Teeth without a center, or where either part gives no nearest point, are left for the
    /// jaw-side step.
    /// </summary>
    private void AssignTeethByDistanceToSplitter(ToothPart bridgePart1, ToothPart bridgePart2, IEnumerable<Tooth> teeth)
    {
        foreach (var tooth in teeth)
        {
            var toothCenter = ApproximateCenterForTooth(tooth);
            if (toothCenter == null)
            {
                continue;
            }

            var p1 = bridgePart1.findNearestPoint(toothCenter.Value)?.LocationGlobal;
            var p2 = bridgePart2.findNearestPoint(toothCenter.Value)?.LocationGlobal;
            if (p1 == null || p2 == null)
            {
                continue;
            }

            var dist1 = toothCenter.Value.distanceTo(p1.Value);
            var dist2 = toothCenter.Value.distanceTo(p2.Value);
            var p1IsClosest = dist1 < dist2;
            tooth.AddPart(p1IsClosest ? bridgePart1 : bridgePart2);
        }
    }

    private void AssignToBothPartsIfSplitThroughATooth(ToothPart bridgePart1, ToothPart bridgePart2, Tooth assignedTooth, bool wasSplit)
    {
        // A pontic tooth, a tooth the split went through, or a tooth holding neither part ends up
        // with both parts. Only a tooth that holds one part and meets neither of the first two
        // conditions keeps just that part.
        var assignedToothIsCausedByMissingPrep = configService.ConsideredAsPontic(assignedTooth);

        // when only one tooth had valid geometry assigned (e.g. single tooth in margin), both parts must be assigned to the same tooth
        if (assignedToothIsCausedByMissingPrep == false && wasSplit == false && (assignedTooth.Parts.Contains(bridgePart1) || assignedTooth.Parts.Contains(bridgePart2)))
        {
            return;
        }

        if (!assignedTooth.Parts.Contains(bridgePart1))
        {
            assignedTooth.AddPart(bridgePart1);
        }

        if (!assignedTooth.Parts.Contains(bridgePart2))
        {
            assignedTooth.AddPart(bridgePart2);
        }
    }

    private void AssignAllOtherTeethOfOriginalBridgeToTheSplitParts(ToothPart bridgePart1, ToothPart bridgePart2, Tooth assignedTooth, IEnumerable<Tooth> teethToAssign)
    {
        // Teeth listed by neither part are placed by the side of the split tooth on which they sit
        // along the jaw.
        var teethNotYetAssigned = teethToAssign.Where(t => !bridgePart1.Teeth.Contains(t) && !bridgePart2.Teeth.Contains(t)).ToList();

        if (teethNotYetAssigned.Count == 0)
        {
            return;
        }

        // For example, if part 1 lies on the positive side (true), an unassigned tooth that
        // compares greater than the split tooth goes to part 1, and one that compares smaller goes
        // to part 2.
        var part1IsLeft = BridgePart1IsLeftOrRightOfAssignedTooth(bridgePart1, bridgePart2, assignedTooth);
        foreach (var tooth in teethNotYetAssigned)
        {
            tooth.AddPart(IsLeftOrRightOfTooth(tooth, assignedTooth) == part1IsLeft ? bridgePart1 : bridgePart2);
        }
    }

    private void AssignToothToBridgeSplitterAndRemoveExistingSplitter(Tooth assignedTooth, ToothPart bridgeSplitter)
    {
        // A tooth carries a single splitter, so any earlier splitter part is removed before the
        // new one is added.
        var existingSplitter = assignedTooth.GetPartByType(ToothPartType.BridgeSplitter);
        if (existingSplitter != null)
        {
            existingSplitter.RemovePart();
        }
        assignedTooth.AddPart(bridgeSplitter);
    }

    /// <summary>
    /// Takes part 1's side from whichever part has teeth away from the split tooth; if only part 2
    /// does, part 1 gets the opposite side. It throws when both parts lie on the same side, or when
    /// both hold only the split tooth.
    /// </summary>
    private bool? BridgePart1IsLeftOrRightOfAssignedTooth(ToothPart bridgePart1, ToothPart bridgePart2, Tooth assignedTooth)
    {
        var part1IsLeftOrRight = IsLeftOrRightOfTooth(bridgePart1, assignedTooth);
        var part2IsLeftOrRight = IsLeftOrRightOfTooth(bridgePart2, assignedTooth);

        if (part1IsLeftOrRight == part2IsLeftOrRight)
        {
            throw new ToothProcessorException("Unable to assign all teeth ");
        }

        if (part1IsLeftOrRight != null)
        {
            return part1IsLeftOrRight;
        }

        if (part2IsLeftOrRight == null)
        {
            return null;
        }

        return !part2IsLeftOrRight.Value;
    }

    /// <summary>
    /// Returns true when the part's teeth compare greater than the tooth along the jaw, and false
    /// when they compare smaller. It returns null when every comparison is zero, which also covers
    /// a part with no teeth, because All is true on an empty list. Teeth on both sides throw.
    /// Example: results [0, 2] give true, [0, -1] give false and [0] gives null.
    /// </summary>
    private bool? IsLeftOrRightOfTooth(ToothPart part, Tooth tooth)
    {
        var relativePositions = part.Teeth.Select(t => (int?)ToothSorter.SortTeethAlongJawCompare(t, tooth)).ToList();
        if (relativePositions.Any(c => c > 0) && relativePositions.Any(c => c < 0))
        {
            throw new ToothProcessorException(
                "Tooth numbers of bridgePart1 are inconsistent. Teeth where assigned left and right of tooth assigned for the split");
        }

        if (relativePositions.All(c => c == 0))
        {
            return null;
        }

        return relativePositions.Any(c => c > 0);
    }

    /// <summary>
    /// Equal positions throw here, because an unassigned tooth has to lie strictly on one side of
    /// the split tooth.
    /// </summary>
    private bool IsLeftOrRightOfTooth(Tooth tooth1, Tooth tooth2)
    {
        var isLeftOrRight = ToothSorter.SortTeethAlongJawCompare(tooth1, tooth2);
        if (isLeftOrRight == 0)
        {
            throw new ToothProcessorException("IsLeftOrRightOfTooth tooth1 and tooth2 had the same tooth number. That should not happen"); ;
        }

        return isLeftOrRight > 0;
    }

    /// <summary>
    /// When the splitter or bridge is missing, the only candidate is an existing AssignedTooth.
    /// Otherwise the candidates are every bridge tooth whose center cannot be approximated, plus
    /// the single tooth with its center closest to the splitter (the first one wins ties). An
    /// existing AssignedTooth goes to the front unless it is already listed.
    /// </summary>
    private List<Tooth> PossibleSplitTeeth(BridgeSplitModel splitModel)
    {
        var teeth = new List<Tooth>();
        if (splitModel.BridgeSplitter == null || splitModel.CurrentBridge == null)
        {
            if (splitModel.AssignedTooth != null)
            {
                teeth.Add(splitModel.AssignedTooth);
            }

            return teeth;
        }

        var splitterLocation = splitModel.BridgeSplitter.Location;
        double shortestSplitterToToothCenterDistance = Double.MaxValue;
        Tooth? closestTooth = null;
        foreach (var tooth in splitModel.CurrentBridge.Teeth)
        {
            Vec3 center;
            var thisCenter = ApproximateCenterForTooth(tooth);
            if (thisCenter != null)
            {
                center = thisCenter.Value;
            }
            else
            {
                teeth.Add(tooth);
                continue;
            }

            var distanceSplitterToToothCente = center.distanceTo(splitterLocation);
            if (center.distanceTo(splitterLocation) < shortestSplitterToToothCenterDistance)
            {
                shortestSplitterToToothCenterDistance = distanceSplitterToToothCente;
                closestTooth = tooth;
            }
        }

        if (closestTooth != null)
        {
            teeth.Add(closestTooth);
        }

        if (splitModel.AssignedTooth != null && !teeth.Contains(splitModel.AssignedTooth))
        {
            teeth.Insert(0, splitModel.AssignedTooth);
        }

        return teeth;
    }

    /// <summary>
    /// Falls back to the midpoint of the mesial and distal neighbour centers. Lifted nullable
    /// arithmetic yields null when either neighbour or its center is missing.
    /// </summary>
    private Vec3? ApproximateCenterForTooth(Tooth t)
    {
        return t.Center ?? (t.MesialNeighbor?.Center + t.DistalNeighbor?.Center) * 0.5f;
    }
}
