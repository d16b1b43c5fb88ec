/*
 * Drives sinus segmentation of the jaw's first DICOM head scan. The user left-clicks in a planning
 * view's secondary scene to place an orange seed sphere, sets the threshold and kernel sizes, and
 * starts the segmentation. The resulting temporary segmentation is then either turned into a mesh
 * or cleared. PrepareControlAction saves the visibility and transparency flags, subscribes to
 * slider, toggle, planning-view and DICOM events, and sets up every open view.
 * ShutDownImplantProcessorControl, reached from Accept or Reject, removes those subscriptions and
 * restores the saved flags. The UI state is read from the processor, and selecting the freeform
 * tab switches from seed placement to brushing the upper jaw.
 */
namespace DentalProcessorControls
{
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalData;
    using DentalData.Config;
    using DentalHelperLib;
    using DentalNesting;
    using DentalProcessors;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    public partial class DicomSinusSegmentationProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Seed sphere shared by the main scene and every open planning view; null means no seed is
        /// set, and StartSegmentation_Click then refuses to run.
        /// </summary>
        private SphereObject m_SeedPointSphere;
        /// <summary>
        /// Removed from the scene and cleared during shutdown when non-null.
        /// </summary>
        private BoxObject m_currentROIObject;
        /// <summary>
        /// Copied into the processor's m_Box parameter each time a segmentation is started.
        /// </summary>
        private OBox3 m_currentObox3;
        private DicomSinusSegmentationProcessor m_processor;

        /// <summary>
        /// The setter raises PropertyChanged so XAML bindings, whose DataContext is this control,
        /// see seed changes, including the reset to null in CleanupSphereObject.
        /// </summary>
        public SphereObject SeedPointSphere
        {
            get => m_SeedPointSphere;
            set
            {
                m_SeedPointSphere = value;
                RaisePropertyChanged("SeedPointSphere");
            }
        }

        /// <summary>
        /// Saving is allowed only once no processor is attached, for example after Dispose has
        /// cleared m_processor.
        /// </summary>
        public override bool AllowSaveSceneInCurrentState
        {
            get
            {
                return Processor == null;
            }
        }

        /// <summary>
        /// False when no processor is attached; otherwise the processor decides whether a valid
        /// segmentation mesh exists.
        /// </summary>
        public bool SinusSegmentationExists
        {
            get
            {
                return m_processor?.HasValidSegmentationMesh() ?? false;
            }
        }

        /// <summary>
        /// MeshCreation exactly when the processor holds a temporary segmentation, otherwise
        /// Segmentation; UpdateUI raises the change notification, because the value is computed and
        /// not stored.
        /// </summary>
        public state CurrentState
        {
            get
            {
                return (m_processor == null || !m_processor.HasTemporarySegmentation()) ? state.Segmentation : state.MeshCreation;
            }
        }

        /// <summary>
        /// Same condition as CurrentState == MeshCreation; Accept uses it to decide whether to
        /// offer mesh creation first.
        /// </summary>
        public bool IsMeshCreationState
        {
            get
            {
                return m_processor != null && m_processor.HasTemporarySegmentation();
            }
        }

        public override ToothPartTypeCollection DefaultVisibleToothParts
        {
            get
            {
                // A new collection is built on every call, so callers can change it without
                // affecting later results.
                var visibleParts = new ToothPartTypeCollection
                {
                    ToothPartType.UpperJaw,
                    ToothPartType.MandibularNerve,
                    ToothPartType.MaxillarySinus,
                    ToothPartType.CpInterimData,
                    ToothPartType.LowerJaw
                };
                return visibleParts;
            }
        }

        public override ToothPartTypeCollection DefaultInvisibleToothParts
        {
            get
            {
                var invisibleParts = new ToothPartTypeCollection();
                // The invisible set is the complement of the visible set within
                // ToothPartTypeCollection.All.
                invisibleParts.AddRange(ToothPartTypeCollection.All.Minus(DefaultVisibleToothParts));
                return invisibleParts;
            }
        }

        public override List<Type> DefaultVisibleViewerObjects
        {
            get
            {
                return new List<Type>
                {
                    typeof(DicomScan)
                };
            }
        }

        public override List<Type> DefaultInvisibleViewerObjects
        {
            get
            {
                return new List<Type>
                {
                    typeof(SplineCurveDrawingInterface),
                    typeof(TextObject)
                };
            }
        }

