/*
 * Code-behind for the WPF step that lets the user fit restorations against the opposing jaw
 * (occlusal tab) and against neighbouring teeth (approximal tab). The Processor setter must run
 * before PrepareControlAction. PrepareControlAction has the processor prepare itself, enables the
 * tabs it reports as executable, and collects the desired antagonist distance of each part into
 * two sliders. It then sets up the static/dynamic and upper/lower jaw choices and may schedule an
 * automatic run. The button and slider handlers pass the current UI state to processor operations,
 * and ToothProcessorException is turned into a message plus a processor reset. Accept finalizes
 * the processor's action and Reject undoes it. For bite splints, transparency and visibility flags
 * are saved during preparation and restored in Dispose.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{

    /// <summary>
    /// Interaction logic for AdjustingOcclusionsProcessorControl.xaml
    /// </summary>
    public partial class AdjustingOcclusionsProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Typed view of the processor. The Processor setter casts into it, so assigning any other
        /// processor type throws InvalidCastException.
        /// </summary>
        AdjustingOcclusionsProcessor m_processor;
        /// <summary>
        /// Overwritten for every tooth that has a part to modify, so after preparation it holds the
        /// viewer of the last such part.
        /// </summary>
        Viewer m_Viewer = null;
        Scene m_Scene = null;
        /// <summary>
        /// Checkbox state captured at the moment an approximal button is clicked; an indeterminate
        /// checkbox is stored as false.
        /// </summary>
        bool pullToNeighbor = false;
        
        public Scene Scene { get { return m_Scene; } set { if (m_Scene == value) return; m_Scene = value; } }


        /// <summary>
        /// The translated captions are assigned after InitializeComponent because the named
        /// controls exist only once the XAML has been loaded.
        /// </summary>
        public AdjustingOcclusionsProcessorControl()
        {
            InitializeComponent();

            this.radioButtonStaticOcclusions.Content = ConfigBase.Translation["AdjustingOcclusionsProcessor.StaticOcclusions"];
            this.radioButtonDynamicOcclusions.Content = ConfigBase.Translation["AdjustingOcclusionsProcessor.DynamicOcclusions"];
            this.buttonCutOcclusions.Content = ConfigBase.Translation["AdjustingOcclusionsProcessor.CutOcclusions"];
            this.buttonAutoAdjust.Content = ConfigBase.Translation["AdjustingOcclusionsProcessor.AutoAdjust"];
            this.labelCopingDistance.Content = ConfigBase.Translation["AdjustingOcclusionsProcessor.CopingDistanceToAntagonist"];
            this.labelAnatomicPartsDistance.Content = ConfigBase.Translation["AdjustingOcclusionsProcessor.AnatomicPartsDistanceToAntagonist"];

            this.buttonCutApproximal.Content = ConfigBase.Translation["AdjustingOcclusionsProcessor.CutApproximal"];
            this.buttonAutoAdjustApproximal.Content = ConfigBase.Translation["AdjustingOcclusionsProcessor.AutoAdjustApproximal"];
            this.labelDistanceApproximal.Content = ConfigBase.Translation["AdjustingOcclusionsProcessor.DistanceToNeighbor"];
            this.checkBoxPullToNeighbor.Content = ConfigBase.Translation["AdjustingOcclusionsProcessor.PullToNeighbor"];
            this.labelPullCutDepth.Content = ConfigBase.Translation["AdjustingOcclusionsProcessor.PullToNeighborCutIntrusion"];
        }

        /// <summary>
        /// A null value passes through the cast; any other processor type throws
        /// InvalidCastException.
        /// </summary>
        public override IProcessor Processor { get { return m_processor; } set { m_processor = (AdjustingOcclusionsProcessor)value; } }
        /// <summary>
        /// The title is looked up in the translation table on every read, so a change of language
        /// shows on the next access.
        /// </summary>
        public override string Title { get { return ConfigBase.Translation["DentalProcessors.AdjustingOcclusionsProcessor.Title"]; } }


        /// <summary>
        /// Rebuilds the whole control from the processor's state. It is called on first show and
        /// again from ReattachExistingProcessor, so every UI setting here is recomputed rather than
        /// accumulated.
        /// </summary>
        public override void PrepareControlAction()
        {
            //=======================================================================================================================
            // Now prepare for adaptation
            //=======================================================================================================================
            m_processor.PrepareAction();

            // Later steps index ApplicableTeeth[0], so preparation stops here with an exception
            // when the processor found no teeth.
            if (m_processor.ApplicableTeeth.Count < 1)
                throw new Exception("AdjustingOcclusionsProcessor.StartAction() called, but applicable teeth count < 1");
            
            // When both adaptations are executable, the occlusal tab is selected last and wins,
            // unless the processor's last action below says otherwise.
            if (m_processor.adjustingToNeighborsIsExecutable)
            {
                tabItemApproximalAdaptation.IsEnabled = true;
                tabItemApproximalAdaptation.IsSelected = true;
            }

            if (m_processor.adjustingToOcclusionsIsExecutable)
            {
                tabItemOcclusalAdaptation.IsEnabled = true;
                tabItemOcclusalAdaptation.IsSelected = true;
            }

            // Tab item selection is recognized automatically in Accept Method. 
            if (m_processor.LastActionWasApproximal != null && this.tabItemOcclusalAdaptation.IsEnabled && this.tabItemApproximalAdaptation.IsEnabled)
            {
                if ((bool)m_processor.LastActionWasApproximal)
                { this.tabItemApproximalAdaptation.IsSelected = true; }
                else
                { this.tabItemOcclusalAdaptation.IsSelected = true; }
            }


            //=======================================================================================================================
            // Disable the magic wand button if it is a bitesplint
            //=======================================================================================================================
            m_processor.clearThresholdsAndRequiredCusps();

            // For each part category, these accumulators track whether all parts share one desired
            // antagonist distance. That shared value becomes the slider's starting value; when the
            // parts differ, the slider starts at null.
            double? commonDistanceToAntagonistForReducedParts = null;
            bool doesReducedPartExist = false;
            bool hasSameDistanceToAntagonistForAllReducedParts = true;

            double? commonDistanceToAntagonistForAnatomicParts = null;
            bool doesAnatomicPartExist = false;
            bool hasSameDistanceToAntagonistForAllAnatomicParts = true;

            // Teeth are added at most once; these lists feed the slider range computation further
            // down and are dropped afterwards.
            List<Tooth> teethWithReducedParts = new List<Tooth>();
            List<Tooth> teethWithAnatomicParts = new List<Tooth>();

            // Per tooth: classify its part, update the distance accumulators, turn vertex
            // colouring off, register the part for undo/redo, and pass the tooth's configured cusp
            // thresholds to the processor.
            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {

                // Teeth numbered zero are skipped completely, so they add no parts, distances,
                // undo entries or thresholds.
                if (tooth.ToothNumber == 0)
                    continue;

                //first we configure the global parameters, which concern the current envirunment
                ToothPart toothPart = m_processor.GetPartToModify(tooth);
                if (toothPart != null)
                {
                    //if selected tooth has inlay or onlay partType, we get the range of the distance and
                    //set the value
                    if (m_processor.adjustingToOcclusionsIsExecutable)
                    {
                        // Reduced and anatomic membership are tested independently, so a part type
                        // listed in both collections updates both accumulators.
                        if (ToothPartTypeCollection.ReducedParts.Contains(toothPart.PartType))
                        {
                            doesReducedPartExist = true;
                            if (!teethWithReducedParts.Contains(tooth))
                                teethWithReducedParts.Add(tooth);

                            double distanceToAntagonistForReducedParts = m_processor.GetDesiredDistanceToAntagonist(toothPart);
                            // First reduced part: take its distance. Any later part with a
                            // different distance clears the common value and the flag, and after
                            // that neither branch runs again. Example: 0.2, 0.2, 0.3, 0.2 gives
                            // 0.2, stays 0.2, turns null, stays null.
                            if (commonDistanceToAntagonistForReducedParts == null && hasSameDistanceToAntagonistForAllReducedParts == true)
                            {
                                commonDistanceToAntagonistForReducedParts = distanceToAntagonistForReducedParts;
                            }
                            else if (commonDistanceToAntagonistForReducedParts != null && commonDistanceToAntagonistForReducedParts != distanceToAntagonistForReducedParts)
                            {
                                hasSameDistanceToAntagonistForAllReducedParts = false;
                                commonDistanceToAntagonistForReducedParts = null;
                            }
                        }

                        if (ToothPartTypeCollection.AnatomicParts.Contains(toothPart.PartType))
                        {
                            doesAnatomicPartExist = true;
                            if (!teethWithAnatomicParts.Contains(tooth))
                                teethWithAnatomicParts.Add(tooth);

                            double distanceToAntagonistForAnatomicParts = m_processor.GetDesiredDistanceToAntagonist(toothPart);
                            // Same accumulation as for reduced parts. A null common value with the
                            // flag still true means no anatomic part has been seen yet.
                            if (commonDistanceToAntagonistForAnatomicParts == null && hasSameDistanceToAntagonistForAllAnatomicParts == true)
                            {
                                commonDistanceToAntagonistForAnatomicParts = distanceToAntagonistForAnatomicParts;
                            }
                            else if (commonDistanceToAntagonistForAnatomicParts != null && commonDistanceToAntagonistForAnatomicParts != distanceToAntagonistForAnatomicParts)
                            {
                                hasSameDistanceToAntagonistForAllAnatomicParts = false;
                                commonDistanceToAntagonistForAnatomicParts = null;
                            }
                        }

                        // A top bite-splint part hides the automatic occlusal adjustment for the
                        // whole control, whatever the other teeth are.
                        if (toothPart.PartType == ToothPartType.BiteSplintTop)
                        {
                            buttonAutoAdjust.Visibility = Visibility.Hidden; //is not implemented
                        }
                    }

                    toothPart.UseVertexColoring = false; //this way the user sees the color black (=not adapted) on the part that should be adapted
                    m_Viewer = toothPart.Viewer;

                    //save toothPart to show it through undo/redo button
                    m_processor.m_UndoRedoControlInformation.AddPart(toothPart, false);
                }


                //Then we configure the local parameters
                if (m_processor.adjustingToOcclusionsIsExecutable)
                {
                    // The per-tooth thresholds and required cusps from configuration are pushed
                    // after the processor's lists were cleared above, so every preparation starts
                    // from configuration again.
                    AdjustingOcclusionsParam occlusionParam = Config.AdjustingOcclusionsParameters.getOcclusionParam(tooth);
                    m_processor.setParameters(occlusionParam.toothnumber, occlusionParam.threshold_cusp1, occlusionParam.threshold_cusp2, occlusionParam.threshold_cusp3, occlusionParam.threshold_cusp4, occlusionParam.threshold_cusp5, occlusionParam.cusp_requires_occlusion);
                }

            }

            // Bound only after the loop, so the undo/redo control sees every part registered
            // above.
            undoRedoControlAdjustOcclusion.UndoRedoControlInformation = m_processor.m_UndoRedoControlInformation;
            
            Scene = m_processor.GetScene();



            //-----------------------------------------------------------------------------------------------------
            // Occlusal Adjusting                         
            //-----------------------------------------------------------------------------------------------------
            // Do this after retrieving the scene, because this method must be called after its fix scene rotation.
            //-----------------------------------------------------------------------------------------------------
            {
                if (m_processor.adjustingToOcclusionsIsExecutable)
                {
                    if (m_processor.ApplicableTeeth.Count > 0)
                    {
                        // The upper/lower jaw choice is offered only when restorations exist on
                        // both jaws; otherwise the group takes no space.
                        if (m_processor.isThereAreRestorationsOnBothJaws())
                        { groupModelOnLowerUpperJaw.Visibility = Visibility.Visible; }
                        else
                        { groupModelOnLowerUpperJaw.Visibility = Visibility.Collapsed; }

                        //===============================================================================
                        // Articulator results
                        //===============================================================================
                        bool hasDynamicImprintRangeImage = false;
                        // Dynamic results count only if some articulator result has a non-null jaw
                        // flag and a range image that actually holds an image. The jaw of the
                        // first applicable tooth is taken as representative.
                        if (m_processor.ApplicableTeeth[0].Jaw.ArticulatorResults != null && m_processor.ApplicableTeeth[0].Jaw.ArticulatorResults.Values != null)
                        {
                            foreach (var item in m_processor.ApplicableTeeth[0].Jaw.ArticulatorResults.Values)
                            {
                                if (item.IsDynamicImprintRangeImageOfUpperJaw != null && item.DynamicImprintRangeImage != null && item.DynamicImprintRangeImage.HasImage)
                                {
                                    hasDynamicImprintRangeImage = true;
                                    break;
                                }
                            }
                        }
                        // Without articulator results, support for dynamic occlusions, or a usable
                        // dynamic image, the mode falls back to static, and the processor's stored
                        // jaw preference chooses the jaw button.
                        if (m_processor.ApplicableTeeth[0].Jaw.ArticulatorResults == null || !AdjustingOcclusionsProcessor.DynamicOcclusionsSupported || !hasDynamicImprintRangeImage)
                        {
                            radioButtonDynamicOcclusions.IsEnabled = false;
                            radioButtonStaticOcclusions.IsChecked = true;

                            radioButtonModelOnUpperJaw.IsEnabled = true;
                            radioButtonModelOnLowerJaw.IsEnabled = true;

                            if (m_processor.isAdaptRestorationsOnUpper())
                            { radioButtonModelOnUpperJaw.IsChecked = true; }
                            else
                            { radioButtonModelOnLowerJaw.IsChecked = true; }
                        }
                        else //dynamic is only probably executable, because of the overkill and cut method
                        {
                            // Otherwise dynamic mode is preselected, and the jaw buttons are
                            // configured by the dynamic handler invoked further down.
                            radioButtonDynamicOcclusions.IsEnabled = true;
                            radioButtonDynamicOcclusions.IsChecked = true;
                        }
                    }

                    //reconfigure the slider when a jaw has multiple crowns
                    if (doesReducedPartExist)
                    {
                        // The slider range is the intersection of the teeth's allowed ranges: the
                        // highest minimum and the lowest maximum. Example: minima 0.1 and 0.2 and
                        // maxima 0.5 and 0.4 give a range of 0.2 to 0.4.
                        sliderCopingDistance.MinSlider = IProcessor.GetHighestParameterMinimumForTeeth(teethWithReducedParts, ConstructionParam.IntermediateMinThicknessCrownFoilArea);
                        sliderCopingDistance.MaxSlider = IProcessor.GetLowestParameterMaximumForTeeth(teethWithReducedParts, ConstructionParam.IntermediateMinThicknessCrownFoilArea);
                        if (hasSameDistanceToAntagonistForAllReducedParts)
                        {
                            // Common value when all reduced parts agree, otherwise null. The
                            // value-changed handler ignores null, so mixed per-part distances stay
                            // as they are until the user picks a value.
                            sliderCopingDistance.Value = commonDistanceToAntagonistForReducedParts;
                        }
                        else
                        {
                            sliderCopingDistance.Value = null;
                        }
                        sliderCopingDistance.Visibility = Visibility.Visible;
                        labelCopingDistance.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // A hidden slider is also ignored by its value-changed handler, so no
                        // reduced-part overrides can be sent.
                        sliderCopingDistance.Value = null;
                        sliderCopingDistance.Visibility = Visibility.Hidden;
                        labelCopingDistance.Visibility = Visibility.Hidden;
                    }

                    if (doesAnatomicPartExist)
                    {
                        // Both sliders derive their ranges from the same construction parameter,
                        // each restricted to its own set of teeth.
                        sliderAnatomicPartsDistance.MinSlider = IProcessor.GetHighestParameterMinimumForTeeth(teethWithAnatomicParts, ConstructionParam.IntermediateMinThicknessCrownFoilArea);
                        sliderAnatomicPartsDistance.MaxSlider = IProcessor.GetLowestParameterMaximumForTeeth(teethWithAnatomicParts, ConstructionParam.IntermediateMinThicknessCrownFoilArea);
                        if (hasSameDistanceToAntagonistForAllAnatomicParts)
                        {
                            sliderAnatomicPartsDistance.Value = commonDistanceToAntagonistForAnatomicParts;
                        }
                        else
                        {
                            sliderAnatomicPartsDistance.Value = null;
                        }
                        sliderAnatomicPartsDistance.Visibility = Visibility.Visible;
                        labelAnatomicPartsDistance.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        sliderAnatomicPartsDistance.Value = null;
                        sliderAnatomicPartsDistance.Visibility = Visibility.Collapsed;
                        labelAnatomicPartsDistance.Visibility = Visibility.Collapsed;
                    }

                    // The tooth lists are only needed for the slider ranges and are released here.
                    teethWithAnatomicParts.Clear();
                    teethWithAnatomicParts = null;

                    teethWithReducedParts.Clear();
                    teethWithReducedParts = null;
                }

                //-----------------------------------------------------------------------------------------------------
                // Approximal Adjusting                         
                //-----------------------------------------------------------------------------------------------------
                // Do this after retrieving the scene, because this method must be called after its fix scene rotation.
                //-----------------------------------------------------------------------------------------------------
                if (m_processor.adjustingToNeighborsIsExecutable)
                {
                    // Both approximal sliders are configured from all applicable teeth, not only
                    // from one part category.
                    this.ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.IntermediateMinThicknessGaps, sliderDistanceApproximal, false);
                    this.ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.IntermediateMinThicknessPullCut, sliderPullCutDepth, false);
                }

                //=====================
                // Chairside Mode Business Logic
                //=====================
                if (Config.ApplicationSettings.ChairsideMode)
                {
                    // In chairside mode the AutoFit item is preselected; outside it, the item is
                    // collapsed entirely.
                    AutoFit.IsSelected = true;
                }
                else
                {
                    AutoFit.Visibility = System.Windows.Visibility.Collapsed;
                }
                // The handler is called directly so that its jaw-button setup runs even when the
                // radio button was already checked and therefore raised no Checked event.
                if (radioButtonDynamicOcclusions.IsEnabled == true && radioButtonDynamicOcclusions.IsChecked == true)
                {
                    this.radioButtonDynamicOcclusions_Checked(null, null);
                }
                else
                {
                    this.radioButtonStaticOcclusions_Checked(null, null);
                }

                // For bite splints the current transparency, collider and visibility flags are
                // saved before antagonists are hidden and the modified parts forced opaque and
                // visible. Dispose restores them under the same bite-splint condition.
                if (this.Processor.GetJaw().AllPartsOfType(ToothPartType.BiteSplintTop).Count > 0)
                {
                    this.SaveTransparencyAndMouseColliderFlag();
                    this.SaveVisibilityFlags();
                    foreach (ToothPart part in this.Processor.GetJaw().AllPartsOfType(ToothPartType.Antagonist))
                    {
                        part.Visible = false;
                    }
                    foreach (ToothPart part in this.Processor.GetAllPartsToModify(keepOnlyToothPartsIfAvailable: false))
                    {
                        part.Opacity = 1.0;
                        part.Visible = true;
                    }
                    // Points the help button at the bite-splint topic, and clears the keyword for
                    // every other case so a re-preparation does not keep a stale topic.
                    this.onlineHelpButton.Keyword = "DentalProcessorControls.AdjustingOcclusionsProcessorControl.BiteSplint.OnlineHelp";
                }
                else
                {
                    this.onlineHelpButton.Keyword = null;
                }

                // Teeth without a part to modify are not counted. Auto adjust stays
                // enabled if at least one applicable tooth is neither an implant superstructure
                // nor gum.
                buttonAutoAdjust.IsEnabled = m_processor.ApplicableTeeth.Count(t => m_processor.GetPartToModify(t) is ToothPart part && part.PartType != ToothPartType.ImplantSuperstructure && part.PartType != ToothPartType.Gum) > 0; //autoadjust is not active for implant superstructure and gum

                // Accept is disabled until AutoRun_DoAdaptation finishes. Posting at Input
                // priority lets preparation and pending layout complete before the automatic run
                // starts.
                if (Config.ApplicationSettings.AutoRun && Config.ApplicationSettings.AutoRunAdjustingOcclusionsAndContactPoints == true)
                {
                    this.AcceptEnabled = false;
                    Application.Current.Dispatcher.BeginInvoke(new Action(AutoRun_DoAdaptation), System.Windows.Threading.DispatcherPriority.Input);
                }
            }

        }

        /// <summary>
        /// Runs every adaptation the control offers, in a fixed order: dynamic occlusal when
        /// enabled, then static occlusal on one jaw and, when both jaws are offered, the other jaw,
        /// then approximal. Each stage is automatic adjustment followed by a cut.
        /// </summary>
        private void AutoRun_DoAdaptation()
        {
            // Accept is re-enabled outside the using block, after the holder has been released.
            using (new HourGlassHolder())
            {
                if (this.tabItemOcclusalAdaptation.IsEnabled)
                {
                    this.tabItemOcclusalAdaptation.IsSelected = true;

                    // Checking the radio button raises its Checked handler, which sets up the jaw
                    // buttons before the dynamic adjustment and cut run.
                    if (radioButtonDynamicOcclusions.IsEnabled)
                    {
                        this.radioButtonDynamicOcclusions.IsChecked = true;
                        if (this.buttonAutoAdjust.IsVisible)
                        {
                            // Automatic adjustment is skipped when the button is not visible, for
                            // instance when it was hidden for a top bite-splint part, so only the
                            // cut runs.
                            this.buttonAutoAdjust_Click(null, null);
                        }
                        this.buttonCutOcclusions_Click(null, null);
                    }

                    // Switching to static re-enables both jaw buttons and reselects the jaw from
                    // the processor's preference, before the lower jaw is forced below.
                    this.radioButtonStaticOcclusions.IsChecked = true;

                    // With both jaws offered, the static pass starts on the lower jaw. Its Checked
                    // handler tells the processor to adapt lower-jaw restorations.
                    if (groupModelOnLowerUpperJaw.Visibility == Visibility.Visible && radioButtonModelOnUpperJaw.IsEnabled && radioButtonModelOnLowerJaw.IsEnabled)
                    { radioButtonModelOnLowerJaw.IsChecked = true; }
                    if (this.buttonAutoAdjust.IsVisible)
                    {
                        this.buttonAutoAdjust_Click(null, null);
                    }
                    this.buttonCutOcclusions_Click(null, null);

                    if (groupModelOnLowerUpperJaw.Visibility == Visibility.Visible && radioButtonModelOnUpperJaw.IsEnabled && radioButtonModelOnLowerJaw.IsEnabled)
                    {
                        // Because the lower jaw was just checked, this toggle selects the upper
                        // jaw, so the second static pass covers the opposite jaw.
                        if (radioButtonModelOnUpperJaw.IsChecked == true) //run bottom adaptation too
                        { radioButtonModelOnLowerJaw.IsChecked = true; }
                        else
                        { radioButtonModelOnUpperJaw.IsChecked = true; }
                        if (this.buttonAutoAdjust.IsVisible)
                        {
                            this.buttonAutoAdjust_Click(null, null);
                        }
                        this.buttonCutOcclusions_Click(null, null);
                    }
                }

                if (this.tabItemApproximalAdaptation.IsEnabled)
                {
                    this.tabItemApproximalAdaptation.IsSelected = true;

                    // Approximal adaptation runs after all occlusal passes and uses the
                    // pull-to-neighbour checkbox as it stands.
                    this.buttonAutoAdjustApproximal_Click(null, null);
                    this.buttonCutApproximal_Click(null, null);
                }
            }

            this.AcceptEnabled = true;
        }

        /// <summary>
        /// The new processor is assigned before preparation, because PrepareControlAction reads
        /// everything from it. The undo/redo control is then bound to that processor's information.
        /// </summary>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            Processor = processor;
            PrepareControlAction();

            undoRedoControlAdjustOcclusion.UndoRedoControlInformation = m_processor.m_UndoRedoControlInformation;
        }



        /// <summary>
        /// Vertex colouring is switched off on every modified part before the processor finalizes.
        /// Accept always returns true; failures from FinalizeAction propagate as exceptions.
        /// </summary>
        public override bool Accept()
        {
            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                ToothPart toothPart = m_processor.GetPartToModify(tooth);
                if (toothPart != null)
                {
                    toothPart.UseVertexColoring = false; //this way the user sees the color black (=not verified) on the part that should be adapted
                }
            }

            m_processor.FinalizeAction();

            return true;
        }



        /// <summary>
        /// Same colouring reset as Accept, followed by undoing the processor's action. It always
        /// returns true.
        /// </summary>
        public override bool Reject()
        {

            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                ToothPart toothPart = m_processor.GetPartToModify(tooth);
                if (toothPart != null)
                {
                    toothPart.UseVertexColoring = false; //this way the user sees the color black (=not verified) on the part that should be adapted
                }
            }

            m_processor.UndoAction();

            return true;
        }

        /// <summary>
        /// The null checks allow disposal of a control that never received a processor or jaw. The
        /// flags are restored only under the same bite-splint condition that saved them in
        /// PrepareControlAction.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.m_processor != null && this.m_processor.GetJaw() != null && this.m_processor.GetJaw().AllPartsOfType(ToothPartType.BiteSplintTop).Count > 0)
            {
                this.RestoreTransparencyAndMouseColliderFlag();
                this.RestoreVisibilityFlags();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The static/dynamic choice is read at click time, and an indeterminate radio button
        /// counts as static. Only ToothProcessorException is caught and shown translated; other
        /// exceptions leave the handler.
        /// </summary>
        private void buttonCutOcclusions_Click(object sender, RoutedEventArgs e)
        {
            using (new HourGlassHolder())
            {
                try
                {
                    // The processor is reset after a processor exception so the next operation
                    // does not start from a failed state.
                    m_processor.CutOcclusions(radioButtonDynamicOcclusions.IsChecked == true);
                }
                catch (ToothProcessorException tpe)
                {
                    SolverenMessageBox.Show(tpe.TranslateError(), ConfigBase.Translation["Error"]);
                    m_processor.ProcessorExceptionReset();
                }
            }
        }

        /// <summary>
        /// Uses the same mode selection and error handling as the cut. AutoRun_DoAdaptation and
        /// Button_Click call it before the cut.
        /// </summary>
        private void buttonAutoAdjust_Click(object sender, RoutedEventArgs e)
        {
            using (new HourGlassHolder())
            {
                try
                {
                    m_processor.AutoAdjustOcclusions(radioButtonDynamicOcclusions.IsChecked == true);
                }
                catch (ToothProcessorException tpe)
                {
                    SolverenMessageBox.Show(tpe.TranslateError(), ConfigBase.Translation["Error"]);
                    m_processor.ProcessorExceptionReset();
                    m_processor.ProcessorExceptionReset();
                }
            }
        }

        /// <summary>
        /// Reports each reason of a processor exception in its own message box, untranslated, and
        /// then resets the processor.
        /// </summary>
        private void buttonDeformAddDesOccl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_processor.DeformAddDesiredOcclusions(radioButtonDynamicOcclusions.IsChecked == true);
            }
            catch (ToothProcessorException tpe)
            {
                foreach (string reason in tpe.Reasons)
                {
                    SolverenMessageBox.Show(reason);
                }
                m_processor.ProcessorExceptionReset();
            }
        }

        /// <summary>
        /// Cut mode of the approximal adaptation (first argument false). The pull option is read
        /// from the checkbox on each click.
        /// </summary>
        private void buttonCutApproximal_Click(object sender, RoutedEventArgs e)
        {
            pullToNeighbor = checkBoxPullToNeighbor.IsChecked ?? false;
            try
            {
                // The holder lives only for the processor call, so the error messages below are
                // shown after it has been released.
                using (new HourGlassHolder())
                {
                    m_processor.AdaptApproximal(false, pullToNeighbor);
                }
            }
            catch (ToothProcessorException tpe)
            {
                foreach (string reason in tpe.Reasons)
                {
                    SolverenMessageBox.Show(reason);
                }
                m_processor.ProcessorExceptionReset();
            }
        }

        /// <summary>
        /// Automatic mode of the approximal adaptation (first argument true), with the same pull
        /// handling and error reporting as the cut.
        /// </summary>
        private void buttonAutoAdjustApproximal_Click(object sender, RoutedEventArgs e)
        {
            pullToNeighbor = checkBoxPullToNeighbor.IsChecked ?? false;
            try
            {
                using (new HourGlassHolder())
                {
                    m_processor.AdaptApproximal(true, pullToNeighbor);
                }
            }
            catch (ToothProcessorException tpe)
            {
                foreach (string reason in tpe.Reasons)
                {
                    SolverenMessageBox.Show(reason);
                }
                m_processor.ProcessorExceptionReset();
            }
        }

        /// <summary>
        /// Overrides the antagonist distance of reduced parts only. It ignores changes while the
        /// slider is hidden or null, which is the mixed-values state set during preparation.
        /// </summary>
        private void sliderCopingDistance_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (m_processor != null && sliderCopingDistance != null && sliderCopingDistance.Visibility == Visibility.Visible)
            {
                if (sliderCopingDistance.Value != null)
                {
                    double newDistance = (double)sliderCopingDistance.Value;
                    foreach (Tooth tooth in m_processor.ApplicableTeeth)
                    {
                        ToothPart toothPart = m_processor.GetPartToModify(tooth);
                        if (toothPart != null)
                        {
                            if (ToothPartTypeCollection.ReducedParts.Contains(toothPart.PartType))
                            {
                                // Parts that already have the slider's value are not overridden.
                                // Example: slider at 0.15 overrides a part at 0.1 and leaves a
                                // part at 0.15 alone.
                                double oldDistanceOfTooth = m_processor.GetDesiredDistanceToAntagonist(toothPart);
                                if (oldDistanceOfTooth != sliderCopingDistance.Value || sliderCopingDistance.Value == null)
                                {
                                    m_processor.OverrideDistanceToAntagonistForReducedParts(toothPart, sliderCopingDistance.Value);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same logic as the coping slider, but only parts in the anatomic collection are
        /// overridden.
        /// </summary>
        private void sliderAnatomicPartsDistance_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (m_processor != null && sliderAnatomicPartsDistance != null && sliderAnatomicPartsDistance.Visibility == Visibility.Visible)
            {
                if (sliderAnatomicPartsDistance.Value != null)
                {
                    double newDistance = (double)sliderAnatomicPartsDistance.Value;
                    foreach (Tooth tooth in m_processor.ApplicableTeeth)
                    {
                        ToothPart toothPart = m_processor.GetPartToModify(tooth);
                        if (toothPart != null)
                        {
                            if (ToothPartTypeCollection.AnatomicParts.Contains(toothPart.PartType))
                            {
                                double oldDistanceOfTooth = m_processor.GetDesiredDistanceToAntagonist(toothPart);
                                if (oldDistanceOfTooth != sliderAnatomicPartsDistance.Value || sliderAnatomicPartsDistance.Value == null)
                                {
                                    m_processor.OverrideDistanceToAntagonistForAnatomicParts(toothPart, sliderAnatomicPartsDistance.Value);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the occlusal sliders there is no visibility or null guard. A null slider value
        /// differs from every stored distance and is forwarded to each modified part.
        /// </summary>
        private void sliderDistanceApproximal_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (m_processor != null)
            {
                double? distanceA = sliderDistanceApproximal.Value;
                foreach (Tooth tooth in m_processor.ApplicableTeeth)
                {
                    ToothPart toothPart = m_processor.GetPartToModify(tooth);
                    if (toothPart != null)
                    {
                        double oldDistanceOfTooth = m_processor.GetDesiredDistanceToNeighbor(toothPart);
                        if (oldDistanceOfTooth != sliderDistanceApproximal.Value || sliderDistanceApproximal.Value == null)
                        {
                            m_processor.OverrideDistanceToNeighbor(toothPart, sliderDistanceApproximal.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A cleared slider value is sent as a pull depth of 0.
        /// </summary>
        private void sliderPullCutDepth_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (m_processor != null)
            {
                double? pulldist = sliderPullCutDepth.Value;
                if (pulldist != null)
                {
                    m_processor.setPullApproximalDepthForCut((double)pulldist);
                }
                else
                {
                    m_processor.setPullApproximalDepthForCut(0);
                }
            }
        }

        /// <summary>
        /// The pull depth controls are shown only when the checkbox is definitely checked;
        /// unchecked and indeterminate both collapse them.
        /// </summary>
        private void checkBoxPullToNeighbor_Checked(object sender, RoutedEventArgs e)
        {
            // here the visibility of the labels should be switchable
            if (checkBoxPullToNeighbor.IsChecked != null)
            {
                if ((bool)checkBoxPullToNeighbor.IsChecked)
                {
                    labelPullCutDepth.Visibility = Visibility.Visible;
                    sliderPullCutDepth.Visibility = Visibility.Visible;
                }
                else
                {
                    labelPullCutDepth.Visibility = Visibility.Collapsed;
                    sliderPullCutDepth.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                labelPullCutDepth.Visibility = Visibility.Collapsed;
                sliderPullCutDepth.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// The null check covers a Checked event raised before a processor has been assigned. The
        /// jaw choice is stored in the processor, which the static and dynamic handlers read back
        /// later.
        /// </summary>
        private void radioButtonModelOnLowerJaw_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor != null)
            {
                m_processor.setAdaptRestorationsOnUpper(false);
            }
        }

        private void radioButtonModelOnUpperJaw_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor != null)
            {
                m_processor.setAdaptRestorationsOnUpper(true);
            }
        }

        /// <summary>
        /// The null checks cover a Checked event raised while the XAML is still loading, before
        /// both jaw buttons exist. Static mode re-enables both jaws and restores the processor's
        /// stored jaw.
        /// </summary>
        private void radioButtonStaticOcclusions_Checked(object sender, RoutedEventArgs e)
        {
            //=============================================================================================================
            // The situation is different to dynamic occlusions, since teeth on both jaws can be adapted at one click.
            //=============================================================================================================
            if (radioButtonModelOnUpperJaw != null && radioButtonModelOnLowerJaw != null)
            {
                radioButtonModelOnUpperJaw.IsEnabled = true;
                radioButtonModelOnLowerJaw.IsEnabled = true;

                if (m_processor.isAdaptRestorationsOnUpper())
                    radioButtonModelOnUpperJaw.IsChecked = true;
                else
                    radioButtonModelOnLowerJaw.IsChecked = true;
            }
        }

        /// <summary>
        /// Enables a jaw button only when dynamic results exist for that jaw. Results whose jaw
        /// flag is null count for neither jaw.
        /// </summary>
        private void radioButtonDynamicOcclusions_Checked(object sender, RoutedEventArgs e)
        {
            //============================================================================================================================
            // Check for which teeth dynamic occlusions were generated .
            //============================================================================================================================
            bool hasDynamicResultsLower = false;
            bool hasDynamicResultsUpper = false;

            if (m_processor.ApplicableTeeth[0].Jaw.ArticulatorResults != null && m_processor.ApplicableTeeth[0].Jaw.ArticulatorResults.Values != null)
            {
                foreach (var articulatorResult in m_processor.ApplicableTeeth[0].Jaw.ArticulatorResults.Values)
                {
                    if (articulatorResult.DynamicImprintRangeImage != null && articulatorResult.DynamicImprintRangeImage.HasImage)
                    {
                        if (articulatorResult.IsDynamicImprintRangeImageOfUpperJaw == true)
                        {
                            hasDynamicResultsLower = true;
                        }
                        else if (articulatorResult.IsDynamicImprintRangeImageOfUpperJaw == false)
                        {
                            hasDynamicResultsUpper = true;
                        }
                    }
                }
            }

            radioButtonModelOnLowerJaw.IsEnabled = hasDynamicResultsLower;
            radioButtonModelOnUpperJaw.IsEnabled = hasDynamicResultsUpper;

            // With no usable dynamic result on either jaw, checking the static button falls back
            // to static mode.
            if (hasDynamicResultsUpper == false && hasDynamicResultsLower == false)
            {
                if (System.Diagnostics.Debugger.IsAttached) { throw new Exception(); }
                radioButtonStaticOcclusions.IsChecked = true;
            }

            // If both jaws have results, the processor's stored preference decides. If only one
            // has, that jaw is selected, and its Checked handler updates the processor.
            if (hasDynamicResultsUpper == true && hasDynamicResultsLower == true)
            {
                if (m_processor.isAdaptRestorationsOnUpper())
                    radioButtonModelOnUpperJaw.IsChecked = true;
                else
                    radioButtonModelOnLowerJaw.IsChecked = true;
            }
            else if (hasDynamicResultsUpper == true)
            {
                radioButtonModelOnUpperJaw.IsChecked = true;
            }
            else if (hasDynamicResultsLower == true)
            {
                radioButtonModelOnLowerJaw.IsChecked = true;
            }
        }

        /// <summary>
        /// Runs automatic occlusal adjustment, the occlusal cut and the approximal cut in sequence,
        /// each with the current radio and checkbox state.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            buttonAutoAdjust_Click(null, null);
            buttonCutOcclusions_Click(null, null);
            buttonCutApproximal_Click(null, null);
        }

        /// <summary>
        /// Unsubscribes on first run so the setup happens only once per control. It then opens the
        /// articulator and distance views only for jaws containing a top bite-splint part.
        /// </summary>
        private void IProcessorControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.FrameworkElement)
            {
                (sender as System.Windows.FrameworkElement).Loaded -= IProcessorControl_Loaded;
            }
            if (this.m_processor != null && this.m_processor.GetJaw() != null && this.m_processor.GetJaw().AllPartsOfType(ToothPartType.BiteSplintTop).Count > 0)
            {
                var window = System.Windows.Window.GetWindow(this);
                if (window != null)
                {
                    // The CAD window is looked up as the direct owner of the hosting window or,
                    // failing that, as the owner's owner.
                    var cadWindow = window.Owner as DentalCADWindow;
                    if (cadWindow == null && window.Owner != null)
                    {
                        cadWindow = window.Owner.Owner as DentalCADWindow;
                    }
                    // The articulator view is requested only when the jaw has articulator results.
                    // The distance-to-antagonists control is shown whenever the CAD window was
                    // found.
                    if (cadWindow != null && this.GetJaw().ArticulatorResults != null && this.GetJaw().ArticulatorResults.Values != null)
                    {
                        cadWindow.ShowArticulatorRepeatManually(null, null);
                    }
                    if (cadWindow != null)
                    {
                        cadWindow.ShowDistanceToAntagonistsControl(null, null);
                    }
                }
            }
        }
    }
}
