/*
 * Specializes the preparation-margin editing control for the emergence-profile step of an implant
 * tooth. Preparation builds a green marker curve from the longest implant-support boundary of the
 * implant geometry. That marker is shown, and can be accepted, only when there is no detected
 * margin and no visible free-drawn curve. Generating the tooth part tries a free-drawn closed
 * curve first, then a detected margin, then the support marker. A preconditioned-gingiva checkbox
 * gates the auto-detect tab and is saved on the tooth at accept time. A static flag carries
 * whether auto-detect was used into the next preparation, where it picks the starting tab.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using DentalConfig;
using DentalData;
using DentalBaseDotNet;
using System.Windows;
using System.Drawing;
using DentalProcessors;
using DentalGUIHelper;

using DentalHelperLib;
using static DentalProcessors.PreparationMarginProcessor;

namespace DentalProcessorControls
{
	#region EmergenceProfileProcessorControl
	internal class EmergenceProfileProcessorControl : PreparationMarginProcessorControl
	{
        public override bool HideNeighborsDisabledCompletly => true;

        /// <summary>
        /// Curve built from the implant-support boundary. It is disposed and cleared here and
        /// before each rebuild, so only one marker sits in the viewer at a time.
        /// </summary>
        [NonSerialized]
        MeshCurveObjectDotNet SupportBoundaryMarker;

        protected override void Dispose(bool disposing)
        {
            if (SupportBoundaryMarker != null)
            {
                SupportBoundaryMarker.Dispose();
                SupportBoundaryMarker = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Accept is also enabled when the support marker has points and is visible, so the user
        /// can accept without drawing anything and the boundary is used as the curve.
        /// </summary>
        protected override bool AcceptEnabledByOverloadedResult => base.AcceptEnabledByOverloadedResult || (SupportBoundaryMarker != null && SupportBoundaryMarker.PointCount > 0 && SupportBoundaryMarker.Visible);

        protected override void UpdateAcceptEnabled()
        {
            // Without a processor, neither the marker visibility nor the base accept state is
            // updated.
            if (Processor == null)
                return;

            if (SupportBoundaryMarker != null)
            {
                // The marker is hidden while any other curve is in play, so it never overlaps the
                // user's work. A free-drawn curve with only one point still counts as absent here.
                SupportBoundaryMarker.Visible =
                    PreparationMargin == null &&
                    (DrawInterfaceFreeClosed == null || DrawInterfaceFreeClosed.PointCount <= 1 || !DrawInterfaceFreeClosed.Visible) &&
                    !FreeDrawActivated;
            }

            base.UpdateAcceptEnabled();
        }
        
        #region IsCurveAcceptable functions like IsPreparationMarginAcceptable() & IsFreeDrawAcceptable

        protected override bool IsPreparationMarginAcceptable(MeshCurveObjectDotNet itf, bool showErrorMessage)
        {
            if (itf == null)
                return false;

            // A detected margin goes through the same processor check as a free-drawn curve. A
            // rejection shows a translated message only when showErrorMessage is set.
            var accepted = EmergenceProfileProcessor.IsFreeDrawAcceptable(CurrentTooth, itf);

            if (!accepted)
            {
                if (showErrorMessage)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["EmergenceProfileCurveDoesNotContainImplant"],
                        ConfigBase.Translation[Title]);
                }
                return false;
            }
            return true;
        }

        protected override bool IsFreeDrawAcceptable(SplineCurveDrawingInterface itf, bool showErrorMessage)
        {
            if (itf == null)
                return false;

            // A closed free-drawn curve with three or more points is accepted without the
            // processor check, whatever curve was passed in, as long as that curve is not null.
            if (DrawInterfaceFreeClosed != null && DrawInterfaceFreeClosed.PointCount >= 3)
                return true;

            var accepted = EmergenceProfileProcessor.IsFreeDrawAcceptable(CurrentTooth, itf);

            if (!accepted)
            {
                if (showErrorMessage)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["EmergenceProfileCurveDoesNotContainImplant"],
                        ConfigBase.Translation[Title]);
                }
                // Rejected free-drawn points are cleared, so the user has to draw again.
                itf.ClearControlPoints();
                return false;
            }
            return true;
        }
        #endregion

        public override string Title => ConfigBase.Translation["DentalProcessors.EmergenceProfileProcessor.Title"];
		public override string InitialStatusText => ConfigBase.Translation["ClickOnEmergenceProfileMargin"];

		protected override string FoundLineMessage => ConfigBase.Translation["EmergenceProfileProcessor.FoundLine"];
		protected override string MessageHint1 => ConfigBase.Translation["HintEmergenceProfileDetection1"];
		protected override string MessageHint2 => ConfigBase.Translation["HintEmergenceProfileDetection2"];

        public async override Task PrepareControlActionAsync()
        {
            await base.PrepareControlActionAsync();
            // The static flag starts true, so the first preparation keeps the base tab. Later
            // preparations open free draw if the last accepted step did not use auto-detect.
            if (!_AutoDetectWasUsedLateley)
                tabFreeDraw.IsSelected = true;

            if (this.SupportBoundaryMarker != null)
            {
                this.SupportBoundaryMarker.Dispose();
                this.SupportBoundaryMarker = null;
            }

            if (CurrentTooth != null)
            {
                var implant = CurrentTooth[ToothPartType.ImplantGeometry];


                if (implant != null)
                {
                    try
                    {
                        // Support borders are segmented on the implant before its ImplantSupport
                        // boundary is read. A failure in either step is reported with the
                        // implant's file name, and the marker stays null.
                        AbutmentBottomProcessor.AbutmentSupportSegmentBorders(implant);

                        var boundary = MeshWay.GetLongestBoundary(implant, FeatureLabel.ImplantSupport);
                        if (boundary != null && boundary.Count > 0)
                        {
                            // Display-only marker: it ignores the mouse, is not serialized, and is
                            // drawn unlit in green at thickness 4.
                            this.SupportBoundaryMarker = new MeshCurveObjectDotNet(implant, boundary);
                            SupportBoundaryMarker.IsMouseCollider = MouseColliderState.Disabled;
                            SupportBoundaryMarker.SerializationDisabled = true;
                            SupportBoundaryMarker.IsAddedToViewer = true;
                            SupportBoundaryMarker.Visible = true;

                            SupportBoundaryMarker.LineThickness = 4;

                            SupportBoundaryMarker.Lighting = false;
                            SupportBoundaryMarker.ColorDiffuse = Color.Green;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorReporting.HandleException(new Exception("Invalid boundary in Implant-Geometry: " + implant.FileName, ex));
                    }
                }

                if (GetJaw() != null)
                {
                    // Only when precise registration data is flagged true, the tooth model part is
                    // shown at quarter opacity and made non-clickable, as a reference.
                    if (GetJaw().HasImportedImplantPlanningInformationWithPreciseRegistration == true)
                    {
                        var partWithSTL = CurrentTooth.GetPartByType(ToothPartTypeCollection.ToothModelToothPartTypes);
                        if (partWithSTL != null)
                        {
                            partWithSTL.Visible = true;
                            partWithSTL.Opacity = 0.25;
                            partWithSTL.IsMouseCollider = MouseColliderState.Disabled;
                        }
                    }
                }
            }

            preconditionedGingivaControls.Visibility = Visibility.Visible;

            // Removing before adding keeps one subscription across repeated preparations. One
            // handler serves both Checked and Unchecked.
            preconditionedGingivaCheckBox.Checked -= preconditionedGingivaCheckBox_Checked;
            preconditionedGingivaCheckBox.Checked += preconditionedGingivaCheckBox_Checked;
            preconditionedGingivaCheckBox.Unchecked -= preconditionedGingivaCheckBox_Checked;
            preconditionedGingivaCheckBox.Unchecked += preconditionedGingivaCheckBox_Checked;

            // Defaults to checked when the jaw has an antagonist. A change in IsChecked runs the
            // handler, which updates the tabs.
            if (GetJaw() != null && GetJaw().AntagonistType != AntagonistType.None)
                preconditionedGingivaCheckBox.IsChecked = true;
            else
                preconditionedGingivaCheckBox.IsChecked = false;

            // Runs after the marker rebuild so its visibility and the accept state match the new
            // marker.
            UpdateAcceptEnabled();

        }

        private void preconditionedGingivaCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unchecked. Unchecked disables auto-detect, forces the
            // free-draw tab and shows a notification.
            if (preconditionedGingivaCheckBox.IsChecked.GetValueOrDefault(false))
            {
                tabAutoDetect.IsEnabled = true;
            }
            else
            {
                tabAutoDetect.IsEnabled = false;
                tabFreeDraw.IsSelected = true;
                SolverenNotification.Show("emergenceProfile.notPreconditionedNotification", "emergenceProfile.notPreconditionedNotificationTitle", false);
            }
        }

        public async override Task<bool> AcceptAsync()
        {
            // Stored before the base accept runs, so it is kept on the tooth even if the base
            // rejects.
            if (CurrentTooth != null)
                CurrentTooth.PreconditionedGingiva = preconditionedGingivaCheckBox.IsChecked.GetValueOrDefault(false);
            var accepted = await base.AcceptAsync();
            var acceptedLocalVariable = accepted;
            if (acceptedLocalVariable == false)
                return false;

            // Copied to the static flag only after a successful accept, so the next control
            // instance sees it.
            EmergenceProfileProcessorControl._AutoDetectWasUsedLateley = m_AutoDetectWasUsed;
            return acceptedLocalVariable;
        }

        protected async override Task<bool> GenerateToothPart()
        {
            var processor = Processor as EmergenceProfileProcessor;
            if (processor == null)
                return false;

            var t = this.CurrentTooth;
            if (t == null)
                return false;

            ToothPart tp = null;

            // Order of precedence: free draw with more than two render points, unless the
            // auto-detect tab is selected; then a margin with more than one point; then the
            // support marker. For example, with auto-detect selected and a 40-point margin, the
            // margin is used even if a free-drawn curve exists.
            if (!tabAutoDetect.IsSelected && DrawInterfaceFreeClosed != null && DrawInterfaceFreeClosed.RenderPoints.Count > 2)
            {
                tp = await AsyncAwaitHelper.callFuncAsync(() => tp = processor.GenerateEmergenceProfileBorder(t, DrawInterfaceFreeClosed));
            }
            else if (PreparationMargin != null && PreparationMargin.PointCount > 1)
            {
                tp = await AsyncAwaitHelper.callFuncAsync(() => tp = processor.GenerateEmergenceProfileBorder(t, PreparationMargin));

                if (tp != null)
                {
                    // Only the margin and marker paths set both flags to true. The free-draw path
                    // leaves them unchanged.
                    m_AutoDetectWasUsed = EmergenceProfileProcessorControl._AutoDetectWasUsedLateley = true;
                    return true;
                }
            }
            else if (SupportBoundaryMarker != null && SupportBoundaryMarker.PointCount > 1)
            {
                tp = await AsyncAwaitHelper.callFuncAsync(() => tp = processor.GenerateEmergenceProfileBorder(t, SupportBoundaryMarker));

                if (tp != null)
                {
                    m_AutoDetectWasUsed = EmergenceProfileProcessorControl._AutoDetectWasUsedLateley = true;
                    // Tags the generated part so later code can tell it was built from the support
                    // boundary.
                    tp.SetMeshData_Int("SupportBoundaryMarker", 1);
                    return true;
                }
            }

            // Reached after the free-draw path, or when margin or marker generation returned null.
            if (tp != null)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Shared by all instances and starts true. It remembers whether the last accepted
        /// emergence profile used auto-detect.
        /// </summary>
        private static bool _AutoDetectWasUsedLateley = true;
    }
    #endregion
}