        public DicomSinusSegmentationProcessorControl()
        {
            InitializeComponent();

            // Setting the DataContext to this control makes XAML bindings resolve against this
            // control's properties (CurrentState, IsMeshCreationState, SeedPointSphere, and so
            // on).
            this.DataContext = this;

            VisualTreeConfigurator.Walk(this);
        }

        public override IProcessor Processor
        {
            get
            {
                return m_processor;
            }

            set
            {
                // The cast throws InvalidCastException for any other processor type, while null
                // passes through; the freeform control is then pointed back at this control.
                m_processor = (DicomSinusSegmentationProcessor)value;
                freeformControl.ProcessorControl = this;
            }
        }

        public bool DicomSegmentationProcessorExpertsMode
        {
            get
            {
                return ApplicationSettings.DicomSegmentationProcessorExpertsMode;
            }
        }

        public DicomScan DicomObject
        {
            get
            {
                // Null when there is no jaw or it has no head scans, otherwise the first scan.
                // PrepareControlAction, ShutDownImplantProcessorControl and
                // ReattachExistingProcessor dereference the result without a check, so they need a
                // scan to exist.
                if (GetJaw() == null || GetJaw().DicomHeadScans.Count == 0)
                    return null;

                return GetJaw().DicomHeadScans[0];
            }
        }

