/*
 * Splits a bridge or bar part into two halves. PrepareAction stores an undo backup and then builds
 * SplitModel through the factory. GetApplicableTeeth drops every tooth that shares a part with a
 * tooth flagged as unsplittable. The accepted and modified part types depend on settings and on
 * AcceptsNonSLMPart. UndoAction removes both halves and then either restores the modified parts
 * while keeping the splitter, or removes an unsplit splitter and performs the full base undo.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Ioc;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.BridgeSplit.Models;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using System.Collections.Generic;

namespace DentalProcessors.Models
{
    /// <summary>
    /// The attribute lists the MergePartsProcessor by name as compatible with this processor.
    /// </summary>
    [ProcessorIsCompatibleWithTheseOtherProcessors("DentalProcessors.MergePartsProcessor")]
    public class BridgeSplitProcessor : IProcessor, IBridgeSplitProcessor
    {
        internal IBridgeModelFactoryService ModelFactory { get; set; } = DependencyLocator.GetDependency<IBridgeModelFactoryService>();
        internal IBridgeSplittingService SplittingService { get; set; } = DependencyLocator.GetDependency<IBridgeSplittingService>();
        internal ApplicationSettingsProviderCAD Settings { get; set; } = DependencyLocator.GetDependency<ApplicationSettingsProviderCAD>();

        /// <summary>
        /// Each PrepareAction replaces this model. Until the first prepare it is an empty model.
        /// </summary>
        public BridgeSplitModel SplitModel { get; private set; } = new BridgeSplitModel();
        /// <summary>
        /// Widens GetInputParts with USER_MERGE and the non-SLM support type. When bar splitting is
        /// enabled it also adds BAR_NONSLM.
        /// </summary>
        public bool AcceptsNonSLMPart { get; set; }

        public BridgeSplitProcessor()
        {
            ControlTypeName = "DentalProcessors.ViewModels.BridgeSplitProcessorViewModel, DentalProcessors.ViewModels";
            ModifiesOnlyOnePart = true;
        }

        public override void PrepareAction()
        {
            this.LogPrepareActionCall();
            ProcessorExceptionReset();
            // The backup is stored before the model is built, so the keepSplitter undo path can
            // compare parts against it.
            this.UndoActionStoreBackup(false);

            SplitModel = ModelFactory.CreateBridgeSplitModelForProcessor(this);
        }

        public override List<Tooth>? GetApplicableTeeth(List<Tooth>? tryTeeth, ref int priority)
        {
            List<Tooth>? applicableTeeth = base.GetApplicableTeeth(tryTeeth, ref priority);
            // A null result from the base class is turned into an empty list.
            if (applicableTeeth == null)
            {
                return new List<Tooth>();
            }

            // The loop iterates over a copy because teeth are removed from applicableTeeth inside
            // it. For a bridge spanning teeth 3–5 with tooth 4 flagged at 1.0, all of 3, 4 and 5
            // are removed.
            foreach (var existingTooth in new List<Tooth>(applicableTeeth))
            {
                if (existingTooth != null && existingTooth.GetConstructionParam(ConstructionParam.PartCantBeSplit, false) == 1.0)
                {
                    foreach (var part in existingTooth.GetAllPartsByTypeOrderedByTypeList(GetInputParts()))
                    {
                        if (part != null)
                        {
                            foreach (Tooth tooth in part.Teeth)
                            {
                                applicableTeeth.Remove(tooth);
                            }
                        }
                    }
                }
            }

            return applicableTeeth;
        }

        public override ToothPartTypeCollection GetModifiedParts()
        {
            ToothPartTypeCollection result = new(ToothPartType.ABUTMENTBAR, ToothPartType.ABUTMENTBARSUPPORT);
            // BAR is a modified type only when the setting allows splitting bars, which mirrors
            // GetInputParts.
            if (Settings.BridgeSplitCanSplitBars)
            {
                result.Add(ToothPartType.BAR);
            }
            return result;
        }

        public override ToothPartTypeCollection GetInputParts()
        {
            ToothPartTypeCollection result = new(ToothPartType.ABUTMENTBAR, ToothPartType.ABUTMENTBARSUPPORT);
            if (AcceptsNonSLMPart)
            {
                result.Add(ToothPartType.USER_MERGE);
                result.Add(ToothPartType.ABUTMENTBARSUPPORT_NONSLM);
            }

            if (Settings.BridgeSplitCanSplitBars)
            {
                result.Add(ToothPartType.BAR);
                if (AcceptsNonSLMPart)
                {
                    result.Add(ToothPartType.BAR_NONSLM);
                }
            }
            return result;
        }

        public override ToothPartTypeCollection GetModifiedPartsIndirectly()
        {
            return new ToothPartTypeCollection(ToothPartType.BRIDGE_SPLITTER);
        }

        public override ReconstructionTypeCollection GetForbiddenReconstructionType()
        {
            // Dentures are forbidden only when the setting is on. Otherwise no reconstruction type
            // is forbidden.
            if (Settings.BridgeSplitDisableProcessorForDentures)
            {
                return new ReconstructionTypeCollection(ReconstructionType.Denture);
            }
            return ReconstructionTypeCollection.None;
        }

        public override void UndoAction()
        {
            // The interface undo discards the splitter, which goes through the full base undo.
            UndoAction(false);
        }

        public void UndoAction(bool keepSplitter)
        {
            if (SplitModel.BridgePart1 != null)
            {
                SplitModel.BridgePart1.RemovePart();
            }
            if (SplitModel.BridgePart2 != null)
            {
                SplitModel.BridgePart2.RemovePart();
            }
            // Both halves are removed and cleared in either undo mode.
            SplitModel.BridgePart1 = null;
            SplitModel.BridgePart2 = null;

            if (keepSplitter)
            {
                // Restores only the modified part types from the backup. It assumes PrepareAction
                // stored one, because of the null-forgiving access below.
                UndoAction(this.GetModifiedParts());

                //remove newly created parts
                foreach (Tooth tooth in ApplicableTeeth)
                {
                    ToothBackup? backup = this.UndoActionBackup!.GetBackup(tooth);
                    List<ToothPart> partsToRemove = new();
                    foreach (ToothPart toothPart in tooth.Parts)
                    {
                        // Picks out parts of modified types that were absent from the backup,
                        // meaning they were created after prepare. Indirectly modified types such
                        // as the splitter are excluded.
                        if (this.GetModifiedParts().Contains(toothPart.PartType)
                            && !this.GetModifiedPartsIndirectly().Contains(toothPart.PartType)
                            && !backup!.PartsInThisBackup.Contains(toothPart))
                        {
                            partsToRemove.Add(toothPart);
                        }
                    }
                    foreach (ToothPart toothPart in partsToRemove)
                    {
                        if (toothPart != null)
                        {
                            toothPart.RemovePart();
                            // Disposes the part only if removing it did not already dispose it.
                            if (!toothPart.IsDisposedViewerObject)
                            {
                                toothPart.Dispose();
                            }
                        }
                    }
                }
            }
            else
            {
                ToothPart? toothPart = SplitModel.BridgeSplitter;
                if (toothPart != null)
                {
                    // The splitter part is removed only while the split service reports the model
                    // as not split.
                    if (!SplittingService.IsSplit(SplitModel))
                    {
                        toothPart.RemovePart();
                    }
                }

                base.UndoAction();
            }
        }
    }
}
