using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    class EmergenceProfileProcessorControl : PreparationMarginProcessorControl
    {
        /// <summary>
        /// The undercut marker is the marker that will be generated automatically when a suport boundary is detected. It is allowed to use the entire support boundary to defined an emergence profile.
        /// </summary>
        [NonSerialized]
        MeshCurveObjectDotNet SupportBoundaryMarker;

        public override bool HideNeighborsDisabledCompletly => true;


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
        /// UpdateAcceptEnabledOverride is used in the super into the update adcceptEnabled procedure. It contains a result for the base accept enabled result.
        /// </summary>
        protected override bool AcceptEnabledByOverloadedResult => base.AcceptEnabledByOverloadedResult || (SupportBoundaryMarker != null && SupportBoundaryMarker.PointCount > 0);

        /// <summary>
        /// Can be overloaded to implement a custom way how de accept button may be activated.
        /// </summary>
        protected override void UpdateAcceptEnabled()
        {
            if (Processor == null)
                return;

            // The support marker is shown only while there is no detected margin, no visible free
            // drawing with more than one point, and free draw mode is off.
            if (SupportBoundaryMarker != null)
            {
                //Hide the support marker if the user has clicked into the draw interfaces for the preparation margin
                SupportBoundaryMarker.Visible = PreparationMargin == null
                    && 
                    !(DrawInterfaceFreeClosed != null && DrawInterfaceFreeClosed.PointCount > 1 && DrawInterfaceFreeClosed.Visible)
                    && !FreeDrawActivated;                
            }

            base.UpdateAcceptEnabled();

        }

        protected override bool IsPreparationMarginAcceptable(MeshCurveObjectDotNet itf, bool showErrorMessage)
        {
            if (itf == null)
                return false;

            if (!EmergenceProfileProcessor.IsFreeDrawAcceptable(CurrentTooth, itf))
            {
                if (showErrorMessage)
                    SolverenMessageBox.Show("EmergenceProfileCurveDoesNotContainImplant".Translate(), Title.Translate());

                return false;
            }

            return true;
        }

        protected override bool IsFreeDrawAcceptable(SplineCurveDrawingInterface itf, bool showErrorMessage)
        {
            if (itf == null)
                return false;

            // Once the closed free drawing has three or more points, this returns true without
            // testing itf against the implant and without clearing it.
            if (DrawInterfaceFreeClosed != null && DrawInterfaceFreeClosed.PointCount >= 3)
            {
                //there will be no error check when the active drawing is in an already acceptable state
                return true;
            }

            if (!EmergenceProfileProcessor.IsFreeDrawAcceptable(CurrentTooth, itf))
            {
                if (showErrorMessage)
                    SolverenMessageBox.Show("EmergenceProfileCurveDoesNotContainImplant".Translate(), Title.Translate());
                // A drawing that does not contain the implant is discarded, so the user starts
                // drawing again.
                itf.ClearControlPoints();
                return false;
            }            

            return true;
        }


        protected override string FoundLineMessage =>  "EmergenceProfileProcessor.FoundLine".Translate();

        protected override string MessageHint1 =>  "HintEmergenceProfileDetection1".Translate();

        protected override string MessageHint2 =>  "HintEmergenceProfileDetection2".Translate();

        /// <summary>
        /// Static, so it is shared by every instance of this control. It starts true and is changed
        /// only after an accept succeeds or by generation from the detected margin or the support
        /// boundary.
        /// </summary>
        private static bool _AutoDetectWasUsedLateley = true;

        /// <summary>
        /// Can be overwritten to create a customized header for the control. Defautl title is the title of the processor and should always be overwritten.
        /// </summary>
        public override string Title => "DentalProcessors.EmergenceProfileProcessor.Title".Translate();

        /// <summary>
        /// Initial status text for this control.
        /// </summary>
        public override string InitialStatusText => "ClickOnEmergenceProfileMargin".Translate();
        /// <summary>
        /// Method is called before the control will be visible.
        /// </summary>
        public override async Task PrepareControlActionAsync()
        {
            await base.PrepareControlActionAsync();

            //adjust default value for m_AutoDetectWasUsed
            if (!_AutoDetectWasUsedLateley)
                btnCorrectDraw.IsChecked = true;

            //remove support boundary marker
            if (SupportBoundaryMarker != null)
            {
                SupportBoundaryMarker.Dispose();
                SupportBoundaryMarker = null;
            }

            //recreate markers
            if (CurrentTooth != null)
            { 
                ToothPart abt = CurrentTooth[ToothPartType.ImplantGeometry];
                if (abt != null)
                {
                    //create support marker
                    try
                    {
                        AbutmentBottomProcessor.AbutmentSupportSegmentBorders(abt);

                        var borderWay = MeshWay.GetLongestBoundary(abt);

                        // The marker exists only when a boundary with points is found. Otherwise
                        // it stays null, and the support boundary cannot enable accept or be used
                        // for generation.
                        if (borderWay != null && borderWay.Count > 0)
                        {
                            SupportBoundaryMarker = new MeshCurveObjectDotNet(abt, borderWay);
                            // Not a mouse collider, so clicks go to the surfaces under it. It is
                            // also never serialized, in line with the NonSerialized field.
                            SupportBoundaryMarker.IsMouseCollider = MouseColliderState.No_Mouse_Collider;
                            SupportBoundaryMarker.SerializationDisabled = true;
                            SupportBoundaryMarker.IsAddedToViewer = true;
                            SupportBoundaryMarker.Visible = true;
                            SupportBoundaryMarker.LineThickness = 4;
                            SupportBoundaryMarker.Lighting = false;
                            SupportBoundaryMarker.ColorDiffuse = Color.Green;
                        }
                    }
                    catch(Exception e)
                    {                        
                        // The error is reported and preparation continues without a support
                        // marker.
                        ErrorReporting.HandleException(new Exception("Invalid boundary in Implant-Geometry: " + abt.FileName, e));
                    }

                    
                }

                if (GetJaw() != null)
                {
                    if (GetJaw().HasImportedImplantPlanningInformationWithPreciseRegistration == true)
                    {
                        ToothPart antTooth =  CurrentTooth.GetPartByType(ToothPartTypeCollection.ToothModelToothPartTypes);
                        if (antTooth != null)
                        {
                            // With precise planning registration, the tooth model is shown at 25%
                            // opacity and is not clickable, so it does not get in the way of
                            // marking the outline.
                            antTooth.Visible = true;
                            antTooth.Opacity = 0.25;
                            antTooth.IsMouseCollider = MouseColliderState.No_Mouse_Collider;
                        }
                    }
                }
            }


            preconditionedGingivaControls.Visibility = Visibility.Visible;
            // Remove the handler before adding it, because this method can run again on the same
            // control and each run would otherwise attach another copy. Both Checked and Unchecked
            // go to the same handler.
            preconditionedGingivaCheckBox.Checked -= preconditionedGingivaCheckBox_Checked;
            preconditionedGingivaCheckBox.Checked += preconditionedGingivaCheckBox_Checked;
            preconditionedGingivaCheckBox.Unchecked -= preconditionedGingivaCheckBox_Checked;
            preconditionedGingivaCheckBox.Unchecked += preconditionedGingivaCheckBox_Checked;

            if (GetJaw()?.AntagonistType != AntagonistType.TemporaryCrown)
            {
                // Preconditioned gingiva is the default unless the antagonist is a temporary
                // crown.
                this.preconditionedGingivaCheckBox.IsChecked = true;
            }
            else
            {
                this.preconditionedGingivaCheckBox.IsChecked = false;
            }

            // Setting IsChecked to the value it already has raises no Checked or Unchecked event,
            // so the handler is called directly to bring btnDetect in line. It ignores its
            // arguments, so null is passed.
            preconditionedGingivaCheckBox_Checked(null, null);

            UpdateAcceptEnabled();
        }

        private void preconditionedGingivaCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (preconditionedGingivaCheckBox.IsChecked == true)
            {
                btnDetect.IsEnabled = true;
            }
            else
            {
                // Without preconditioning, detection is disabled and draw mode is forced.
                btnDetect.IsEnabled = false;
                btnCorrectDraw.IsChecked = true;
                SolverenNotification.Show("emergenceProfile.notPreconditionedNotification", "emergenceProfile.notPreconditionedNotificationTitle", false);                
            }
        }


        public override async Task<bool> AcceptAsync()
        {
            if (CurrentTooth != null)
            {
                // Stored before the base accept runs, so it is kept even when that accept returns
                // false.
                CurrentTooth.PreconditionedGingiva = this.preconditionedGingivaCheckBox.IsChecked == true;
            }

            bool result = await base.AcceptAsync();

            if (!result)
                return false;

            // Only a successful accept carries this instance's choice over to the next use of the
            // control.
            _AutoDetectWasUsedLateley = m_AutoDetectWasUsed;

            return result;
        }


        protected override async Task<bool> GenerateToothPart()
        {
            EmergenceProfileProcessor eproc = this.Processor as EmergenceProfileProcessor;

            // A processor of any other type cannot generate the outline.
            if (eproc == null)
                return false;

            ToothPart tp;

            Tooth t = CurrentTooth;
            if (t == null)
                return false; //t should not be null

            tp = null;

            //detect a profile as emergence border
            if ((btnDetect.IsChecked == false && DrawInterfaceFreeClosed != null && DrawInterfaceFreeClosed.RenderPoints.Count > 2)) // Free Draw
            {
                tp = await AsyncAwaitHelper.callFuncAsync<ToothPart>(() =>
                {
                    return tp = eproc.GenerateEmergenceProfileBorder(t, DrawInterfaceFreeClosed);
                });
                if (tp != null)
                {
                    return true;
                }
            }
            else if (PreparationMargin != null && PreparationMargin.PointCount > 1) //Detected Preparation Margin
            {
                tp = await AsyncAwaitHelper.callFuncAsync<ToothPart>(() =>
                {
                    return tp = eproc.GenerateEmergenceProfileBorder(t, PreparationMargin);
                });

                if (tp != null)
                {
                    //Set Auto Detect was used for use in TeethGroup as soon the dialog was accepted
                    m_AutoDetectWasUsed = _AutoDetectWasUsedLateley = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (SupportBoundaryMarker != null && SupportBoundaryMarker.PointCount > 1)
            {
                tp = await AsyncAwaitHelper.callFuncAsync<ToothPart>(() =>
                {
                    return tp = eproc.GenerateEmergenceProfileBorder(t, SupportBoundaryMarker);
                });

                if (tp != null)
                {
                    //Set Auto Detect was used for use in TeethGroup as soon the dialog was accepted
                    m_AutoDetectWasUsed = _AutoDetectWasUsedLateley = true;
                    // Flags the part as made from the implant's support boundary rather than from
                    // a drawn or detected curve.
                    tp.SetMeshData_Int("SupportBoundaryMarker", 1);
                    return true;
                }
            }


            // Generation not possible
            return false;
        }
    }
}
