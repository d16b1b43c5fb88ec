/*
 * Drives a playback and export panel for the upper and lower jaw arch animations. Preparation
 * hides unsegmented parts, sorts each jaw's segmented teeth along the jaw, and has the processor
 * calculate each jaw's animation. It then sizes the two sliders from the intermediate steps
 * restored from mesh data. Slider changes, made by the user or by the 20 ms timer that advances
 * them, ask the processor to show the frame at the slider value. Saving merges each jaw's model,
 * teeth and optional brackets into one STL named after the current slider value. Accept and Reject
 * both end in CleanUp, which stops the timer, moves brackets with their teeth and restores the
 * saved flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using DentalConfig;
using DentalData;

using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls.Ortho
{
    /// <summary>
    /// Interaction logic for OrthoArchAnimationProcessorControl.xaml
    /// </summary>
    public partial class OrthoArchAnimationProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Slider units added per timer tick. At the 20 ms interval set in Button_Click there are
        /// 50 ticks per second, so a jaw advances 0.5 slider units per second.
        /// </summary>
        private const double step = 0.01;
        /// <summary>
        /// The Tick handler is attached only when playback starts in Button_Click.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Used here only to restore the intermediate steps that set each slider's range.
        /// </summary>
        DentalHelperLib.Ortho.DataManager _dataManager;
        private OrthoArchAnimationProcessor m_processor;
        /// <summary>
        /// Per-tick increments for each jaw, recomputed in Button_Click every time playback starts.
        /// </summary>
        private double _upperStep = step;
        private double _lowerStep = step;
        public override IProcessor Processor
        {
            get { return m_processor; }
            // The setter casts, so assigning a processor of another type throws
            // InvalidCastException.
            set { m_processor = (OrthoArchAnimationProcessor)value; }
        }

        /// <summary>
        /// IsChecked is a nullable bool, so an unset or indeterminate toggle counts as not
        /// animating.
        /// </summary>
        public bool AnimateUpperJaw { get { return this.tbUpperJaw.IsChecked == true; } }
        public bool AnimateLowerJaw { get { return this.tbLowerJaw.IsChecked == true; } }

        #region Constructor
        public OrthoArchAnimationProcessorControl()
            : base()
        {
            InitializeComponent();
            _dataManager = new DentalHelperLib.Ortho.DataManager();
        }
        #endregion

        #region Control actions
        public override void PrepareControlAction()
        {
            base.PrepareControlAction();
            // Flags are saved before any visibility change below, so CleanUp's restore calls undo
            // everything preparation alters.
            SaveTransparencyAndMouseColliderFlag();
            SaveVisibilityFlags();

            m_processor.PrepareAction();
            GetJaw().AllPartsOfTypes(ToothPartTypeCollection.Unsegmented).ForEach(tp => tp.Visible = false);

            // Teeth are sorted along the jaw before the animation is calculated, and the slider
            // handlers repeat the same sort, so the processor always receives each jaw's teeth in
            // the same order.
            List<ToothPart> toothList = GetSegmentedTeethInJaw(true).ToList();
            ToothSorter.SortTeethAlongJaw(toothList);
            m_processor.CalculateAnimation(toothList, GetModel(true));

            List<ToothPart> toothList1 = GetSegmentedTeethInJaw(false).ToList();
            ToothSorter.SortTeethAlongJaw(toothList1);
            m_processor.CalculateAnimation(toothList1, GetModel(false));

            // Steps are indexed from 0, so the slider maximum is Count - 1. For example, 5
            // restored steps give a range of 0 to 4, and no steps keep the maximum at 0 through
            // Math.Max.
            IList<DentalHelperLib.Ortho.IntermediateStep> intermediateSteps = _dataManager.RestoreStepsFromMeshData(toothList);
            vsUpper.MinSlider = 0;
            vsUpper.MaxSlider = Math.Max(0, intermediateSteps.Count - 1);

            IList<DentalHelperLib.Ortho.IntermediateStep> intermediateSteps1 = _dataManager.RestoreStepsFromMeshData(toothList1);
            vsLower.MinSlider = 0;
            vsLower.MaxSlider = Math.Max(0, intermediateSteps1.Count - 1);

            // The message appears only when neither jaw has steps, and preparation continues
            // either way.
            if (intermediateSteps.Count == 0 && intermediateSteps1.Count == 0)
            {
                SolverenMessageBox.Show("Run Ideal arch processor first");
            }

            // The save handler writes only jaws that have a model mesh, so the save panel is
            // disabled without one. If there are no brackets either, the bracket option is also
            // hidden and unchecked.
            if (!GetJaw().AllPartsOfType(new ToothPartTypeCollection(ToothPartType.ModelMesh)).Any())
            {
                savePanel.IsEnabled = false;

                if (!GetJaw().AllPartsOfType(new ToothPartTypeCollection(ToothPartType.Bracket)).Any())
                {
                    this.cbSaveBrackets.Visibility = Visibility.Collapsed;
                    this.cbSaveBrackets.IsChecked = false;
                }
            }

            playPauseImage.Source = (System.Windows.Media.ImageSource)ConfigBase.Icon["Play_24x24"];

            ShowUpperTeeth(true);
            ShowLowerTeeth(true);

            GetScene().SetDefaultViewByAngleValue(0, true);

            UpdateTransparencyAndVisibilityFlag();
        }

        public override bool Accept()
        {
            // The hourglass is held only while the processor finalizes. CleanUp runs after the
            // hourglass is released.
            using (DentalBaseDotNet.HourGlassHolder holder = new DentalBaseDotNet.HourGlassHolder())
            {
                m_processor.FinalizeAction();
            }
            CleanUp();
            return true;
        }

        public override bool Reject()
        {
            CleanUp();
            return true;
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            Processor = (OrthoArchAnimationProcessor)processor;
            // Reattaching reruns the full preparation, which recalculates both animations and
            // resizes the sliders.
            PrepareControlAction();
        }

        /// <summary>
        /// Set once in CleanUp and never reset, so any tick that arrives after cleanup returns at
        /// once.
        /// </summary>
        private bool _isDisposing = false;
        private void CleanUp()
        {
            _isDisposing = true; //prevent calling _timer_tick
            _timer.Stop();

            ToothPart m = GetModel(false);
            if (m != null) { m.SetRenderEffect(""); }

            m = GetModel(true);
            if (m != null) { m.SetRenderEffect(""); }//clear possible affect of the wiggle shader on lower's status mesh

            // Each segmented tooth's bracket is moved to the tooth's current position before the
            // flags are restored.
            foreach (ToothPart b in GetJaw().AllPartsOfTypes(new ToothPartTypeCollection(ToothPartType.Segmented)))
            {
                OrthoBracketProcessor.MoveBracketWithTooth(m_processor, b.Tooth);
            }

            RestoreTransparencyAndMouseColliderFlag();
            RestoreVisibilityFlags();
            // Dispose runs last, after the visibility and transparency flags are back.
            Dispose();
        }

        public IEnumerable<ToothPart> GetSegmentedTeethInJaw(bool? upperIfTrueFalseOtherwise)
        {
            // Parts whose IsUpper has no value are excluded. A null argument therefore matches
            // nothing and returns an empty sequence.
            return GetJaw().AllPartsOfTypes(new ToothPartTypeCollection(ToothPartType.Segmented)).Where(tp => tp.IsUpper.HasValue && tp.IsUpper == upperIfTrueFalseOtherwise);
        }

        public ToothPart GetModel(bool upperIfTrueFalseOtherwise)
        {
            // Returns the first model mesh of the requested jaw. A null or empty result list gives
            // null.
            List<ToothPart> lstModel = GetJaw().AllPartsOfType(new ToothPartTypeCollection(ToothPartType.ModelMesh), upperIfTrueFalseOtherwise);
            if (lstModel != null && lstModel.Count > 0)
            {
                return lstModel[0];
            }
            return null;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The teeth are re-sorted on every change so frames match the order used when the
        /// animation was calculated. A missing slider value is shown as frame 0.
        /// </summary>
        private void vsUpper_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            var textList = GetSegmentedTeethInJaw(true).ToList();
            ToothSorter.SortTeethAlongJaw(textList);
            m_processor.ShowFrameAt(textList, GetModel(true), vsUpper.Value.GetValueOrDefault());
        }

        private void vsLower_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            var textList = GetSegmentedTeethInJaw(false).ToList();
            ToothSorter.SortTeethAlongJaw(textList);
            m_processor.ShowFrameAt(textList, GetModel(false), vsLower.Value.GetValueOrDefault());
        }
        #endregion

        #region Play animation

        /// <summary>
        /// Toggles playback. If the timer is running, this branch pauses it, shows both jaws,
        /// restores the play icon and re-enables the jaw toggles.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_timer.IsEnabled == true)
            {
                _timer.Stop();
                ShowUpperTeeth(true);
                ShowLowerTeeth(true);
                playPauseImage.Source = (System.Windows.Media.ImageSource)ConfigBase.Icon["Play_24x24"];
                tbUpperJaw.IsEnabled = true;
                tbLowerJaw.IsEnabled = true;
                return;
            }

            playPauseImage.Source = (System.Windows.Media.ImageSource)ConfigBase.Icon["Pause_24x24"];
            // The jaw toggles are locked during playback so AnimateUpperJaw and AnimateLowerJaw
            // stay fixed while ticks read them.
            tbUpperJaw.IsEnabled = false;
            tbLowerJaw.IsEnabled = false;

            _timer.Interval = TimeSpan.FromMilliseconds(20);
            // Removing the handler before adding it keeps repeated starts from attaching
            // _timer_Tick twice.
            _timer.Tick -= _timer_Tick;
            _timer.Tick += _timer_Tick;
            // Playback always restarts from frame 0, not from the current slider value.
            currValueUpper = 0;
            currValueLower = 0;

            if (AnimateUpperJaw == true && AnimateLowerJaw == true)
            {
                // When both jaws play, the step sizes are scaled by the ratio of the two slider
                // ranges. With an upper max of 10 and a lower max of 5, f is 2, so the upper step
                // stays 0.01 and the lower step becomes 0.005. A lower max of 0 makes f infinite
                // or NaN.
                double f = vsUpper.MaxSlider / vsLower.MaxSlider;

                _upperStep = step;
                _lowerStep = step / f;
            }
            else _lowerStep = _upperStep = step;

            // Only the jaws being animated stay visible during playback.
            ShowUpperTeeth(AnimateUpperJaw);
            ShowLowerTeeth(AnimateLowerJaw);
            // Forces a redraw so the visibility change shows before the first tick.
            GetScene().EnforceDrawNow();

            _timer.Start();
        }

        private void ShowUpperTeeth(bool show)
        {
            ShowOrthoModelWithTeeth(true, show);
        }

        private void ShowLowerTeeth(bool show)
        {
            ShowOrthoModelWithTeeth(false, show);
        }

        private void ShowOrthoModelWithTeeth(bool trueIfUpper, bool trueIfShow)
        {
            GetSegmentedTeethInJaw(trueIfUpper).ToList().ForEach(tp => tp.Visible = trueIfShow);
            // A jaw with no model mesh has only its teeth shown or hidden.
            ToothPart model = GetModel(trueIfUpper);
            if (model != null) model.Visible = trueIfShow;
        }

        /// <summary>
        /// Playback positions are kept apart from the slider values so each tick advances from its
        /// own running total.
        /// </summary>
        private double currValueUpper = 0;
        private double currValueLower = 0;

        private void _timer_Tick(object sender, EventArgs e)
        {
            if (_isDisposing == true) return;

            //imitate a slide event
            if (AnimateUpperJaw == true)
            {
                double value = currValueUpper + _upperStep;

                // Playback wraps to 0 once the next value reaches the maximum, so the last frame
                // itself is never set. For example, with a maximum of 4, 3.995 + 0.01 = 4.005
                // resets the position to 0. With a maximum of 0, the position stays at 0.
                if (value >= vsUpper.MaxSlider) currValueUpper = 0;
                else currValueUpper = value;

                vsUpper.Value = currValueUpper;
            }

            if (AnimateLowerJaw == true)
            {
                double value = currValueLower + _lowerStep;

                if (value >= vsLower.MaxSlider) currValueLower = 0;
                else currValueLower = value;

                vsLower.Value = currValueLower;
            }
        }
        #endregion

        #region Save model
        private void btnSaveCurrentOrthoAnimationModel_Click(object sender, RoutedEventArgs e)
        {
            // Pausing first also makes both jaws visible again, which matters for the visible-only
            // check below.
            if (_timer.IsEnabled == true) Button_Click(null, null);

            bool anyModelAvailableToSave = false;
            using (DentalBaseDotNet.HourGlassHolder h = new DentalBaseDotNet.HourGlassHolder())
            {
                //for upper / lower
                for (int index = 0; index <= 1; index++)
                {
                    // Index 0 handles the lower jaw and index 1 the upper jaw.
                    bool upper = index == 1 ? true : false;
                    ToothPart model = GetJaw().AllPartsOfType(new ToothPartTypeCollection(ToothPartType.ModelMesh), upper).FirstOrDefault();

                    if (model != null)
                    {
                        var teeth = GetJaw().AllPartsOfType(new ToothPartTypeCollection(ToothPartType.Segmented), upper);
                        // A jaw with a model but no segmented teeth is not saved.
                        if (teeth.Count != 0)
                        {
                            // With the visible-only option, a jaw is skipped only when its model
                            // and every one of its teeth are hidden.
                            if (cbSaveOnlyVisibleJaw.IsChecked == true && model.Visible == false)
                            {
                                if (!teeth.Any(t => t.Visible == true)) continue;
                            }

                            List<ToothPart> parts = new List<ToothPart>();

                            parts.Add(model);
                            parts.AddRange(teeth);

                            List<ToothPart> brackets = null; //bracket will use merge instead of copy, bcz, they should be separated from their teeth
                            if (cbSaveBrackets.IsChecked == true)
                            {
                                brackets = GetJaw().AllPartsOfType(new ToothPartTypeCollection(ToothPartType.Bracket), upper);

                                // Brackets are moved to their teeth's current positions before
                                // they are merged.
                                foreach (ToothPart tt in teeth) OrthoBracketProcessor.MoveBracketWithTooth(m_processor, tt.Tooth);

                                parts.AddRange(brackets);
                            }

                            // The file name uses the slider value rounded to 2 decimals. For
                            // example, with a model saved as case.stl, value 2.5 and the SLM
                            // option, the file is case_orthoanim2.5_slm_cad.stl, with the decimal
                            // separator following the current culture.
                            double value = Math.Round((upper == true ? vsUpper : vsLower).Value.GetValueOrDefault(0), 2);

                            string path = model.SaveFileName;

                            string merge = "";
                            bool mergeCleanup = false;
                            if (cbSaveOrthoSLMOptimization.IsChecked == true)
                            {
                                mergeCleanup = true;
                                merge = "_slm_cad";
                            }

                            string valueStr = "_orthoanim";
                            path = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + valueStr + value + merge + Path.GetExtension(path));

                            // Each part's original opacity is recorded here and restored in the
                            // finally block. Meanwhile, parts not being saved are dimmed to at
                            // most 0.1 and saved parts to at most 0.5.
                            Dictionary<ToothPart, double> valueMap = new Dictionary<ToothPart, double>();
                            foreach (ToothPart t in GetJaw().AllParts)
                            {
                                valueMap[t] = t.OpacitySignedWithVisibility;
                                if (parts.Contains(t) == false)
                                {
                                    t.OpacitySignedWithVisibility = Math.Min(t.OpacitySignedWithVisibility, 0.1);
                                }
                                else t.OpacitySignedWithVisibility = Math.Min(t.OpacitySignedWithVisibility, 0.5);
                            }

                            using (new DentalBaseDotNet.HourGlassHolder())
                            {
                                try
                                {
                                    try
                                    {
                                        // The combined mesh starts as a copy of the jaw model and
                                        // is disposed when the block ends.
                                        using (ToothPart cloneAllInOne = new ToothPart(ToothPartType.ModelMesh, model.Scene))
                                        {
                                            cloneAllInOne.IsAddedToViewer = true;
                                            cloneAllInOne.CopyIntoMesh(model, true, 0);
                                            cloneAllInOne.Viewer.EnforceDrawNow();

                                            foreach (ToothPart tp in teeth)
                                            {
                                                // Without the SLM option each tooth is simply copied
                                                // in. With it, a boolean union is tried first, and
                                                // the tooth is copied in only if the union does not
                                                // return OK.
                                                if (!mergeCleanup || DentalBaseDotNet.MeshFactoryDotNet.BooleanOperationOnMesh(
                                                    DentalBaseDotNet.BooleanOperationType.OR, cloneAllInOne, tp, null) != DentalBaseDotNet.RetVal.OK)
                                                {
                                                    cloneAllInOne.CopyIntoMesh(tp, true, 0);
                                                }
                                                cloneAllInOne.Viewer.EnforceDrawNow();
                                            }

                                            if (brackets != null)
                                            {
                                                foreach (ToothPart b in brackets)
                                                {
                                                    if (!mergeCleanup || DentalBaseDotNet.MeshFactoryDotNet.BooleanOperationOnMesh(
                                                        DentalBaseDotNet.BooleanOperationType.OR, cloneAllInOne, b, null) != DentalBaseDotNet.RetVal.OK)
                                                    {
                                                        cloneAllInOne.CopyIntoMesh(b, true, 0);
                                                    }
                                                    cloneAllInOne.Viewer.EnforceDrawNow();
                                                }
                                            }

                                            if (mergeCleanup) MergePartsProcessor.CleanupVertexOverlaps(cloneAllInOne);

                                            cloneAllInOne.Viewer.EnforceDrawNow();

                                            // A failed write throws, so the catch below reports
                                            // the path and this jaw does not count as saved.
                                            if (cloneAllInOne.SaveToFile(DentalBaseDotNet.MeshFileFormat.STL, path) == DentalBaseDotNet.RetVal.OK)
                                            {
                                                DentalGUIHelper.SolverenNotification.Show(DentalConfig.ConfigBase.Translation["OrthoModelSaved"] +
                                                " : " + Path.GetFileName(path));
                                                anyModelAvailableToSave = true;
                                            }
                                            else throw new IOException();
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        ErrorReporting.HandleException(new Exception("OrthoModelSaveError " + path, exc), false);
                                    }
                                }
                                finally
                                {
                                    //clean up
                                    foreach (ToothPart t in valueMap.Keys)
                                    {
                                        t.OpacitySignedWithVisibility = valueMap[t];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The notification appears only when neither jaw produced a file.
            if (anyModelAvailableToSave == false) DentalGUIHelper.SolverenNotification.Show("NoOrthoModelSaved");
        }
        #endregion

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Play stays enabled only while at least one jaw toggle is checked.
            bPlay.IsEnabled = this.AnimateUpperJaw == true || this.AnimateLowerJaw == true;
        }
    }
}