        /// <summary>
        /// Three paths decide acceptance: with a temporary segmentation the user chooses Ok, Skip
        /// or Cancel; an existing mesh accepts directly; with neither, the user must confirm Skip.
        /// Only then do the collision check, the base acceptance and the planning-data deletion
        /// run.
        /// </summary>
        public override bool Accept()
        {
            bool accepted = false;

            if (IsMeshCreationState)
            {
                List<MultiMessageBoxItemData> meshCreationOptions = new List<MultiMessageBoxItemData>();
                meshCreationOptions.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Ok"],
                                            ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoMesh.CreateMesh"],
                                            ConfigBase.Icon["Ok.Icon"]));
                meshCreationOptions.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Skip"],
                                            ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoMesh.DontCreateMesh"],
                                            ConfigBase.Icon["SkipIcon"]));
                meshCreationOptions.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"],
                                            ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoMesh.CancelDescription"],
                                            ConfigBase.Icon["Cancel.Icon"]));

                int result_ = MultiMessageBoxMoveable.Show(ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoMesh.Title"],
                                                 ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoMesh.Text"],
                                                 meshCreationOptions);

                // Index 0 (Ok) builds the mesh before accepting, index 1 (Skip) accepts without a
                // mesh, and index 2 (Cancel) or any other return leaves accepted false.
                if (result_ == 0)
                    CreateMeshFromSegmentation();

                if (result_ == 0 || result_ == 1)
                    accepted = true;
            }
            else if (SinusSegmentationExists)
            {
                accepted = true;
            }
            else
            {
                List<MultiMessageBoxItemData> noSegOptions = new List<MultiMessageBoxItemData>();
                noSegOptions.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Skip"],
                                                              ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoSegmentation.SkipDescription"],
                                                              ConfigBase.Icon["SkipIcon"]));
                noSegOptions.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"],
                                                              ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoSegmentation.CancelDescription"],
                                                              ConfigBase.Icon["Cancel.Icon"]));

                int res = MultiMessageBoxMoveable.Show(ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoSegmentation.Title"],
                                                       ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoSegmentation.Text"],
                                                       noSegOptions);
                // Here index 0 is Skip, so only that choice accepts; Cancel keeps the control
                // open.
                if (res == 0)
                {
                    accepted = true;
                }
            }

            // Short-circuit order matters: collision detection runs only when accepted, and
            // base.Accept runs only when the collision check returns true.
            if (accepted &&
                 ImplantPositioningProcessor.RunCollisionDetectionAndInformUserAboutResult(GetJaw()) &&
                 base.Accept())
            {
                // In implant planning mode, existing planning output must be deleted successfully
                // before the action is finalized; if deletion returns false, Accept returns false
                // and the control stays active.
                if (!ApplicationSettings.ImplantPlanningMode ||
                    ImplantPlanningProcessorBase.DeleteImplantPlanningOutputData(GetJaw(), false))
                {
                    m_processor.FinalizeAction();
                    ShutDownImplantProcessorControl();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Always undoes the processor action, shuts down and returns true; there is no
        /// confirmation step.
        /// </summary>
        public override bool Reject()
        {
            m_processor.UndoAction();
            ShutDownImplantProcessorControl();

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposal is skipped entirely when no processor or scene exists. Exceptions from the
            // base class are swallowed, and the finally block always clears the processor so later
            // shutdown calls become no-ops.
            if (Processor == null || GetScene() == null)
                return;
            try
            {
                base.Dispose(disposing);
            }
            catch (Exception)
            {
            }
            finally
            {
                m_processor = null;
            }
        }

        protected void ShutDownImplantProcessorControl()
        {
            // The guard makes a second shutdown, or a shutdown after Dispose, do nothing.
            if (m_processor == null)
                return;

            CleanupSphereObject();

            if (m_currentROIObject != null)
            {
                GetScene().RemoveObject(m_currentROIObject, true);
                m_currentROIObject = null;
            }

            // These unsubscriptions mirror the subscriptions made in PrepareControlAction,
            // OnOpenImplantPlanningView and UpdateVisualizationButton.
            DentalHelperLib.ImplantPlanningHelper.OpenImplantPlanningViewEvent -= OnOpenImplantPlanningView;
            DentalHelperLib.ImplantPlanningHelper.CloseImplantPlanningViewEvent -= OnCloseImplantPlanningView;

            SegmentationThresholdSlider.ValueChanged -= DicomSinusSegmentationProcessorControl_IntensitySliderChanged;
            SwitchVisualization.Checked -= SwitchVisualization_Click;
            SwitchVisualization.Unchecked -= SwitchVisualization_Click;
            // Resets brush transparency to 0.1, replacing the 0.3 (main scene) and 0.5 (secondary
            // scenes) set during preparation.
            GetScene().FreeformBrushTransparency = 0.1;
            foreach (ImplantPlanningView ipv in DentalHelperLib.ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                ipv.SceneSecondary.FreeformBrushTransparency = 0.1;
                ipv.SceneSecondary.OnMouseDownObject -= DicomSinusSegmentationProcessorControl_OnMouseDownObject;
            }

            // Freeform is deactivated and finalized before the freeform control is disposed.
            freeformControl.IsFreeformActivated = false;
            FinalizeFreeformTab();

            freeformControl.Dispose();

            DicomObject.VisualizationModeChangedEvent -= UpdateVisualizationButton;
            DicomObject.IsMouseCollider = MouseColliderState.Unset;
            // Restores the flags saved in PrepareControlAction, using the same true argument.
            RestoreVisibilityFlags(true);
            RestoreTransparencyAndMouseColliderFlag(true);
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            // A null processor leaves the control untouched.
            if (processor == null)
            {
                return;
            }

            m_processor = (DicomSinusSegmentationProcessor)processor;
            // Resets this processor type's use count on the scan to 0, then runs the full
            // preparation again, including the flag saving and event subscriptions.
            DicomObject.SetProcessorUseCount(m_processor.GetType(), 0);

            PrepareControlAction();
        }

        public override void PrepareControlAction()
        {
            base.PrepareControlAction();
            // The current flags must be saved before the defaults are applied; otherwise
            // RestoreVisibilityFlags and RestoreTransparencyAndMouseColliderFlag would bring back
            // the control's own defaults.
            SaveTransparencyAndMouseColliderFlag(true);
            SaveVisibilityFlags(true);
            ApplyDefaultVisibilitiesOpacitiesAndMouseColliderStates();
            m_processor.PrepareAction();

            // The slider starts at the jaw's tissue reference value, or -400 when none is stored.
            // This happens before the ValueChanged subscription below, so it does not trigger
            // IntensitySliderChanged.
            SegmentationThresholdSlider.Value = GetJaw().DicomDataSettings.ReferenceForTissue.GetValueOrDefault(-400f);
            ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset = ImplantPlanningVisualizationPreset.SinusSegmentation;
            // Starts with solid critical mode off, which also syncs the toggle via
            // UpdateVisualizationButton.
            EnableSolidCriticalMode(false);


            ImplantPlanningHelper.OpenImplantPlanningViewEvent += OnOpenImplantPlanningView;
            ImplantPlanningHelper.CloseImplantPlanningViewEvent += OnCloseImplantPlanningView;

            SwitchVisualization.Checked += SwitchVisualization_Click;
            SwitchVisualization.Unchecked += SwitchVisualization_Click;
            SegmentationThresholdSlider.ValueChanged += DicomSinusSegmentationProcessorControl_IntensitySliderChanged;
            DicomObject.VisualizationModeChangedEvent += UpdateVisualizationButton;
            // The scan is excluded from mouse collision while the control is active; shutdown sets
            // it back to Unset.
            DicomObject.IsMouseCollider = MouseColliderState.Disable;

            GetScene().FreeformBrushTransparency = 0.3;
            foreach (ImplantPlanningView ipv in DentalHelperLib.ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                ipv.SceneSecondary.FreeformBrushTransparency = 0.5;
                m_processor.SetVisualizationModes(ipv);
                // Each open view gets its visualization modes, a cut texture height of 125, a
                // secondary center and the seed-placement mouse handler.
                ipv.CutTextureHeight = 125;

                // set secondary center of ImplantPlanningView
                if (GetJaw().ImplantPlanningData.JawRidgeSplineCurveAvailable && ipv.ImplantPlanningViewType == ImplantPlanningViewType.MainOrthoView)
                {
                    // The jaw ridge spline center is moved 15 units along JawAxisTop, a plane is
                    // built from that axis and point, and the DICOM center projected onto it
                    // becomes the main ortho view's secondary center. Other views, or jaws without
                    // the spline, use the DICOM center directly.
                    Vec3 center = GetJaw().ImplantPlanningData.ImplantJawRidgeSplineCurve.GetCenter() + GetJaw().ImplantPlanningData.JawAxisTop * 15;
                    CPlane cuttingPlane = new CPlane(GetJaw().ImplantPlanningData.JawAxisTop, center);
                    ipv.SecondaryCenter = cuttingPlane.projectPoint(DicomObject.GetCenter());
                }
                else
                {
                    ipv.SecondaryCenter = DicomObject.GetCenter();
                }

                ipv.SceneSecondary.OnMouseDownObject += DicomSinusSegmentationProcessorControl_OnMouseDownObject;
                ipv.UpdateView();
            }

            UpdateUI();
        }

        /// <summary>
        /// Raises change notifications for the three computed properties and makes the default
        /// close action follow whether a segmentation mesh exists.
        /// </summary>
        public void UpdateUI()
        {
            RaisePropertyChanged("CurrentState");
            RaisePropertyChanged("IsMeshCreationState");
            RaisePropertyChanged("SinusSegmentationExists");
            this.DefautAcceptOrRejectActionOnClose = SinusSegmentationExists;
        }

        private void PrepareFreeformTab()
        {
            // Freeform editing is restricted to the upper jaw.
            freeformControl.PartsToFreeform = new ToothPartTypeCollection(ToothPartType.UpperJaw);
            freeformControl.PrepareFreeforming();
        }

        private void FinalizeFreeformTab()
        {
            freeformControl.FinalizeFreeform();
        }

        /// <summary>
        /// Gives a view opened while the control is active the same visualization mode, brush
        /// transparency and mouse handler as the preparation loop, using the current toggle and
        /// slider values; the secondary center and cut height are not set here.
        /// </summary>
        public void OnOpenImplantPlanningView(object sender, ImplantPlanningEventArgs eventArgs)
        {
            if (m_processor == null || eventArgs == null || eventArgs.ipv == null)
            {
                return;
            }
            m_processor.SetVisualizationModes(eventArgs.ipv);

            // to setup the correct visualization mode after adding the ipv 
            m_processor.SetSolidCriticalModeForIpv(eventArgs.ipv, SwitchVisualization.IsChecked.Value, (float)SegmentationThresholdSlider.Value.Value);

            eventArgs.ipv.SceneSecondary.FreeformBrushTransparency = 0.5;
            eventArgs.ipv.SceneSecondary.OnMouseDownObject += DicomSinusSegmentationProcessorControl_OnMouseDownObject;

            // Freeform settings are applied to the new view only while the freeform tab is
            // selected.
            if (tabItemFreeform.IsSelected)
            {
                freeformControl.ActivateFreeformSettingsForImplantPlanningView(eventArgs.ipv);
            }
        }

        public void OnCloseImplantPlanningView(object sender, ImplantPlanningEventArgs eventArgs)
        {
            if (m_processor == null || eventArgs == null || eventArgs.ipv == null)
            {
                return;
            }

            // Detaches the handler added when the view was opened, so a closed view no longer
            // places seeds.
            eventArgs.ipv.SceneSecondary.OnMouseDownObject -= DicomSinusSegmentationProcessorControl_OnMouseDownObject;

            freeformControl.DeactivateFreeFormSettingsForImplantPlanningView(eventArgs.ipv);

        }
        public void UpdateVisualizationButton()
        {
            // The handlers are detached while IsChecked is set. Otherwise the Checked or Unchecked
            // event would call EnableSolidCriticalMode, which calls this method again and
            // reapplies the mode from the toggle.
            SwitchVisualization.Checked -= SwitchVisualization_Click;
            SwitchVisualization.Unchecked -= SwitchVisualization_Click;
            SwitchVisualization.IsChecked = m_processor.IsSolidCriticalModeEnabled();
            SwitchVisualization.Checked += SwitchVisualization_Click;
            SwitchVisualization.Unchecked += SwitchVisualization_Click;
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Entering the freeform tab removes the seed sphere and starts freeforming; leaving it
            // turns freeforming off and finalizes it.
            if (tabItemFreeform.IsSelected)
            {
                CleanupSphereObject();
                freeformControl.IsFreeformActivated = true;
                PrepareFreeformTab();
            }
            else
            {
                freeformControl.IsFreeformActivated = false;
                FinalizeFreeformTab();
            }

            UpdateUI();
        }

        public void SwitchVisualization_Click(object sender, RoutedEventArgs e)
        {
            EnableSolidCriticalMode(SwitchVisualization.IsChecked.Value);
        }

        public void StartSegmentation_Click(object sender, RoutedEventArgs e)
        {
            // A seed must be placed first; clicking in a secondary scene sets one.
            if (SeedPointSphere == null)
            {
                MultiMessageBoxMoveable.Show(ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.SetSeedNotification.Title"],
                                 ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.SetSeedNotification.Text"],
                                 Application.Current.MainWindow,
                                 new string[] {"Ok"});
                return;
            }

            // Both kernel sizes must be odd: erosion 3 with dilation 5 passes, while erosion 4
            // fails because 4 % 2 == 0.
            if (!((((int)MorphologicalErosion.Value.Value % 2) != 0) && ((((int)MorphologicalDilatation.Value.Value % 2) != 0))))
            {
                MultiMessageBoxMoveable.Show("Dicom segmentation information", "Invalid parameters: The morphological kernel sizes must be of odd size", Application.Current.MainWindow, new string[] {"Ok"});
                return;
            }

            using (HourGlassHolder hourGlassHolder = new HourGlassHolder())
            {
                try
                {
                    m_processor.Parameters.m_MorphErosion = (int)MorphologicalErosion.Value.Value;
                    m_processor.Parameters.m_MorphDilatation = (int)MorphologicalDilatation.Value.Value;
                    m_processor.Parameters.m_Box = m_currentObox3;
                    // With the lower bound at int.MinValue, only the slider sets a limit; for
                    // example, a slider value of -400 selects the intensity range up to -400.
                    m_processor.Parameters.m_LThreshold = int.MinValue;
                    m_processor.Parameters.m_UThreshold = Convert.ToInt32(SegmentationThresholdSlider.Value.Value);
                    m_processor.Parameters.seedPoint = SeedPointSphere.GetCenter();
                    m_processor.Parameters.marchingCubesThreshold = (float)SegmentationMarchingCubesThreshold.Value.Value;
                    m_processor.Parameters.writeDebugFiles = WriteDebugFiles.IsChecked.Value;
                    // Any exception from creating the segmentation, switching off solid critical
                    // mode, redrawing or syncing the toggle is shown in a message box, and
                    // UpdateUI still runs afterwards.
                    using (new BenchmarkToken("Segmentation"))
                    {
                        m_processor.CreateSegmentation();
                        EnableSolidCriticalMode(false);
                        ImplantPlanningHelper.EnforceDrawSoonAll();
                        UpdateVisualizationButton();
                    }
                }
                catch (Exception exception)
                {
                    MultiMessageBoxMoveable.Show("Mesh generation problem", exception.Message, Application.Current.MainWindow, new string[] {"Ok"});
                }
            }

            UpdateUI();
        }

        public void ClearSegmentation_Click(object sender, RoutedEventArgs e)
        {
            // Clears the segmentation and turns solid critical mode back on.
            ResetToInitialState(true);
        }

        public void RemoveSinusSegmentationMeshs_Click(object sender, RoutedEventArgs e)
        {
            // Deletes every segmentation mesh, then refreshes the bound state so
            // SinusSegmentationExists and the default close action update.
            m_processor.DeleteAllSegmentationMeshs();
            UpdateUI();
        }

        public void CreateMeshFromSegmentation_Click(object sender, RoutedEventArgs e)
        {
            CreateMeshFromSegmentation();
        }

        /// <summary>
        /// Clears the temporary segmentation, so CurrentState returns to Segmentation. The flag
        /// sets solid critical mode: true after a manual clear, false after mesh creation.
        /// </summary>
        public void ResetToInitialState(bool previewModeEnabled)
        {
            m_processor.ClearSegmentation();
            EnableSolidCriticalMode(previewModeEnabled);
            UpdateUI();
        }

        private void EnableSolidCriticalMode(bool enable_)
        {
            // The main scene gets the threshold, solid value and solid width, while each open view
            // gets only the threshold. The scene is then redrawn and the toggle is synced to the
            // processor's resulting mode.
            m_processor.SetSolidCriticalMode(enable_, (float)SegmentationThresholdSlider.Value.Value,
                                                      (float)SegmentationSolidValue.Value.Value,
                                                      (float)SegmentationSolidWidth.Value.Value);

            foreach (ImplantPlanningView ipv in DentalHelperLib.ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                m_processor.SetSolidCriticalModeForIpv(ipv, enable_,
                                                      (float)SegmentationThresholdSlider.Value.Value
                                                      );
            }
            GetScene().EnforceDrawSoon();
            UpdateVisualizationButton();
        }

        /// <summary>
        /// Any slider movement turns solid critical mode on so the new threshold is previewed.
        /// </summary>
        public void DicomSinusSegmentationProcessorControl_IntensitySliderChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<double>> e)
        {
            EnableSolidCriticalMode(true);
        }

        public void CreateMeshFromSegmentation()
        {
            // The marching cubes threshold is read again because the user may have changed it
            // since the segmentation ran. Once the mesh is added, the temporary segmentation is
            // cleared with solid critical mode off.
            m_processor.Parameters.marchingCubesThreshold = (float)SegmentationMarchingCubesThreshold.Value.Value;
            m_processor.AddSegmentationMeshToScene();
            ResetToInitialState(false);
        }

        private void DicomSinusSegmentationProcessorControl_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            // Ignored when there are no arguments, when the button is not the left one, or while
            // the freeform tab is selected, so freeform clicks never move the seed.
            if (argsMayBeNull == null || argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left || tabItemFreeform.IsSelected)
            {
                return;
            }

            ImplantPlanningView ipv = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(argsMayBeNull.ViewerObject);

            if (ipv == null)
            {
                return;
            }
            // The hit location in the secondary scene is converted to a primary-scene coordinate;
            // this point becomes the seed center, and every open view is focused on it.
            Vec3 pos_ = ipv.GetPrimaryCoordinate(argsMayBeNull.ObjectPartInfo.LocationGlobal);

            StartSegmentationButton.IsEnabled = true;
            InsertSphereAtPosition(pos_);
            GetScene().EnforceDrawSoon();

            foreach (ImplantPlanningView ipvToCenter in DentalHelperLib.ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                ipvToCenter.SetFocusToPosition(pos_);
            }
        }

        private void CleanupSphereObject()
        {
            if (SeedPointSphere != null)
            {
                // The sphere is removed from the main scene and from each open view before the
                // reference is cleared, because InsertSphereAtPosition added it to all of them.
                GetScene().RemoveObject(SeedPointSphere, true);
                foreach (ImplantPlanningView ipv in DentalHelperLib.ImplantPlanningHelper.OpenedImplantPlanningViews)
                {
                    ipv.RemoveObject(SeedPointSphere);
                }
                SeedPointSphere = null;
            }
        }

        private void InsertSphereAtPosition(Vec3 pos_)
        {
            // Any earlier seed is removed first, so at most one seed sphere exists.
            CleanupSphereObject();
            // Radius 0.015, colored orange, not a mouse collider and excluded from serialization;
            // it is then added to the main scene and to every open view.
            SeedPointSphere = new SphereObject(GetScene(), pos_, 0.015, true);
            SeedPointSphere.ColorAmbient = System.Drawing.Color.Orange;
            SeedPointSphere.SetColorDiffuseAndSpecular(SeedPointSphere.ColorAmbient);
            SeedPointSphere.Visible = true;
            SeedPointSphere.IsMouseCollider = MouseColliderState.Disable;
            SeedPointSphere.SerializationDisabled = true;
            SeedPointSphere.IsAddedToViewer = false;
            GetScene().AddObject(SeedPointSphere);

            foreach (ImplantPlanningView ipv in DentalHelperLib.ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                ipv.AddObject(SeedPointSphere);
            }
        }

        /// <summary>
        /// Values returned by CurrentState, which is MeshCreation while the processor holds a
        /// temporary segmentation.
        /// </summary>
        public enum state
        {
            Segmentation,
            MeshCreation
        }
    }
}
