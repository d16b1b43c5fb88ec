/*
 * Plays back a per-jaw tooth movement animation computed by the processor and saves the shown
 * frame as an STL file. On preparation it hides unsegmented parts, sorts each jaw's segmented
 * teeth along the arch, has the processor calculate the animation, and sizes each jaw's slider
 * from the steps the DataManager restores. Slider changes redraw that jaw's frame through the
 * processor. A DispatcherTimer only advances the slider values, so playback takes the same drawing
 * path as manual dragging. Accept and Reject both end in CleanUp, which stops the timer,
 * repositions brackets and restores the saved visibility and transparency state.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DentalProcessorControls.Ortho
{
    /// <summary>
    /// Interaction logic for OrthoArchAnimationProcessorControl.xaml
    /// </summary>
    public partial class OrthoArchAnimationProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Created once in the constructor and used only to restore animation steps from mesh data
        /// during preparation.
        /// </summary>
        private DataManager _dataManager;

        public OrthoArchAnimationProcessorControl()
        {
            InitializeComponent();
            _dataManager = new DataManager();
        }

        OrthoArchAnimationProcessor m_processor = null;
        /// <summary>
        /// The setter casts, so assigning a processor of any other type throws
        /// InvalidCastException.
        /// </summary>
        public override IProcessor Processor
        {
            get
            {
                return m_processor;
            }

            set
            {
                m_processor = (OrthoArchAnimationProcessor)value;
            }
        }

        /// <summary>
        /// An indeterminate (null) toggle state counts as not animating.
        /// </summary>
        public bool AnimateUpperJaw
        {
            get
            {
                return tbUpperJaw.IsChecked.GetValueOrDefault();
            }
        }

        public bool AnimateLowerJaw
        {
            get
            {
                return tbLowerJaw.IsChecked.GetValueOrDefault();
            }
        }

        public override void PrepareControlAction()
        {
            base.PrepareControlAction();

            // Flags are saved before any visibility change so that CleanUp can put back the state
            // from before the animation.
            SaveTransparencyAndMouseColliderFlag();
            SaveVisibilityFlags();

            //start processor, preparing for step calculation
            Processor.PrepareAction();

            //hide current teeth
            GetJaw().AllPartsOfTypes(DentalData.ToothPartTypeCollection.Unsegmented).ForEach(tp => tp.Visible = false);

            // Teeth are sorted along the jaw here and in the slider handlers, so
            // CalculateAnimation and ShowFrameAt see the same tooth order.
            var segTeeth = GetSegmentedTeethInJaw(true).ToList();
            ToothSorter.SortTeethAlongJaw(segTeeth);
            m_processor.CalculateAnimation(segTeeth, GetModel(true));

            var segTeethLower = GetSegmentedTeethInJaw(false).ToList();
            ToothSorter.SortTeethAlongJaw(segTeethLower);
            m_processor.CalculateAnimation(segTeethLower, GetModel(false));

            //restore steps from generated data
            var stepsU = this._dataManager.RestoreStepsFromMeshData(segTeeth);
            // The slider spans step indices 0 to count-1, e.g. 5 steps give 0..4. Math.Max keeps
            // the range at 0..0 when no steps were restored.
            vsUpper.MinSlider = 0;
            vsUpper.MaxSlider = Math.Max(0, stepsU.Count - 1);

            var stepsL = this._dataManager.RestoreStepsFromMeshData(segTeethLower);
            vsLower.MinSlider = 0;
            vsLower.MaxSlider = Math.Max(0, stepsL.Count - 1);

            // The message appears only when neither jaw has any restored step.
            if (stepsU.Count == 0 && stepsL.Count == 0)
            {
                SolverenMessageBox.Show("Run Ideal arch processor first");
            }

            //saving needs a model
            if (!GetJaw().AllPartsOfType(ToothPartType.WaxUpUnmatched).Any())
            {
                // Without a WaxUpUnmatched model the save panel is disabled. If there are also no
                // BracketOrig parts, the bracket option is hidden and unchecked.
                savePanel.IsEnabled = false;
                if (!GetJaw().AllPartsOfType(ToothPartType.BracketOrig).Any())
                {
                    cbSaveBrackets.Visibility = Visibility.Collapsed;
                    cbSaveBrackets.IsChecked = false;
                }
            }

            // The icon starts as Play to match the stopped timer.
            playPauseImage.Source = ConfigBase.Icon["Play_24x24"];

            ShowUpperTeeth(true);
            ShowLowerTeeth(true);

            GetScene().SetDefaultViewByAngleValue(0, true);
            UpdateTransparencyAndVisibilityFlag();
        }

        /// <summary>
        /// FinalizeAction runs under the hourglass before CleanUp, and acceptance always succeeds.
        /// </summary>
        public override bool Accept()
        {
            using (new HourGlassHolder())
            {
                Processor.FinalizeAction();
            }
            CleanUp();

            return true;
        }

        /// <summary>
        /// Unlike Accept, rejection skips FinalizeAction and only cleans up.
        /// </summary>
        public override bool Reject()
        {
            CleanUp();
            return true;
        }

        /// <summary>
        /// Reattaching reruns the whole preparation, including recalculating the animation for both
        /// jaws.
        /// </summary>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            this.Processor = (OrthoArchAnimationProcessor)processor;
            PrepareControlAction();
        }

        #region CleanUp
        /// <summary>
        /// Set by CleanUp so that a timer tick arriving during or after teardown does nothing.
        /// </summary>
        bool _isDisposing;

        private void CleanUp()
        {
            _isDisposing = true;

            // The timer is stopped first so no tick moves a slider while state is being restored.
            _timer.Stop();

            var lowerModel = GetModel(false);
            if (lowerModel != null)
                lowerModel.SetRenderEffect("standard");
            var upperModel = GetModel(true);
            if (upperModel != null)
                upperModel.SetRenderEffect("standard");

            // Each bracket is moved with its tooth through the processor, following the pose of
            // the tooth at the frame last shown.
            foreach (var bracket in GetJaw().AllPartsOfTypes(ToothPartTypeCollection.Bracket))
            {
                OrthoBracketProcessor.MoveBracketWithTooth(m_processor, bracket.Tooth);
            }

            RestoreTransparencyAndMouseColliderFlag();
            RestoreVisibilityFlags();
            // Dispose comes last, after render effects and flags have been restored.
            Dispose();
        }
        #endregion CleanUp

        #region GetTheItems
        /// <summary>
        /// Teeth whose IsUpper is null are excluded, and a null argument matches no tooth, because
        /// the lifted comparison with null is false.
        /// </summary>
        public IEnumerable<DentalData.ToothPart> GetSegmentedTeethInJaw(bool? upperIfTrueFalseOtherwise)
        {
            return GetJaw().AllPartsOfTypes(ToothPartType.Tooth).Where(tp => tp.IsUpper.HasValue && tp.IsUpper.Value == upperIfTrueFalseOtherwise);
        }

        /// <summary>
        /// Returns the first WaxUpUnmatched part of the requested jaw, or null when there is none.
        /// </summary>
        public DentalData.ToothPart GetModel(bool upperIfTrueFalseOtherwise)
        {
            var tp = GetJaw().AllPartsOfType(DentalData.ToothPartType.WaxUpUnmatched, upperIfTrueFalseOtherwise);
            if (tp != null && tp.Count > 0)
                return tp[0];
            return null;
        }
        #endregion GetTheItems

        #region slider
        /// <summary>
        /// Both dragging and timer playback land here. Teeth are queried and sorted again on every
        /// change, and a null slider value shows frame 0.
        /// </summary>
        private void vsUpper_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            var teeth = GetSegmentedTeethInJaw(true).ToList();
            ToothSorter.SortTeethAlongJaw(teeth);
            m_processor.ShowFrameAt(teeth, GetModel(true), this.vsUpper.Value.GetValueOrDefault());
        }

        private void vsLower_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            var teeth = GetSegmentedTeethInJaw(false).ToList();
            ToothSorter.SortTeethAlongJaw(teeth);
            m_processor.ShowFrameAt(teeth, GetModel(false), this.vsLower.Value.GetValueOrDefault());
        }
        #endregion slider

        #region animation
        /// <summary>
        /// Slider units added per tick. At the 20 ms interval this is 0.5 units per second, so a
        /// slider with a maximum of 4 takes 400 ticks, or 8 s, per loop.
        /// </summary>
        const double step = 0.01;
        private DispatcherTimer _timer = new DispatcherTimer();

        /// <summary>
        /// The per-jaw increments can differ so that both jaws finish a loop together when both
        /// animate.
        /// </summary>
        private double _upperStep = step;

        private double _lowerStep = step;

        /// <summary>
        /// Playback positions are kept apart from the slider values and reset to 0 on each start,
        /// so playback always begins at the first frame.
        /// </summary>
        private double currValueUpper = 0;
        private double currValueLower = 0;

        /// <summary>
        /// Toggles playback. Stopping shows both jaws again and re-enables the jaw toggles.
        /// Starting locks the toggles and hides any jaw that is not animated.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_timer.IsEnabled)
            {
                _timer.Stop();
                ShowUpperTeeth(true);
                ShowLowerTeeth(true);

                playPauseImage.Source = ConfigBase.Icon["Play_24x24"];

                tbUpperJaw.IsEnabled = true;
                tbLowerJaw.IsEnabled = true;
            }
            else
            {
                playPauseImage.Source = ConfigBase.Icon["Pause_24x24"];

                tbUpperJaw.IsEnabled = false;
                tbLowerJaw.IsEnabled = false;

                _timer.Interval = TimeSpan.FromMilliseconds(20);
                // Removing the handler before adding it keeps it attached only once across
                // repeated starts.
                _timer.Tick -= _timer_Tick;
                _timer.Tick += _timer_Tick;
                currValueUpper = 0;
                currValueLower = 0;

                if (AnimateUpperJaw && AnimateLowerJaw)
                {
                    // The lower step is scaled so both jaws reach their end together. For example,
                    // an upper max of 10 and a lower max of 5 give a ratio of 2 and a lower step
                    // of 0.005, so both jaws take 1000 ticks.
                    var ratio = vsUpper.MaxSlider / vsLower.MaxSlider;
                    _upperStep = step;
                    _lowerStep = step / ratio;
                }
                else
                {
                    _lowerStep = _upperStep = step;
                }

                ShowUpperTeeth(AnimateUpperJaw);
                ShowLowerTeeth(AnimateLowerJaw);

                // The scene is drawn once with the new visibility before the first tick.
                this.GetScene().EnforceDrawNow();
                _timer.Start();
            }

        }

        private void ShowUpperTeeth(bool show)
        {
            this.ShowOrthoModelWithTeeth(true, show);
        }

        private void ShowLowerTeeth(bool show)
        {
            this.ShowOrthoModelWithTeeth(false, show);
        }

        private void ShowOrthoModelWithTeeth(bool trueIfUpper, bool trueIfShow)
        {
            GetSegmentedTeethInJaw(trueIfUpper).ToList().ForEach(tp => tp.Visible = trueIfShow);
            var model = this.GetModel(trueIfUpper);
            if (model != null)
                model.Visible = trueIfShow;
        }

        /// <summary>
        /// Advances each animated jaw and wraps to 0 when the next value reaches the maximum. With
        /// a max of 4, 3.995 + 0.01 = 4.005 wraps to 0. Writing the slider Value is what moves the
        /// teeth, through the slider's value-change handling.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            if (this._isDisposing)
                return;

            if (AnimateUpperJaw)
            {
                var nextValue = currValueUpper + _upperStep;
                if (nextValue >= vsUpper.MaxSlider)
                {
                    currValueUpper = (0);
                }
                else
                {
                    currValueUpper = nextValue;
                }
                vsUpper.Value = currValueUpper;
            }
            if (AnimateLowerJaw)
            {
                var nextValue = currValueLower + _lowerStep;
                if (nextValue >= vsLower.MaxSlider)
                {
                    currValueLower = (0);
                }
                else
                {
                    currValueLower = nextValue;
                }
                vsLower.Value = currValueLower;
            }
        }
        #endregion animation

        #region Save model data
        /// <summary>
        /// Any running playback is stopped first. The lower jaw is saved before the upper, and a
        /// jaw is saved only if it has a WaxUpUnmatched model and at least one tooth.
        /// </summary>
        private void btnSaveCurrentOrthoAnimationModel_Click(object sender, RoutedEventArgs e)
        {
            if (this._timer.IsEnabled)
                Button_Click(null, null);

            bool saveHappened = false;
            using (new HourGlassHolder())
            {
                //save upper //lower
                foreach (bool isUpper in new[] { false, true }) //lower first
                {
                    var modelU = GetJaw().AllPartsOfType(ToothPartType.WaxUpUnmatched, isUpper).FirstOrDefault();
                    if (modelU != null)
                    {
                        var teeth = GetJaw().AllPartsOfType(ToothPartType.Tooth, isUpper);
                        if (teeth.Count > 0)
                        {
                            // With "save only visible" checked, a jaw is skipped only when both
                            // its model and all of its teeth are hidden.
                            if (cbSaveOnlyVisibleJaw.IsChecked.GetValueOrDefault(false) && !modelU.Visible)
                            {
                                if (!teeth.Any(t => t.Visible)) //and no tooth is visible either -> skip/do not save
                                    continue;
                            }

                            var partsFinal = new List<ToothPart>();
                            partsFinal.Add(modelU);
                            partsFinal.AddRange(teeth);
                            List<ToothPart>? brackets = null;
                            if (cbSaveBrackets.IsChecked.GetValueOrDefault(false))
                            {
                                // Brackets are moved with their teeth before being added, so the
                                // saved brackets match the current frame.
                                brackets = GetJaw().AllPartsOfType(ToothPartType.BracketOrig, isUpper);
                                //move bracket *visually* with tooth before saving
                                foreach (var tp in teeth)
                                {
                                    OrthoBracketProcessor.MoveBracketWithTooth(m_processor, tp.Tooth);
                                }

                                partsFinal.AddRange(brackets);
                            }

                            //round to two decimals
                            double stepValue = Math.Round(((isUpper ? vsUpper : vsLower).Value.GetValueOrDefault(0)), 2);
                            // The new name is built from the model's own save file name.
                            string fileName = modelU.SaveFileName;

                            bool isOptimizedForSLM = false;
                            string suffixSLM = "";
                            if (cbSaveOrthoSLMOptimization.IsChecked.GetValueOrDefault(false))
                            {
                                isOptimizedForSLM = true;
                                suffixSLM = "_slm_cad";
                            }

                            var suffix = "_orthoanim";

                            // For example, dir/lower.stl at step 2.5 with SLM becomes
                            // dir/lower_orthoanim2.5_slm_cad.stl. The step text follows the
                            // current culture's decimal separator.
                            fileName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName)) + suffix + stepValue.ToString() + suffixSLM + Path.GetExtension(fileName);

                            // During saving, parts not being saved are dimmed to at most 0.1
                            // opacity and saved parts to at most 0.5. The finally block restores
                            // every original value, whether the save succeeds or throws.
                            var opacities = new Dictionary<ToothPart, double>();
                            foreach (var tp in GetJaw().AllParts)
                            {
                                opacities[tp] = tp.OpacitySignedWithVisibility;
                                if (!partsFinal.Contains(tp))
                                    tp.OpacitySignedWithVisibility = Math.Min(tp.OpacitySignedWithVisibility, 0.1);
                                else
                                    tp.OpacitySignedWithVisibility = Math.Min(tp.OpacitySignedWithVisibility, 0.5);
                            }
                            using (new HourGlassHolder())
                            {
                                try
                                {
                                    // A temporary part collects the meshes and is disposed once
                                    // the file is written.
                                    using (var tp = new ToothPart(ToothPartType.WaxUpUnmatched, modelU.Scene))
                                    {
                                        tp.IsAddedToViewer = true;
                                        tp.CopyIntoMesh(modelU, true);
                                        tp.Viewer.EnforceDrawNow();
                                        foreach (var o in teeth)
                                        {
                                            // With SLM optimization each tooth is joined by
                                            // boolean union. If SLM is off or the join fails, the
                                            // tooth mesh is copied in unjoined.
                                            if (!isOptimizedForSLM || DentalBaseDotNet.MeshFactoryDotNet.BooleanOperationOnMesh(DentalBaseDotNet.BooleanOperationType.Join, tp, o, null) != DentalBaseDotNet.RetVal.SUCCESS)
                                            {
                                                tp.CopyIntoMesh(o, true);
                                            }

                                            tp.Viewer.EnforceDrawNow();
                                        }

                                        if (brackets != null)
                                        {
                                            foreach (var bracket in brackets)
                                            {
                                                if (!isOptimizedForSLM || DentalBaseDotNet.MeshFactoryDotNet.BooleanOperationOnMesh(DentalBaseDotNet.BooleanOperationType.Join, tp, bracket, null) != DentalBaseDotNet.RetVal.SUCCESS)
                                                {
                                                    tp.CopyIntoMesh(bracket, true);
                                                }

                                                tp.Viewer.EnforceDrawNow();
                                            }
                                        }

                                        if (isOptimizedForSLM)
                                        {
                                            // Overlap cleanup is needed only after the boolean
                                            // joins done for SLM.
                                            DentalProcessors.MergePartsProcessor.CleanupVertexOverlaps(tp);
                                        }

                                        tp.Viewer.EnforceDrawNow();
                                        // A failed write throws into the catch below. The error is
                                        // reported with the file name, and the loop goes on to the
                                        // other jaw.
                                        if (tp.SaveToFile(DentalBaseDotNet.MeshFileFormat.STL_Binary, fileName) == DentalBaseDotNet.RetVal.SUCCESS)
                                        {
                                            DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation["OrthoModelSaved"] + " : " + Path.GetFileName(fileName));
                                            saveHappened = true;
                                        }
                                        else
                                        {
                                            throw new IOException(); //caught below
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorReporting.HandleException(new Exception("OrthoModelSaveError " + fileName, ex));
                                }
                                finally
                                {
                                    foreach (var tp in opacities.Keys)
                                    {
                                        tp.OpacitySignedWithVisibility = opacities[tp];
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The notification appears when neither jaw produced a file.
            if (!saveHappened)
            {
                SolverenNotification.Show("NoOrthoModelSaved");
            }
        }
        #endregion Save model data

        /// <summary>
        /// The play button stays enabled only while at least one jaw toggle is on.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            this.bPlay.IsEnabled = this.AnimateUpperJaw || this.AnimateLowerJaw;
        }
    }
}
