/*
 * Drives the dialog that designs a virtual gingiva or prosthetic base over the current bridge.
 * PrepareControlAction first settles which teeth form the bridge, possibly asking the user to join
 * neighbours or aborting silently. It then fills the sliders from construction parameters,
 * restores or creates the base boundary spline on the bridge bottom and one cervical margin spline
 * per tooth model. Apply (button or double-click) closes the boundary, writes slider values to the
 * processor and starts UpdatePostheticBase, while a 100 ms timer drives the progress bar and can
 * press the host's Next/OK button when the run ends. Timestamps recorded at each apply let
 * ApplyRequired tell whether Accept must apply again. AcceptAsync finalizes and stores the
 * cervical splines, Reject undoes, and Dispose restores the flags that preparation changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Forms = System.Windows.Forms;
using DentalProcessors;
using DentalConfig;
using DentalBaseDotNet;
using DentalGUIHelper;
using DentalData;
using DentalProcessors.Views;
using DentalServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using DentalHelperLib;
using DentalProcessors.ViewModels.Interface;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for VirtualWaxUpBaseProcessorControl.xaml
    /// </summary>
    public partial class VirtualWaxUpBaseProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Typed view of Processor. Both the property setter and ReattachExistingProcessor cast
        /// into it, so passing any other processor type throws InvalidCastException.
        /// </summary>
        private DentalProcessors.VirtualWaxUpBaseProcessor m_processor = null;

        /// <summary>
        /// Set at the end of PrepareControlAction when any bridge tooth has design mode
        /// VirtualGingivaAndBaseUpperAndLower; UpdateAcceptEnabled then keeps Accept disabled until
        /// at least one bridge base exists.
        /// </summary>
        private bool _basePartRequired = false;
        /// <summary>
        /// Created in PrepareControlAction and started with a 100 ms interval on every apply. Tick
        /// polls the running processor for progress; OnStop performs a pending auto-accept.
        /// </summary>
        private DispatcherTimerWithStopEvent m_Timer = null;
        /// <summary>
        /// Base boundary spline drawn on the bridge bottom. It is restored from the first bridge
        /// base whose metadata holds it, otherwise created empty; apply closes it and hands it to
        /// UpdatePostheticBase.
        /// </summary>
        private SplineCurveDrawingInterface m_spline = null;
        /// <summary>
        /// Held only while the processor is running, so scene context menus stay disabled during a
        /// run; UpdateButtonState releases it when the run ends and Dispose releases it on close.
        /// </summary>
        private Viewer.ContextMenusDisabledLock m_ContextMenusDisabledLock = null;        
        /// <summary>
        /// One cervical margin spline per tooth model part that has stored metadata or can be built
        /// from a feature label. They stay hidden and inactive unless the gingival margin tab is
        /// selected.
        /// </summary>
        private List<SplineCurveDrawingInterface> m_gingivalMargins = null;
        /// <summary>
        /// Last-change time of each cervical spline as of the last apply.
        /// GingivalMarginsChangedSinceLastApply treats a missing key or a different value as a
        /// change.
        /// </summary>
        private Dictionary<SplineCurveDrawingInterface, UInt64> m_gingivalMarginsLastChangedTIMEVALUE = null; //FOR CHANGE TO RECOMPUTE!!
        /// <summary>
        /// Last-change time of m_spline as of the last apply or of preparation. Compared in
        /// SplineChangedSinceLastApply; until PrepareControlAction overwrites the MaxValue start
        /// value, any real timestamp differs from it.
        /// </summary>
        private UInt64 m_SplineLastChangedTIMEVALUE = UInt64.MaxValue;
        /// <summary>
        /// Set by AcceptAsync when it has to apply first. m_Timer_OnStop clears it and, if the run
        /// succeeded, clicks the host's Next or OK button; apply clears it when the boundary has
        /// too few points.
        /// </summary>
        private bool m_AutoAcceptWhenDone = false;
        /// <summary>
        /// Built in PrepareControlAction from the final bridge tooth numbers joined by dashes, e.g.
        /// teeth 11, 12, 13 give "VirtualWaxUpBaseBoundary 11-12-13". It is used to find a stored
        /// boundary on the bases and is passed to the processor.
        /// </summary>
        string BaseBoundaryMetaDataKey;
        /// <summary>
        /// Key under which each tooth model's cervical spline is restored in PrepareControlAction
        /// and stored back in AcceptAsync.
        /// </summary>
        string CervicalMarginMetaDataKey = "VirtualWaxUpCervicalMargin";

        /// <summary>
        /// True when the control was attached to an existing processor; PrepareControlAction then
        /// skips all join-teeth questions and keeps the bridge as it is.
        /// </summary>
        private bool _isReattachExistingProcessor = false;
        
        public VirtualWaxUpBaseProcessorControl()
        {
            InitializeComponent();
        }

        #region Sequence

        /// <summary>
        /// The Processor
        /// </summary>
        public override IProcessor Processor
        {
            get { return m_processor; }
            set
            {
                m_processor = (VirtualWaxUpBaseProcessor)value;
            }
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            // The flag must be set before PrepareControlAction runs, because that method reads it
            // to skip the join questions.
            _isReattachExistingProcessor = true;
            m_processor = (VirtualWaxUpBaseProcessor)processor;
            PrepareControlAction();
        }

        /// <summary>
        /// Copies the visible slider values into construction parameters shared by every bridge
        /// tooth. buttonApply_Click calls it just before UpdatePostheticBase, so the run uses
        /// exactly what the sliders show.
        /// </summary>
        private void UpdateProcessorParameters()
        {
            m_processor.SetCommonParameterForTeeth(m_processor.CurrentBridge, ConstructionParam.VirtualGingivaThickness, ThicknessSlider.Value);
            // With the checkbox off the cervical thickness is written as 0; PrepareControlAction
            // and CervicalThicknessCheckbox_Checked read a stored 0 as disabled.
            m_processor.SetCommonParameterForTeeth(m_processor.CurrentBridge, ConstructionParam.VirtualGingivaThicknessCervical, CervicalThicknessCheckbox.IsChecked.GetValueOrDefault() ? CervicalThicknessSlider.Value : 0);
            m_processor.SetCommonParameterForTeeth(m_processor.CurrentBridge, ConstructionParam.VirtualGingivaMorphologicalClosureRadius, MorphologicalClosureRadiusSlider.Value);

            // The thimble crown sliders are made visible only when PrepareControlAction finds a
            // prereduced thimble crown. A hidden slider, or a visible slider with no value, leaves
            // the stored parameter unchanged.
            if (ThimbleCrownVirtualGingivaCervicalVertical.Visibility == Visibility.Visible)
            {
                //ONLY if thimble crown exists and user has visible these sliders.... else defaults are used.
                if (ThimbleCrownVirtualGingivaCervicalVertical.Value.HasValue)
                    m_processor.SetCommonParameterForTeeth(m_processor.CurrentBridge, ConstructionParam.VirtualGingivaThickness_ThimbleCrown_Vertical, ThimbleCrownVirtualGingivaCervicalVertical.Value);
            }
            if (ThimbleCrownVirtualGingivaCervicalHorizontal.Visibility == Visibility.Visible)
            {
                //ONLY if thimble crown exists and user has visible these sliders.... else defaults are used.
                if (ThimbleCrownVirtualGingivaCervicalHorizontal.Value.HasValue)
                    m_processor.SetCommonParameterForTeeth(m_processor.CurrentBridge, ConstructionParam.VirtualGingivaThickness_ThimbleCrown_Horizontal, ThimbleCrownVirtualGingivaCervicalHorizontal.Value);
            }
        }

        /// <summary>
        /// Runs once when the control opens. It settles the bridge teeth, where any user Cancel or
        /// an empty bridge throws StopProcessorControlWithoutErrorException to leave without error.
        /// Then it asks about discarding freeform work, seeds thickness parameters and sliders,
        /// stores an undo backup, builds the boundary key from the final bridge, sets up the
        /// splines and the camera, and hooks the double-click handler. Steps after the join
        /// questions depend on CurrentBridge no longer changing.
        /// </summary>
        public override void PrepareControlAction()
        {
            // Join questions apply only to a freshly created processor and only when the
            // application setting asks for them.
            if (!_isReattachExistingProcessor && Config.ApplicationSettings.VirtualGingivaAskToJoinManySeparatedTeeth)
            {
                // Entered when the wizard lets the processor compute applicable teeth, or when no
                // applicable tooth is selected yet.
                if (Processor.CalculateApplicableTeethForWizard == true || !m_processor.ApplicableTeeth.Any(t => t.Selected))
                {
                    //ADD ADDITIONAL TEETH TO PROCESSOR AND REJOIN
                    bool askToJoin = false;
                    var bridgeTeeth = m_processor.CurrentBridge;
                    var bridgeBottom = m_processor.CurrentBridgeBottom;
                    // A join is offered only if no base exists yet, a bridge bottom exists and the
                    // bridge has teeth. A single-tooth bridge always qualifies. A larger bridge
                    // qualifies only outside a wizard and only with no tooth selected.
                    if (m_processor.CurrentBridgeBases.Count == 0 && bridgeBottom != null && bridgeTeeth != null && bridgeTeeth.Count > 0)
                    {
                        if (bridgeTeeth.Count == 1)
                        {
                            askToJoin = true;
                        }
                        else if(IsInsideWizard==false)
                        {
                            if (m_processor.ApplicableTeeth.Count(t => t.Selected) == 0)
                            {
                                //single pontic inserion can be joined if multi bridge.
                                var possibleBridges = ToothSorter.FindPossibleBridgesIgnoringAnyConnectorFlagsOrReconstructionTypes(m_processor.CurrentBridge, false, ReconstructionTypeCollection.TeethWithoutReconstruction).SelectMany(t => t);
                                // Counts the designable teeth in all possible bridges built around
                                // the current bridge, ignoring connector flags. Example: 5 such
                                // teeth around a 3-tooth bridge is more than 3, so the user is
                                // asked.
                                var neighboursCount = possibleBridges.Where(t => VirtualGingivaDesignHelper.GetDesignMode(t) != VirtualGingivaDesignMode.NotDesignable).Count();
                                if (neighboursCount > m_processor.CurrentBridge.Count)
                                {
                                    askToJoin = true;
                                }
                            }
                        }
                    }
                    if (askToJoin)
                    {
                        //JOIN IF HAS DIRECT FIXED NEIGHBOUR
                        DentalData.Tooth sampleTooth = bridgeTeeth[0];
                        var bottom = bridgeBottom;

                        // An unknown IsLower counts as the lower jaw. Only applicable teeth of
                        // that jaw are candidates, and at least two are needed before anything can
                        // be joined.
                        bool isLower = sampleTooth.IsLower.GetValueOrDefault(true);
                        var applicableTeethSameJaw = m_processor.ApplicableTeethLowerOrUpper(isLower);
                        if (applicableTeethSameJaw != null && applicableTeethSameJaw.Count > 1)
                        {
                            // Collects the teeth reached from the sample tooth that use the same
                            // bridge bottom as their longitudinal attachment.
                            var teethToConnect = new DentalData.ToothList();

                            // Visited list and work queue in one, seeded with the first bridge
                            // tooth.
                            List<DentalData.Tooth> connectedTeeth = new List<DentalData.Tooth>();

                            //TEST NEIGHBOURS DIRECT
                            var allConnectedToAttachment = false;
                            connectedTeeth.Add(sampleTooth);
                            // Breadth-first walk: Count is read again on every pass, so neighbours
                            // appended during the loop are visited as well, and the Contains check
                            // stops a tooth from being queued twice.
                            for (int iTooth = 0; iTooth < connectedTeeth.Count; iTooth++)
                            {
                                var tooth = connectedTeeth[iTooth];
                                // Reaching any tooth that already has a software-created virtual
                                // gingiva part ends the walk, and no join is offered at all.
                                if (tooth[DentalData.ToothPartType.SoftwareCreatedVirtualGingivaPart] != null)
                                {
                                    allConnectedToAttachment = true;
                                    break;
                                }
                                // Only teeth on the same bridge bottom are collected and expanded;
                                // other teeth are visited but are dead ends. Example: from 13,
                                // with 12 and 11 on this bottom and 21 not, the walk collects 13,
                                // 12 and 11 and does not look past 21.
                                if (tooth[DentalData.ToothPartType.LongitudinalAttachment] == bottom)
                                {
                                    if (!teethToConnect.Contains(tooth))
                                    {
                                        teethToConnect.Add(tooth);
                                    }
                                    //get neighbours
                                    foreach (var neighb in applicableTeethSameJaw)
                                    {
                                        if (neighb.IsNeighbor(tooth, true))
                                        {
                                            if (!connectedTeeth.Contains(neighb))
                                            {
                                                connectedTeeth.Add(neighb);
                                            }
                                        }
                                    }
                                }
                            }

                            // Ask only when the walk found at least two teeth and met no existing
                            // gingiva part.
                            if (teethToConnect.Count > 1 && !allConnectedToAttachment)
                            {
                                // Sorted so the tooth numbers shown in the question and the new
                                // CurrentBridge follow jaw order.
                                ToothSorter.SortTeethAlongJaw(teethToConnect);

                                // Index of the chosen box item: 0 joins, 1 keeps the current
                                // bridge, 2 cancels. With auto-combine on it stays 0 without
                                // asking.
                                int result = 0;

                                //PARTIAL FRAMEWORK WITH SPECIAL QUESTION....
                                if (teethToConnect.Any(t => t.ReconstructionType == ReconstructionType.PartialFramework || t[ToothPartType.VirtualGingivaConnectToNextBridge] != null))
                                {
                                    // Partial frameworks, and teeth marked to connect to the next
                                    // bridge, get their own question, or are joined silently when
                                    // the auto-combine setting is on.
                                    if (Config.ApplicationSettings.PartialFrameworkVirtualGingivaAutoCombineBridges)
                                        result = 0; //YES
                                    else
                                    {
                                        // Fills the translation placeholders so each option's
                                        // description lists the teeth it would yield: the joined
                                        // set for Yes, the current bridge for No.
                                        ConfigBase.Translation.SetTranslationKeyword("VirtualGingivaDesignJoinAllTeethQuestionPartialFramework.Yes.Description", ConfigBase.Translation.StringFormat("VirtualGingivaDesignJoinAllTeethQuestion.GingivaInfo", DentalData.ToothList.ToothNumbersForDisplay(teethToConnect)));
                                        ConfigBase.Translation.SetTranslationKeyword("VirtualGingivaDesignJoinAllTeethQuestionPartialFramework.No.Description", ConfigBase.Translation.StringFormat("VirtualGingivaDesignJoinAllTeethQuestion.GingivaInfo", DentalData.ToothList.ToothNumbersForDisplay(m_processor.CurrentBridge)));

                                        var itemsPartialFramework = new List<DentalConfig.MultiMessageBoxItemData>();
                                        itemsPartialFramework.Add(new DentalConfig.MultiMessageBoxItemData(ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestionPartialFramework.Yes"], ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestionPartialFramework.Yes.Description"], ConfigBase.Icon["SingleGingivaCombined"]));
                                        itemsPartialFramework.Add(new DentalConfig.MultiMessageBoxItemData(ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestionPartialFramework.No"], ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestionPartialFramework.No.Description"], ConfigBase.Icon["SeparateGingivaParts"]));
                                        itemsPartialFramework.Add(new DentalConfig.MultiMessageBoxItemData(ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestion.Cancel"], ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestion.Cancel.Description"], ConfigBase.Icon["CancelWizardClose.Icon"]));
                                        result = DentalConfig.MultiMessageBox.Show("VirtualGingivaDesignJoinAllTeethQuestionPartialFramework", itemsPartialFramework);
                                    }
                                }
                                else
                                {
                                    ConfigBase.Translation.SetTranslationKeyword("VirtualGingivaDesignJoinAllTeethQuestion.Yes.Description", ConfigBase.Translation.StringFormat("VirtualGingivaDesignJoinAllTeethQuestion.GingivaInfo", DentalData.ToothList.ToothNumbersForDisplay(teethToConnect)));
                                    ConfigBase.Translation.SetTranslationKeyword("VirtualGingivaDesignJoinAllTeethQuestion.No.Description", ConfigBase.Translation.StringFormat("VirtualGingivaDesignJoinAllTeethQuestion.GingivaInfo", DentalData.ToothList.ToothNumbersForDisplay(m_processor.CurrentBridge)));

                                    var items = new List<DentalConfig.MultiMessageBoxItemData>()
                                    {
                                        new DentalConfig.MultiMessageBoxItemData(ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestion.Yes"], ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestion.Yes.Description"], ConfigBase.Icon["SingleGingivaCombined"]),
                                        new DentalConfig.MultiMessageBoxItemData(ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestion.No"], ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestion.No.Description"], ConfigBase.Icon["SeparateGingivaParts"]),
                                        new DentalConfig.MultiMessageBoxItemData(ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestion.Cancel"], ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestion.Cancel.Description"], ConfigBase.Icon["Cancel.Icon"])
                                    };
                                    result = DentalConfig.MultiMessageBox.Show(ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestion"], "", null, items);
                                }

                                // Cancel leaves the control without error; index 1 keeps the
                                // bridge unchanged.
                                if (result == 2)
                                {
                                    throw new StopProcessorControlWithoutErrorException();
                                    //CANCEL
                                }
                                else if (result == 0)
                                {
                                    //TOOTH LIST WAS CHOSEN CHANGE TEETH!
                                    foreach (var t in teethToConnect)
                                        if(!m_processor.ApplicableTeeth.Contains(t))
                                            m_processor.AddPossiblyApplicableTooth(t);
                                    
                                    // Joined teeth are first registered as applicable if they are
                                    // not yet, and then replace the bridge.
                                    m_processor.CurrentBridge = teethToConnect;
                                }
                            }
                        }
                    }

                    //CHECK BRIDGE TEETH!
                    var bridgeTeeth2 = m_processor.CurrentBridge;

                    // Second, separate join pass for partial frameworks. It looks in the same jaw
                    // for further partial frameworks outside the bridge and, if the extra setting
                    // is on, also for implant pontics and VMK teeth.
                    if (Config.ApplicationSettings.VirtualGingivaAskToJoinManySeparatedTeethAlwaysForPartialFramework)
                    {
                        // The bridge must be non-empty because its first tooth fixes the jaw used
                        // in the filter below.
                        if (bridgeTeeth2.Count > 0 && bridgeTeeth2.Any(t => t.ReconstructionType == ReconstructionType.PartialFramework)) //MAKE SURE THIS IS ONLY FOR PARTIAL FRAMEWORKS!
                        {
                            //check multiple partial frameworks (which don't connect to the same bridge)
                            var remainingPartialFrameworks = m_processor.ApplicableTeeth.Where(t =>
                                (t.ReconstructionType == ReconstructionType.PartialFramework || 
                                (Config.ApplicationSettings.VirtualGingivaAskToJoinManySeparatedTeethAlwaysForPartialFrameworkAndPontics && 
                                (t.ReconstructionType == ReconstructionType.Pontic || t.ReconstructionType == ReconstructionType.VMK) && t.ImplantType== ImplantType.Implant)) &&
                                t.IsUpper == bridgeTeeth2[0].IsUpper &&
                                !bridgeTeeth2.Contains(t)).ToList();

                            // With connect-to-next-bridge handling on, candidates that the helper
                            // would cut away from the nearest bridge tooth are dropped from the
                            // list.
                            if(Config.ApplicationSettings.VirtualGingivaConnectToNextBridgeModeConsiderations)
                            {
                                //if another bridge is considered
                                foreach (var tOther in remainingPartialFrameworks.ToList())
                                {
                                    // Nearest bridge tooth to the candidate by absolute difference
                                    // of extended tooth numbers.
                                    var t = bridgeTeeth2.OrderBy(x => Math.Abs(Tooth.TOOTH_NUMBER_TO_EXTENDED(x.ToothNumber) - Tooth.TOOTH_NUMBER_TO_EXTENDED(tOther.ToothNumber))).FirstOrDefault();
                                    // An unset width counts as NaN. When neither tooth of the pair
                                    // has a width set, the candidate stays in the list without
                                    // being checked.
                                    if (double.IsNaN(t.GetConstructionParamIfSet(ConstructionParam.VirtualGingivaConnectToNextBridgeWidth) ?? double.NaN) &&
                                        (double.IsNaN(tOther.GetConstructionParamIfSet(ConstructionParam.VirtualGingivaConnectToNextBridgeWidth) ?? double.NaN)))
                                    {
                                        //not requested!
                                        continue;
                                    }

                                    // Orders the pair by extended tooth number, lower first,
                                    // before the helper decides whether the pair stays joined.
                                    bool toOtherRight = (Tooth.TOOTH_NUMBER_TO_EXTENDED(t.ToothNumber) > Tooth.TOOTH_NUMBER_TO_EXTENDED(tOther.ToothNumber));
                                    ToothList tl;
                                    if(toOtherRight)
                                        tl = new DentalData.ToothList(new List<Tooth>() { tOther, t });
                                    else
                                        tl = new DentalData.ToothList(new List<Tooth>() { t, tOther });

                                    //test if different sides would lead to disconnect!
                                    List<DentalData.ToothList> toothListsToSeparate = new List<DentalData.ToothList>
                                    {
                                        tl
                                    };
                                    VirtualGingivaDesignHelper.VirtualGingivaConnectToNextBridgeJoinOrCutToothListsDependingOn(toothListsToSeparate);
                                    // More than one list means the helper split the pair, so the
                                    // candidate is removed. Removing is allowed here because the
                                    // loop runs over a copy of the list.
                                    if(toothListsToSeparate.Count >1)
                                    {
                                        //CUT OUT OTHERS....
                                        remainingPartialFrameworks.Remove(tOther);
                                    }
                                }
                            }

                            // No remaining candidates means no second question; the bridge stays
                            // as settled by the first pass.
                            if (remainingPartialFrameworks.Count > 0)
                            {
                                //partial frameworks found.

                                if (remainingPartialFrameworks.Any(t => t[ToothPartType.SoftwareCreatedVirtualGingivaPart] != null))
                                {
                                    //has virtual gingiva part cannot join
                                }
                                else
                                {
                                    // Proposed bridge: the remaining candidates plus the current
                                    // bridge teeth, with duplicates dropped by Union.
                                    ToothList remainingToothsToAddToBridge = new ToothList(remainingPartialFrameworks.Union(bridgeTeeth2).ToList());
                                    // The question is skipped only when the "not with
                                    // connect-to-next-bridge usage" setting is on and every
                                    // proposed tooth has a width set.
                                    if (!Config.ApplicationSettings.VirtualGingivaAskToJoinManySeparatedTeethAlwaysForPartialFrameworkButNotWithConstructionParamVirtualGingivaConnectToNextBridgeUsage ||
                                        remainingToothsToAddToBridge.Any(t => double.IsNaN(t.GetConstructionParamIfSet(ConstructionParam.VirtualGingivaConnectToNextBridgeWidth) ?? double.NaN)))
                                    {
                                        ToothSorter.SortTeethAlongJaw(remainingToothsToAddToBridge);

                                        ConfigBase.Translation.SetTranslationKeyword("VirtualGingivaDesignJoinAllTeethQuestionPartialFramework.Yes.Description", ConfigBase.Translation.StringFormat("VirtualGingivaDesignJoinAllTeethQuestion.GingivaInfo", DentalData.ToothList.ToothNumbersForDisplay(remainingToothsToAddToBridge)));
                                        ConfigBase.Translation.SetTranslationKeyword("VirtualGingivaDesignJoinAllTeethQuestionPartialFramework.No.Description", ConfigBase.Translation.StringFormat("VirtualGingivaDesignJoinAllTeethQuestion.GingivaInfo", DentalData.ToothList.ToothNumbersForDisplay(m_processor.CurrentBridge)));

                                        var item = new List<DentalConfig.MultiMessageBoxItemData>();
                                        item.Add(new DentalConfig.MultiMessageBoxItemData(ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestionPartialFramework.Yes"], ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestionPartialFramework.Yes.Description"], ConfigBase.Icon["SingleGingivaCombined"]));
                                        item.Add(new DentalConfig.MultiMessageBoxItemData(ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestionPartialFramework.No"], ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestionPartialFramework.No.Description"], ConfigBase.Icon["SeparateGingivaParts"]));
                                        item.Add(new DentalConfig.MultiMessageBoxItemData(ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestion.Cancel"], ConfigBase.Translation["VirtualGingivaDesignJoinAllTeethQuestion.Cancel.Description"], ConfigBase.Icon["CancelWizardClose.Icon"]));

                                        // Same item order as the first question: 0 joins, 1 keeps,
                                        // 2 cancels.
                                        int result = DentalConfig.MultiMessageBox.Show("VirtualGingivaDesignJoinAllTeethQuestionPartialFramework", item);
                                        if (result == 2)
                                        {
                                            throw new StopProcessorControlWithoutErrorException();
                                            //CANCEL
                                        }
                                        else if (result == 0)
                                        {
                                            //TOOTH LIST WAS CHOSEN CHANGE TEETH!
                                            foreach (var t in remainingToothsToAddToBridge)
                                                if (!m_processor.ApplicableTeeth.Contains(t))
                                                    m_processor.AddPossiblyApplicableTooth(t);

                                            // As in the first pass, new teeth are registered as
                                            // applicable before they replace the bridge.
                                            m_processor.CurrentBridge = remainingToothsToAddToBridge;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //CHECK BRIDGE TEETH!
            if (m_processor.CurrentBridge.Count == 0)
            {
                // An empty bridge, after all join handling, ends the control without an error.
                throw new StopProcessorControlWithoutErrorException();
            }

            //info about...
            {
                // Shows an informational hint with the bridge tooth numbers when the possible
                // bridges around the bridge hold more designable teeth than it has, using the same
                // count as the first join check.
                if (DentalData.ToothSorter.FindPossibleBridgesIgnoringAnyConnectorFlagsOrReconstructionTypes(m_processor.CurrentBridge, false, DentalData.ReconstructionTypeCollection.TeethWithoutReconstruction).SelectMany(t => t).Where(t => VirtualGingivaDesignHelper.GetDesignMode(t) != VirtualGingivaDesignMode.NotDesignable).Count() >
                    m_processor.CurrentBridge.Count)
                {
                    DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation.StringFormat("VirtualGingivaUseExpertToUseMoreTeethHint", DentalData.ToothList.ToothNumbersForDisplay(m_processor.CurrentBridge)), this.Title, MessageBoxImage.Information); //"Hint"
                }
            }

            // If any part to be modified, directly or indirectly, was processed by the freeform
            // base processor or is a bottom waxup, the user must agree to discard those changes.
            // Answering the second item (index 1) aborts, and only the first such part asks.
            foreach (var part in m_processor.GetAllPartsToModifyIncludingGetModifiedPartsIndirectly())
            {
                if (part.GetProcessorsUsed(typeof(DentalProcessors.FreeformVirtualWaxUpBaseProcessor)) ||
                    part.PartType == ToothPartType.BottomWaxup)
                {
                    List<DentalConfig.MultiMessageBoxItemData> items = new List<DentalConfig.MultiMessageBoxItemData>();
                    items.Add(new DentalConfig.MultiMessageBoxItemData(
                        ConfigBase.Translation["VirtualWaxUpBaseProcessorControl.DiscardFreeformingChanges_Yes.Title"],
                        ConfigBase.Translation["VirtualWaxUpBaseProcessorControl.DiscardFreeformingChanges_Yes"],
                        ConfigBase.Icon["Ok.Icon"]));
                    items.Add(new DentalConfig.MultiMessageBoxItemData(
                        ConfigBase.Translation["VirtualWaxUpBaseProcessorControl.DiscardFreeformingChanges_No.Title"],
                        ConfigBase.Translation["VirtualWaxUpBaseProcessorControl.DiscardFreeformingChanges_No"],
                        ConfigBase.Icon["Cancel.Icon"]));

                    int result = MultiMessageBox.Show("VirtualWaxUpBaseProcessorControl.DiscardFreeformingChangesQuestion.Title", "VirtualWaxUpBaseProcessorControl.DiscardFreeformingChangesQuestion", items);
                    if (result == 1)
                        throw new StopProcessorControlWithoutErrorException();
                    break;
                }
            }

            // Runs before m_Timer exists; the null check in UpdateButtonState skips stopping it.
            UpdateButtonState();

            // A new timer for each preparation. Both handlers check m_Timer and m_processor again,
            // so a tick arriving after Dispose just stops its timer.
            m_Timer = new DispatcherTimerWithStopEvent();
            m_Timer.Tick += m_Timer_Tick;
            m_Timer.OnStop += m_Timer_OnStop;

            m_AutoAcceptWhenDone = false;

            // Raises each tooth's gingiva thickness to its apex thickness when the apex is
            // positive and the thickness is unset or not above it. Example: apex 2.0 and thickness
            // 1.5 give 2.0; thickness 2.5 stays 2.5; apex 0 or unset changes nothing.
            foreach (var t in m_processor.CurrentBridge)
            {
                double? tg = t.GetConstructionParam(ConstructionParam.VirtualGingivaThicknessApex, false);
                double? cur = t.GetConstructionParam(ConstructionParam.VirtualGingivaThickness, false);
                if (!double.IsNaN(tg ?? double.NaN) && tg > 0)
                {
                    if ((double.IsNaN(cur ?? double.NaN) || (cur <= tg)))
                    {
                        t.SetConstructionParam(ConstructionParam.VirtualGingivaThickness, tg);
                    }
                }
                // Same rule applied to the parameter minima.
                tg = t.GetConstructionParamMinimum(ConstructionParam.VirtualGingivaThicknessApex);
                cur = t.GetConstructionParamMinimum(ConstructionParam.VirtualGingivaThickness);
                if (!double.IsNaN(tg ?? double.NaN) && tg > 0)
                {
                    if ((double.IsNaN(cur ?? double.NaN) || (cur <= tg)))
                    {
                        t.SetConstructionParamMinimum(ConstructionParam.VirtualGingivaThickness, tg);
                    }
                }
            }
            
            // For partial frameworks, warns when the full denture module is not allowed, but only
            // if the setting asks for that warning.
            if (m_processor.CurrentBridge.Any(t => t.ReconstructionType == ReconstructionType.PartialFramework) &&
                Config.ApplicationSettings.PartialFrameworkVirtualGingivaAllowOverdentureWorkflowWithoutFullDentureModuleWarnUser)
            {
                if(!DentalProcessors.DentalProcessorDLL.FullDentureAllowed)
                    DentalGUIHelper.SolverenNotification.Show("PartialFrameworkOverdentureToothPocketsRequireDentureModuleWarning", "PartialFrameworkOverdentureToothPocketsRequireDentureModuleWarning.Title", MessageBoxImage.Warning);
            }

            // The thimble sliders start hidden, so UpdateProcessorParameters leaves their
            // parameters alone unless the check below makes them visible.
            ThimbleCrownVirtualGingivaCervicalHorizontal.Visibility = Visibility.Collapsed;
            ThimbleCrownVirtualGingivaCervicalVertical.Visibility = Visibility.Collapsed;
            if (Config.ApplicationSettings.ThimbleConsiderForVirtualGingivaGeneration)
            {
                // Visible only if some bridge tooth has a prereduced thimble crown loaded.
                if (m_processor.CurrentBridge.Any(t => DentalProcessors.LoadToothmodelProcessor.GetPrereducedThimbleCrownIfLoaded(t) != null))
                {
                    //VISBLE!
                    ThimbleCrownVirtualGingivaCervicalHorizontal.Visibility = Visibility.Visible;
                    ThimbleCrownVirtualGingivaCervicalVertical.Visibility = Visibility.Visible;

                    //initial values...
                    ConfigureValueSliderFromParam(m_processor.CurrentBridge, ConstructionParam.VirtualGingivaThickness_ThimbleCrown_Horizontal, ThimbleCrownVirtualGingivaCervicalHorizontal);
                    ConfigureValueSliderFromParam(m_processor.CurrentBridge, ConstructionParam.VirtualGingivaThickness_ThimbleCrown_Vertical, ThimbleCrownVirtualGingivaCervicalVertical);
                }
            }

            ConfigureValueSliderFromParam(m_processor.CurrentBridge, ConstructionParam.VirtualGingivaThickness, ThicknessSlider);
            ConfigureValueSliderFromParam(m_processor.CurrentBridge, ConstructionParam.VirtualGingivaThicknessCervical, CervicalThicknessSlider);
            // The checkbox state comes from the stored cervical thickness: unset counts as 1 and
            // so enabled, a stored 0 means disabled.
            double? enableCervicalThickness = m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.VirtualGingivaThicknessCervical);
            CervicalThicknessCheckbox.IsChecked = enableCervicalThickness.GetValueOrDefault(1) > 0;
            // Called directly so the slider visibility and the checkbox label match the state just
            // set.
            CervicalThicknessCheckbox_Checked(this, null);
            ConfigureValueSliderFromParam(m_processor.CurrentBridge, ConstructionParam.VirtualGingivaMorphologicalClosureRadius, MorphologicalClosureRadiusSlider);
            // Called directly so the cervical slider maximum is capped by the thickness slider
            // from the start.
            thicknessSlider_ValueChanged(this, null);

            // Undo backup taken before this control changes any geometry; Reject and
            // buttonCancel_Click call UndoAction.
            m_processor.UndoActionStoreBackup(false);
            // Undo/redo information lives on the processor and is created only when it is missing,
            // then shared with the undo control.
            if (m_processor.UndoRedoControlInformation == null)
            {
                m_processor.UndoRedoControlInformation = new UndoRedoControlInformation();
            }
            undoRedoControl.UndoRedoControlInformation = m_processor.UndoRedoControlInformation;

            // The key uses CurrentBridge after all joins, so a stored boundary is found again only
            // for the same set of teeth.
            BaseBoundaryMetaDataKey = "VirtualWaxUpBaseBoundary " +string.Join("-", m_processor.CurrentBridge.Select(x => x.ToothNumber.ToString()));
            m_processor.BaseBoundaryMetaDataKey = BaseBoundaryMetaDataKey;

            using (new HourGlassHolder())
            {
                // Takes the boundary from the first bridge base whose metadata holds one under
                // this key.
                foreach (var part in m_processor.CurrentBridgeBases)
                {
                    if (m_spline == null)
                    {
                        m_spline = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(part, BaseBoundaryMetaDataKey, true);
                        if (m_spline != null)
                            break;
                    }
                }

                m_processor.PrepareAction();

                UpdateBridgeToothNumberDisplay();

                // Flags are saved before SetInitialPartVisibility changes them, so Dispose can
                // restore them.
                SaveTransparencyAndMouseColliderFlag();
                SaveVisibilityFlags();
                SetInitialPartVisibility();

                // Without a stored boundary, an empty spline is started that is inactive and not
                // yet added to the viewer; UpdateButtonState activates it when nothing is running.
                if (m_spline == null)
                {
                    m_spline = new SplineCurveDrawingInterface(GetScene(), true, false, 3);
                    m_spline.IsActive = false;
                    m_spline.IsAddedToViewer = false;
                }

                var bridgeBottom = m_processor.CurrentBridgeBottom;

                // The jaw matrix is applied to the bottom mesh before the bottom becomes the
                // spline's click target.
                bridgeBottom.ApplyTransformationToMeshUsingJawMatrix();

                m_spline.CurrentClickTargetObjectSingle = bridgeBottom;
                {
                    // Points may be placed on the bridge bottom, on any current tooth model, or on
                    // the bottom's undercut visualizer when one exists.
                    var objs = new List<ViewerObject>();
                    objs.Add(bridgeBottom);
                    objs.AddRange(m_processor.CurrentToothModelParts); //click on adjacent to place spline under gingiva...
                    var derivated = VirtualWaxUpBottomProcessor.GetUndercutVisualizer(bridgeBottom);
                    if (derivated != null)
                        objs.Add(derivated);
                    m_spline.SetCurrentClickTargetObjects(objs);
                    m_spline.CurrentClickTargetObjectDoNotProjectRenderPoints = false;
                    m_spline.ControlPointRadius = 0.2;
                    m_spline.ControlPointRadiusNearMouse = 0.25;
                    
                    m_spline.ColorOfLine = m_spline.ColorOfErrors = Config.ColorParams.GetColor("ProstheticBaseMargin");
                    m_spline.ColorOfControlPoints = Config.ColorParams.GetColor("ProstheticBaseMarginControlPoints");
                    m_spline.LineThickness = DentalData.Config.ApplicationSettings.PreparationMarginSplineThickness * m_spline.Viewer.SuggestedControlPointSizeFactor;
                    // Open while the user draws; apply closes it and clearing the margin opens it
                    // again.
                    m_spline.ClosedSpline = false;
                    m_spline.DisallowRemovingPointsByClickingBothButtonsWithoutHoveringOverAControlPoint = true;
                    m_spline.RecomputeRenderPoints();
                    // Registered with undo/redo so point edits can be undone; Dispose removes it
                    // again.
                    undoRedoControl.UndoRedoControlInformation.AddPart(m_spline, false);

                    // Baseline timestamp, so a restored boundary does not count as changed until
                    // the user edits it.
                    m_SplineLastChangedTIMEVALUE = m_spline.LastChangedTimeInMs;

                    // Called directly with null arguments to orient the view along the insertion
                    // axis; SetupCamera below sets the view again.
                    setViewToInsertionDirection(this, null);

                    //gingival spline...
                    m_gingivalMargins = new List<SplineCurveDrawingInterface>();
                    m_gingivalMarginsLastChangedTIMEVALUE = new Dictionary<SplineCurveDrawingInterface, ulong>();
                    foreach (var teethModel in m_processor.CurrentToothModelParts)
                    {
                        // Each tooth model's cervical margin comes from stored metadata, otherwise
                        // from the processor's feature-label construction. Models for which both
                        // give null get no spline.
                        SplineCurveDrawingInterface gingivalMarginSpline = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(teethModel, CervicalMarginMetaDataKey, false);
                        if (gingivalMarginSpline == null)
                        {
                            gingivalMarginSpline = m_processor.CreateGingivalMarginSplineFromFeatureLabel(teethModel);
                        }

                        if (gingivalMarginSpline != null)
                        {
                            gingivalMarginSpline.CurrentClickTargetObjectSingle = teethModel;
                            // Not serialized with the scene; AcceptAsync writes these splines into
                            // their tooth model's metadata instead.
                            gingivalMarginSpline.SerializationDisabled = true;
                            // Shown here only with the debug setting on;
                            // TabControl_SelectionChanged shows and activates them while the
                            // gingival margin tab is selected.
                            gingivalMarginSpline.Visible = Config.ApplicationSettings.VirtualGingivaShowDebugCervBoderSpline;
                            gingivalMarginSpline.IsActive = false;
                            gingivalMarginSpline.RecomputeRenderPoints();
                            m_gingivalMargins.Add(gingivalMarginSpline);
                            // Baseline timestamp for GingivalMarginsChangedSinceLastApply.
                            m_gingivalMarginsLastChangedTIMEVALUE[gingivalMarginSpline] = gingivalMarginSpline.LastChangedTimeInMs;
                        }
                    }

                    //MouseCollider OFF FOR JAW!
                    var jaw = GetJaw();
                    // Existing gingiva parts stop catching mouse hits so clicks reach the geometry
                    // behind them. m_Timer_Tick repeats this after each run and Dispose sets them
                    // back to Active.
                    foreach (var part in jaw.AllPartsOfType(ToothPartType.SoftwareCreatedVirtualGingivaPart))
                        part.IsMouseCollider = MouseColliderState.None;
                }

                UpdateButtonState();
            }

            SetupCamera();

            // Removed before being added, so preparing again does not subscribe the handler twice.
            GetScene().MouseDoubleClick -= OnMouseDoubleClick;
            GetScene().MouseDoubleClick += OnMouseDoubleClick;


            _basePartRequired = VirtualGingivaDesignHelper.GetDesignModes(m_processor.CurrentBridge).Contains(VirtualGingivaDesignMode.VirtualGingivaAndBaseUpperAndLower);
            // Accept starts enabled except for the base requirement just computed.
            UpdateAcceptEnabled(false);  
            UpdateTransparencyAndVisibilityFlag();
        }

        /// <summary>
        /// Looks against the bridge bottom's occlusal axis when a bottom exists and zooms to fit
        /// all tooth models. It does nothing without a processor or without tooth models.
        /// </summary>
        private void SetupCamera()
        {
            if (m_processor == null)
            {
                return;
            }

            List<ToothPart> partsToFit = m_processor.CurrentToothModelParts;
            if (partsToFit.Count == 0)
            {
                return;
            }

            var bridgeBottom = m_processor.CurrentBridgeBottom;
            if (bridgeBottom != null)
            {
                GetScene().ViewDirection = -bridgeBottom.AxisOcclusal;
            }

            GetScene().ZoomToObjects(partsToFit);
        }

        /// <summary>
        /// Shows the single tooth number, or the first and last after sorting along the jaw, e.g.
        /// "13 - 23". The sort works on the list returned by CurrentBridge.
        /// </summary>
        private void UpdateBridgeToothNumberDisplay()
        {
            if (m_processor == null)
            {
                return;
            }
            List<Tooth> bridgeTeeth = m_processor.CurrentBridge;
            if (bridgeTeeth == null || bridgeTeeth.Count == 0)
            {
                return;
            }

            if (bridgeTeeth.Count == 1)
            {
                bridgeToothNumbers.Content = bridgeTeeth[0].ToothNumberForDisplay;
            }
            else
            {
                ToothSorter.SortTeethAlongJaw(bridgeTeeth);

                bridgeToothNumbers.Content = bridgeTeeth.First().ToothNumberForDisplay + " - " + bridgeTeeth.Last().ToothNumberForDisplay;
            }
        }

        /// <summary>
        /// Makes the changes made by the processor visible in the scene and performs, e.g., necessary post processings.
        /// </summary>
        public override async Task<bool> AcceptAsync()
        {
            // When results are stale and nothing is running, apply starts and auto-accept is
            // marked. Returning false keeps the host open; m_Timer_OnStop presses Next or OK once
            // the run succeeds.
            if (ApplyRequired() && !m_processor.IsRunning)
            {
                m_AutoAcceptWhenDone = true;
                buttonApply_Click(this, null);
                return false;
            }

            // A computation still running is cancelled before finalizing.
            if (m_processor.IsRunning)
            {
                using (new HourGlassHolder())
                {
                    m_processor.Cancel();
                }
            }

            m_processor.FinalizeAction();

            // For teeth that received a gingiva part, a positive thickness below the apex
            // thickness lowers the apex toward it, but not under the apex minimum. Example: apex
            // 2.0, thickness 1.5, apex minimum 1.8 gives apex 1.8; with the minimum unset or at
            // most 0, the apex becomes 1.5.
            foreach (var tooth in m_processor.CurrentBridge)
            {
                if (tooth[DentalData.ToothPartType.SoftwareCreatedVirtualGingivaPart] != null)
                {
                    var hThi = tooth.GetConstructionParam(ConstructionParam.VirtualGingivaThicknessApex, false);
                    var thickness = tooth.GetConstructionParam(ConstructionParam.VirtualGingivaThickness, false);
                    if (thickness > 0 && thickness < hThi && !double.IsNaN(hThi) && !double.IsNaN(thickness))
                    {
                        //better this way...
                        var mininn = tooth.GetConstructionParamMinimum(ConstructionParam.VirtualGingivaThicknessApex);
                        if (double.IsNaN(mininn) || mininn <= 0)
                            mininn = thickness;
                        thickness = Math.Max(mininn, thickness);
                        tooth.SetConstructionParam(ConstructionParam.VirtualGingivaThicknessApex, thickness);
                    }
                }
            }

            // Records this processor's type on every current tooth model part.
            foreach (var part in m_processor.CurrentToothModelParts)
            {
                part.SetProcessorsUsed(m_processor.GetType());
            }
            // Bridge bases become clickable and fully opaque again once editing ends.
            if (m_spline != null)
            {
                foreach (var part in m_processor.CurrentBridgeBases)
                {
                    ViewerObject partViewerObject = part;
                    if (partViewerObject != null)
                    {
                        partViewerObject.IsMouseCollider = MouseColliderState.Active;
                        partViewerObject.OpacitySignedWithVisibility = 1;
                    }
                }
            }
            // Each cervical spline is stored in its own click-target tooth model under
            // CervicalMarginMetaDataKey, where the next PrepareControlAction restores it.
            if (m_gingivalMargins != null && m_gingivalMargins.Count > 0)
            {
                foreach (var col in m_gingivalMargins)
                {
                    var targViewerObject = col.CurrentClickTargetObjectSingle;
                    col.StoreSplineCurveToMeshMetaData(col.CurrentClickTargetObjectSingle, CervicalMarginMetaDataKey);
                }
            }

            // Auto-save runs only when the setting asks for it and only after everything above is
            // finalized.
            if (Config.ApplicationSettings.AutoSaveSceneOnImportantSteps)
                await AutoSaveSceneToProjectDirForProcessorAsync();

            return true;
        }

        /// <summary>
        /// Hides changes made originally and cancels the process
        /// </summary>
        public override bool Reject()
        {
            // Cancels any run, rolls back to the backup taken in PrepareControlAction, forces a
            // render pass and then rebuilds mesh accelerators for the modified parts.
            if (m_processor != null)
            {
                m_processor.Cancel();
            }
            m_processor.UndoAction();
            using (new HourGlassHolder())
            {
                VisualTreeConfigurator.DoWPFRedrawEvents(System.Windows.Threading.DispatcherPriority.Render, true);
                m_processor.InitMeshAcceleratorsForModifiedParts();
            }
            return true;
        }

        /// <summary>
        /// Accept is disabled while running, and also when a base is required but none exists yet.
        /// </summary>
        private void UpdateAcceptEnabled(bool isRunning)
        {
            AcceptEnabled = !isRunning;

            if (m_processor == null)
            {
                return;
            }
            if (!AcceptEnabled)
            {
                return;
            }

            if (_basePartRequired)
            {
                //Check if it exists
                if (m_processor.CurrentBridgeBases.Count == 0)
                {
                    AcceptEnabled = false;
                }
            }
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Undoes what preparation set up: stops the timer, cancels the processor, releases the
        /// context menu lock, unregisters and disposes the boundary spline, makes gingiva parts
        /// clickable again, restores saved flags and disposes the cervical splines. The finally
        /// block runs even after the early return when no processor is set, so the double-click
        /// handler is always unhooked and m_processor cleared.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (m_Timer != null)
                {
                    // Stopped and cleared first; late ticks then find m_Timer null and stop
                    // themselves.
                    m_Timer.Stop();
                    m_Timer = null;
                }

                if (m_processor == null)
                {
                    return;
                }
                m_processor.Cancel();

                if (this.m_ContextMenusDisabledLock != null)
                {
                    this.m_ContextMenusDisabledLock.Dispose();
                    this.m_ContextMenusDisabledLock = null;
                }

                if (m_spline != null)
                {
                    undoRedoControl.UndoRedoControlInformation.RemovePart(m_spline);
                    m_spline.Dispose();
                    m_spline = null;
                }
                var jaw = GetJaw();
                if (jaw != null)
                {
                    //set back MouseCollider!!!!
                    foreach (var part in jaw.AllPartsOfType(ToothPartType.SoftwareCreatedVirtualGingivaPart))
                    {
                        part.IsMouseCollider = MouseColliderState.Active;
                    }
                }
                // Restores the flags saved in PrepareControlAction before the processor's mesh
                // accelerators are rebuilt.
                RestoreVisibilityFlags();
                RestoreTransparencyAndMouseColliderFlag();
                m_processor.InitMeshAcceleratorsForModifiedParts();
                undoRedoControl.UndoRedoControlInformation = null;

                if (m_gingivalMarginsLastChangedTIMEVALUE != null)
                {
                    m_gingivalMarginsLastChangedTIMEVALUE.Clear();
                    m_gingivalMarginsLastChangedTIMEVALUE = null;
                }
                if (m_gingivalMargins != null)
                {
                    foreach (var col in m_gingivalMargins)
                    {
                        col.Dispose();
                    }
                    m_gingivalMargins.Clear();
                    m_gingivalMargins = null;
                }

            }
            finally
            {
                if(GetScene()!=null)
                    GetScene().MouseDoubleClick -= OnMouseDoubleClick;
                base.Dispose(disposing);
                m_processor = null;
            }
        }

        #endregion

        #region Apply/Cancel
        /// <summary>
        /// Starts the base computation. A boundary with fewer than 3 control points shows an error
        /// and drops any pending auto-accept. Otherwise the spline is closed and frozen, the 100 ms
        /// timer starts, slider values are written and the update is launched, and the current
        /// spline timestamps become the new baseline.
        /// </summary>
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null && m_spline == null)
            {
                return;
            }

            using (new HourGlassHolder())
            {
                //ensures it's drawn and no drawing event is delayed.
                GetScene().EnforceDrawNow();

                // Fewer than three control points are rejected before any state changes.
                if (m_spline.ControlPointCount < 3)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["VirtualWaxUpBase.ApplyError"], ConfigBase.Translation["DentalProcessors.VirtualWaxUpBaseProcessor.Title"]);
                    m_AutoAcceptWhenDone = false;
                    return;
                }

                m_spline.ClosedSpline = true;
                // Inactive while the computation runs; UpdateButtonState activates it again when
                // the run ends.
                m_spline.IsActive = false;

                // 100 ms polling interval; each tick updates the progress bar until the processor
                // stops running.
                m_Timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                m_Timer.Start();

                //ALL PARAMETERS.
                UpdateProcessorParameters();

                m_processor.UpdatePostheticBase(m_spline);

                // Timestamps are taken after the update starts, so only later edits make
                // ApplyRequired true again.
                m_SplineLastChangedTIMEVALUE = m_spline.LastChangedTimeInMs;
                foreach (var spline in m_gingivalMargins)
                {
                    m_gingivalMarginsLastChangedTIMEVALUE[spline] = spline.LastChangedTimeInMs;
                }
            }

            // Reflects the running state: apply disabled, cancel enabled, progress bar shown.
            UpdateButtonState();
        }

        /// <summary>
        /// Empties the boundary, opens it again for drawing and removes the current bridge bases
        /// from the jaw.
        /// </summary>
        private void buttonClearMargin_Click(object sender, RoutedEventArgs e)
        {
            m_spline.ClearControlPoints();
            m_spline.ClosedSpline = false;

            GetJaw().RemoveParts(m_processor.CurrentBridgeBases);
        }

        /// <summary>
        /// Decides whether accept must apply first. It is true with no processor or an empty bridge
        /// and false when no base exists. Otherwise it is true when the boundary, a cervical spline
        /// or a slider value differs from the last applied state.
        /// </summary>
        private bool ApplyRequired()
        {
            if (m_processor == null)
            {
                //in preparation model dialog before changes split
                return true;
            }

            if (m_processor.CurrentBridge.Count == 0)
            {
                return true;
            }

            if (m_processor.CurrentBridgeBases.Count == 0)
            {
                return false;
            }

            return SplineChangedSinceLastApply() || GingivalMarginsChangedSinceLastApply() || ConstructionParametersChanged();
        }

        private bool SplineChangedSinceLastApply()
        {
            if (m_spline == null)
            {
                return true;
            }
            if (m_spline.LastChangedTimeInMs != m_SplineLastChangedTIMEVALUE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A spline missing from the timestamp dictionary counts as changed.
        /// </summary>
        private bool GingivalMarginsChangedSinceLastApply()
        {
            foreach (var spline in m_gingivalMargins)
            {
                if (!m_gingivalMarginsLastChangedTIMEVALUE.ContainsKey(spline) ||
                    spline.LastChangedTimeInMs != m_gingivalMarginsLastChangedTIMEVALUE[spline])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares the sliders with the combined stored parameters using a tolerance of 0.001.
        /// Example: slider 1.2 against stored 1.2004 is unchanged, against 1.202 it is changed. An
        /// empty slider counts as unchanged, and if any of the three combined values is missing the
        /// result is changed.
        /// </summary>
        private bool ConstructionParametersChanged()
        {
            if (m_processor == null)
            {
                return true;
            }

            var teeth = m_processor.CurrentBridge;
            var combThickness = IProcessor.GetCombinedParameterForTeeth(teeth, ConstructionParam.VirtualGingivaThickness);
            var combCThickness = IProcessor.GetCombinedParameterForTeeth(teeth, ConstructionParam.VirtualGingivaThicknessCervical);
            var combMorphCloseRadius = IProcessor.GetCombinedParameterForTeeth(teeth, ConstructionParam.VirtualGingivaMorphologicalClosureRadius);
            double deltaToCompareValuesDisplayedAndStored = 0.001;
            // A cleared checkbox counts as cervical thickness 0, matching what
            // UpdateProcessorParameters writes.
            var currCervicalThickness = (CervicalThicknessCheckbox.IsChecked.GetValueOrDefault() ? CervicalThicknessSlider.Value : 0);
            if (combThickness.HasValue && combCThickness.HasValue && combMorphCloseRadius.HasValue)
            {
                if ((!ThicknessSlider.Value.HasValue || !(Math.Abs(ThicknessSlider.Value.Value - combThickness.Value) > deltaToCompareValuesDisplayedAndStored)) &&
                    (!currCervicalThickness.HasValue || !(Math.Abs(currCervicalThickness.Value - combCThickness.Value) > deltaToCompareValuesDisplayedAndStored)) &&
                    (!MorphologicalClosureRadiusSlider.Value.HasValue || !(Math.Abs(MorphologicalClosureRadiusSlider.Value.Value - combMorphCloseRadius.Value) > deltaToCompareValuesDisplayedAndStored)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// After disposal, a stray timer only stops itself. While running, the watchdog's main
        /// steps are mapped onto the progress bar. When the run is over, the timer stops, buttons
        /// refresh and gingiva parts present after the run stop catching mouse hits.
        /// </summary>
        private void m_Timer_Tick(object sender, EventArgs e)
        {
            if (m_Timer == null || m_processor == null)
            {
                var timer = sender as System.Windows.Threading.DispatcherTimer;
                if (timer != null && timer.IsEnabled)
                {
                    timer.Stop();
                }
                return;
            }

            if (!m_processor.IsRunning)
            {
                m_Timer.Stop();

                UpdateButtonState();

                //MouseCollider OFF FOR JAW!
                var jaw = GetJaw();
                if(jaw!=null)
                    foreach (var part in jaw.AllPartsOfType(ToothPartType.SoftwareCreatedVirtualGingivaPart))
                        part.IsMouseCollider = MouseColliderState.None;
            }
            else
            {
                AsyncOperationWatchDog watchDog = m_processor.WatchDog;
                if (watchDog != null)
                {
                    int totalStepCount = watchDog.MainStepCount;
                    // ProgressMainStep 0 is shown as step 1. The value is clamped into 0..total:
                    // with total 4, ProgressMainStep 4 gives 5 and is shown as 4, and
                    // ProgressMainStep -2 gives -1 and is shown as 0. A total below 1 becomes 0.
                    int currentStepCount = watchDog.ProgressMainStep + 1;

                    if (totalStepCount < 1)
                    {
                        totalStepCount = 0;
                    }
                    if (currentStepCount > totalStepCount)
                    {
                        currentStepCount = totalStepCount;
                    }
                    else if (currentStepCount < 1)
                    {
                        currentStepCount = 0;
                    }

                    progressBar1.Minimum = 0;
                    progressBar1.Maximum = totalStepCount;
                    progressBar1.Value = currentStepCount;
                    progressBar1.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Performs the deferred accept. It acts only when AcceptAsync asked for it, Accept is
        /// enabled and the run succeeded. It walks up the visual tree to the wizard host and clicks
        /// Next, or to the dialog host and clicks OK. The flag is cleared first, so a failed run
        /// leaves no pending accept.
        /// </summary>
        private void m_Timer_OnStop(object sender, EventArgs e)
        {
            //From m_Timer - OnStop
            if (m_Timer == null || m_processor == null)
            {
                var timer = sender as System.Windows.Threading.DispatcherTimer;
                if (timer != null && timer.IsEnabled)
                {
                    timer.Stop();
                }
                return;
            }

            if (m_AutoAcceptWhenDone)
            {
                m_AutoAcceptWhenDone = false;
                UpdateButtonState();
                if (AcceptEnabled && m_processor.IsSuccess)
                {   
                    DependencyObject depObj = this;
                    while ((depObj = VisualTreeHelper.GetParent(depObj)) != null)
                    {
                        if (IsInsideWizard)
                        {
                            var wizHost = depObj as ControlHostWizard;
                            if (wizHost != null)
                            {
                                wizHost.NextButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, wizHost.NextButton));
                                break;
                            }
                        }
                        else
                        {
                            var diaHost = depObj as ControlHostDialog;
                            if (diaHost != null)
                            {
                                diaHost.buttonOK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, diaHost.buttonOK));
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Central refresh of controls from the processor's running and success state, called after
        /// each action, by the tab handler and by the timer.
        /// </summary>
        private void UpdateButtonState()
        {
            if (m_processor == null)
            {
                return;
            }

            bool isRunning = m_processor.IsRunning;
            bool success = m_processor.IsSuccess;
            // A failed run still counts as success for the close default as long as some base
            // exists.
            if (!success && m_processor.CurrentBridgeBases.Count > 0)
            {
                //show error only if result available...
                success = true;
            }

            if (!isRunning && m_Timer != null)
            {
                m_Timer.Stop();
            }
            if (!isRunning)
            {
                progressBar1.Value = 0;
            }

            if (m_spline != null)
            {
                if (isRunning && m_spline.IsActive)
                {
                    m_spline.IsActive = false;
                }
                else if (!isRunning && !m_spline.IsActive)
                {
                    m_spline.IsActive = true;
                }
            }

            undoRedoControl.IsEnabled = !isRunning;
            progressBar1.Visibility = isRunning ? Visibility.Visible : Visibility.Hidden;
            buttonApply.IsEnabled = !isRunning;
            buttonCancel.IsEnabled = isRunning;
            UpdateAcceptEnabled(isRunning);

            // Closing defaults to the accept or reject action only when idle, successful and with
            // nothing left to apply.
            DefautAcceptOrRejectActionOnClose = !isRunning && success && !ApplyRequired();

            if (isRunning)
            {
                if (m_ContextMenusDisabledLock == null)
                {
                    //Disable context menus while calculation is running -> So user can't start conflicting processors
                    m_ContextMenusDisabledLock = GetScene().GetContextMenusDisabledLock();
                }
            }
            else
            {
                if (m_ContextMenusDisabledLock != null)
                {
                    m_ContextMenusDisabledLock.Dispose();
                    m_ContextMenusDisabledLock = null;
                }
            }

            // Tabs are locked while running, so the user cannot switch between boundary and
            // cervical editing during a computation.
            tabControl.IsEnabled = !isRunning;
        }

        /// <summary>
        /// Aborts a running computation, finalizes and rolls back to the undo backup; when idle it
        /// only refreshes the controls.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || m_processor.IsRunning == false)
            {
                UpdateButtonState();
                return;
            }
            using (new HourGlassHolder())
            {
                m_processor.Cancel();
                m_processor.FinalizeAction();
                m_processor.UndoAction();
            }
            UpdateButtonState();
        }

        /// <summary>
        /// Centers rotation on the bridge bottom, sets the view axes from the negative occlusal
        /// axis, zooms to the bottom and redraws at once. It does nothing without a processor or a
        /// bottom.
        /// </summary>
        private void setViewToInsertionDirection(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
            {
                return;
            }
            using (new HourGlassHolder())
            {
                var part = m_processor.CurrentBridgeBottom;
                if (part != null)
                {
                    Vec3 advancedInsertionAxis = part.AxisOcclusal;
                    var scene = GetScene();
                    scene.SetRotationCenter(part.GetCenter());
                    scene.SetViewAxes(Vec3.Zero, Vec3.AxisY, -advancedInsertionAxis);
                    part.ZoomToObject();

                    scene.EnforceDrawNow();
                }
            }
        }

        #endregion

        /// <summary>
        /// On the properties tab, the boundary spline's data is backed up and the spline is made
        /// active. Cervical splines are visible and editable only while their own tab is selected.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabProperties.IsSelected && m_spline != null)
            {
                m_spline.Backup_StoreData(true);
                m_spline.IsActive = true;
            }

            if (m_gingivalMargins != null)
            {
                foreach (var spline in m_gingivalMargins)
                {
                    spline.Visible = tabGingivalMargin.IsSelected;
                    spline.IsActive = tabGingivalMargin.IsSelected;
                }
            }

            UpdateButtonState();
        }

        /// <summary>
        /// A left double-click in the scene applies, but only on the properties tab, with an idle
        /// processor and a boundary of at least three points.
        /// </summary>
        private void OnMouseDoubleClick(object sender, Forms.MouseEventArgs e)
        {
            if (m_processor == null ||
                m_processor.IsRunning == true ||
                m_spline == null ||
                m_spline.ControlPointCount < 3 ||
                tabProperties == null)
            {
                return;
            }
            if (tabProperties.IsSelected && (e.Button == Forms.MouseButtons.Left))
            {
                buttonApply_Click(null, null);
                UpdateButtonState();
            }
        }

        /// <summary>
        /// Caps the cervical slider at the total thickness, and an empty thickness gives a maximum
        /// of 0. The cervical value is assigned again only when below the new maximum: with
        /// thickness 2.0, cervical 1.5 is kept, while 2.5 is not reassigned here.
        /// </summary>
        private void thicknessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            var cervicalThickness = CervicalThicknessSlider.Value;
            CervicalThicknessSlider.MaxSlider = ThicknessSlider.Value ?? 0;
            if (cervicalThickness != null && cervicalThickness < CervicalThicknessSlider.MaxSlider)
            {
                CervicalThicknessSlider.Value = cervicalThickness;
            }
        }
        
        /// <summary>
        /// Checked: clears the label text and shows the slider. If the stored cervical thickness is
        /// exactly 0, the slider gets the configured default, and an unset value counts as 1 and
        /// keeps the slider value. Unchecked: hides the slider and shows the explanatory label,
        /// after which UpdateProcessorParameters writes 0.
        /// </summary>
        private void CervicalThicknessCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (CervicalThicknessCheckbox.IsChecked ?? false)
            {
                CervicalThicknessCheckbox.Content = "";
                CervicalThicknessSlider.Visibility = Visibility.Visible;
                if (m_processor != null)
                {
                    var storedCervicalThickness = m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.VirtualGingivaThicknessCervical) ?? 1;
                    if (storedCervicalThickness == 0)
                    {
                        CervicalThicknessSlider.Value = Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.VirtualGingivaThicknessCervical];
                    }
                }
            }
            else
            {
                CervicalThicknessCheckbox.Content = ConfigBase.Translation["VirtualWaxUpBase.GingivaAroundTeeth"];
                CervicalThicknessSlider.Visibility = Visibility.Hidden;
            }
        }
    }
}
