/*
 * Prepares the prosthetic model-analysis control each time it starts. It settles the analysis
 * mode, and may first ask whether an earlier basic analysis should be discarded. It hooks the
 * viewer's mouse events and then walks every tooth part the processor will modify. For each part
 * it rebuilds missing landmarks from the part's stored mesh metadata, as sphere markers, flat
 * cylinder planes, editable spline curves or plain CPlane values, and lets auto-detection fill
 * what is still absent. Finally it swaps mode-specific tab pictures and texts, orders the tabs for
 * the chosen mode and, when auto-run is configured, queues a pass that clicks through every step.
 */
namespace DentalProcessorControls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalData;
    using DentalHelperLib;
    using DentalProcessors;

    public partial class ProstheticModelAnalysisProcessorControl : IProcessorControl, IHotkeyHandler
    {
        /// <summary>
        /// Runs in a fixed order: the applicable teeth are widened, state is saved, the mode is
        /// decided, scene events are hooked, landmarks are restored per tooth part, and the tab UI
        /// is configured. The mode must be settled before the landmark loop, because several
        /// landmarks are built differently for BASIC, TOTAL_PROSTHESIS_SINGLE_ARCH and the other
        /// modes. Landmark fields that are already non-null are left untouched, so values kept from
        /// an earlier run survive a second call.
        /// </summary>
        public override void PrepareControlAction()
        {
            // Teeth of the jaw that are reconstructed as a prosthesis but are not yet in the
            // applicable list are offered to the processor as possibly applicable. The Contains
            // check keeps a tooth that is already applicable from being added a second time. All
            // of this happens before Processor.PrepareAction is called.
            List<Tooth> applicableTeeth = Processor.ApplicableTeeth;
            foreach (var currentTooth in this.GetJaw().Teeth)
            {
                if (currentTooth.ReconstructionType == ReconstructionType.PROSTHESIS && !applicableTeeth.Contains(currentTooth))
                {
                    Processor.AddPossiblyApplicableTooth(currentTooth);
                }
            }

            // The result flag is reset at the start of every preparation, so a success left over
            // from an earlier run does not carry into this one.
            this.IsSuccess = false;
            Processor.PrepareAction();

            // The nose width text box is refilled from mesh data in the loop below. That value can
            // be missing, and this flag lets the box be left empty after a value was once set.
            noseWidth.AcceptEmptyTextBoxAfterValueWasSet = true;

            // Transparency, mouse-collider and visibility flags are captured here, before any
            // marker, plane or spline is added to the scene.
            this.SaveTransparencyAndMouseColliderFlag();
            this.SaveVisibilityFlags();

            // A fresh dictionary is created right before SaveVisibilities runs, so visibilities
            // recorded by an earlier preparation do not mix with the current ones.
            this.m_Visibilities = new Dictionary<ViewerObject, bool>();
            SaveVisibilities();

            // True only when a start processor asked for a mode and that mode is
            // TOTAL_PROSTHESIS_TOOLBOX. A missing request counts as false here.
            bool toolboxModeRequested = this.ModeRequestedByStartProstheticModelAnalysisProcessor.HasValue
                && this.ModeRequestedByStartProstheticModelAnalysisProcessor.Value == ProstheticModelAnalysisData.ModelAnalyseType.TOTAL_PROSTHESIS_TOOLBOX;

            // The discard question is only considered for cases that are not single-arch. It is
            // reached when the configuration does not force the basic analysis, or when the
            // toolbox mode was explicitly requested, which overrides that setting.
            if (!this.IsSingleArchDentureCase)
            {
                if (!DentalData.Config.ApplicationSettings.TotalProsthesisForceBasicModelAnalysis || toolboxModeRequested)
                {
                    // A missing PreviousMode defaults to TOTAL_PROSTHESIS_TOOLBOX, so the dialog
                    // appears only when the previous analysis was explicitly BASIC.
                    if (this.PreviousMode.GetValueOrDefault(ProstheticModelAnalysisData.ModelAnalyseType.TOTAL_PROSTHESIS_TOOLBOX) == ProstheticModelAnalysisData.ModelAnalyseType.BASIC)
                    {
                        // The dialog offers three choices whose positions map to the result
                        // indices tested below: 0 discards the basic analysis, 1 keeps it, and 2
                        // cancels. The cancel entry is built directly from translated text and an
                        // icon, not from a keyword.
                        var dialogItems = new List<MultiMessageBoxItemData>()
                        {
                            MultiMessageBoxItemData.FromKeyword("ProstheticModelAnalysis.DiscardBasicAnalysisDialog.Discard"),
                            MultiMessageBoxItemData.FromKeyword("ProstheticModelAnalysis.DiscardBasicAnalysisDialog.Keep"),
                            new MultiMessageBoxItemData(ConfigBase.Translation["TotalProsthesisAbortingModelAnalysis.Cancel"], "", (ImageSource)ConfigBase.Icon["Cancel.Icon"])
                        };
                        // Marks the third entry as the cancel choice of the message box, so it
                        // matches result index 2 below.
                        dialogItems[2].IsCancel = true;

                        int result = MultiMessageBox.Show("ProstheticModelAnalysis.DiscardBasicAnalysisDialog", dialogItems);
                        // Discarding resets the previous analysis and switches to the toolbox
                        // mode. If a start processor requested a mode, the block further down
                        // still overwrites Mode with that request.
                        if (result == 0)
                        {
                            this.DiscardPreviousAnalysis();
                            this.Mode = ProstheticModelAnalysisData.ModelAnalyseType.TOTAL_PROSTHESIS_TOOLBOX;
                        }
                        else if (result == 1)
                        {
                            // Keeping the basic analysis while the toolbox was requested rewrites
                            // the request to BASIC. Traced: requested TOOLBOX, previous BASIC,
                            // user picks Keep, the request becomes BASIC, and the block below sets
                            // Mode to BASIC. Without a toolbox request, Keep leaves Mode as it is.
                            if (toolboxModeRequested)
                            {
                                this.ModeRequestedByStartProstheticModelAnalysisProcessor = ProstheticModelAnalysisData.ModelAnalyseType.BASIC;
                            }
                        }
                        else if (result == 2)
                        {
                            // Cancelling records that the user asked to stop and leaves through an
                            // exception type whose name marks the stop as error-free. Nothing
                            // after this line runs, so no scene events are hooked and no markers
                            // are created. Any other dialog result falls through with no change.
                            this.m_UserRequestedCancel = true;
                            throw new StopProcessorControlWithoutErrorException("User requested to cancel");
                        }
                    }
                }
            }

            // Single-arch cases always run in TOTAL_PROSTHESIS_SINGLE_ARCH mode, whatever was
            // requested. Otherwise a requested mode replaces the current one, including a request
            // rewritten by the dialog above.
            if (this.IsSingleArchDentureCase)
            {
                this.Mode = ProstheticModelAnalysisData.ModelAnalyseType.TOTAL_PROSTHESIS_SINGLE_ARCH;
            }
            else if (this.ModeRequestedByStartProstheticModelAnalysisProcessor.HasValue)
            {
                this.Mode = this.ModeRequestedByStartProstheticModelAnalysisProcessor.Value;
            }

            // Object-level and raw mouse events of the viewer are routed to this control's
            // handlers. These six subscriptions are added without a preceding removal, unlike the
            // tab, spline and render-effect hooks later in this method.
            Viewer scene = this.GetScene();
            scene.OnMouseDownObject += this.OnMouseDownObjectEvent;
            scene.OnMouseMoveOverObject += this.OnMouseMoveOverObject;

            scene.MouseUp += this.OnMouseUp;
            scene.MouseDown += this.OnMouseDown;
            scene.MouseLeave += this.OnMouseLeave;
            scene.MouseMove += this.OnMouseMove;

            // Walks down the tab control's visual tree to the inner grid that sits inside its
            // scroll viewer: first child Grid, then ScrollViewer, then Grid. The mouse-wheel
            // handler is attached there. Removing the handler before adding it keeps a single
            // subscription across repeated preparations. Any exception raised during the walk, for
            // example when a child is missing or of another type, is caught, and the handler is
            // then left unattached.
            try
            {
                Grid tabControl0Grid = VisualTreeHelper.GetChild((DependencyObject)tabControl, 0) as Grid;
                ScrollViewer tabControl0ScrollViewer = VisualTreeHelper.GetChild((DependencyObject)tabControl0Grid, 0) as ScrollViewer;
                Grid tabControl0Grid_Inner = VisualTreeHelper.GetChild((DependencyObject)tabControl0ScrollViewer, 0) as Grid;

                tabControl0Grid_Inner.MouseWheel -= this.tabControl_MouseWheel;
                tabControl0Grid_Inner.MouseWheel += this.tabControl_MouseWheel;
            }
            catch (Exception)
            {
            }

            // The jaw references are read once and reused as click targets and projection meshes
            // for every landmark restored in the loop.
            ToothPart upperJaw = UpperJaw;
            ToothPart lowerJaw = LowerJaw;

            // Each tooth part the processor will modify is visited in turn. Most landmark blocks
            // run only while their field is still null, so the first part that stores a given
            // landmark supplies it and later parts only fill gaps. The nose width is assigned on
            // every pass, however, so the last part's stored value, possibly null, ends up in the
            // box.
            foreach (ToothPart toothPart in Processor.GetAllPartsToModify(false))
            {
                this.noseWidth.Value = toothPart.GetMeshData_Double("ModelAnalysis.NoseWidth");

                // The occlusal plane is built only if a point on it was stored. Its normal is the
                // control's occlusal axis, and its center and radius start at the stored point and
                // at 1.
                if (this.m_OcclusalPlane == null)
                {
                    var centerPoint = toothPart.GetMeshData_Point("ModelAnalysis.OcclusalPlane.PointOnPlane", true);
                    if (centerPoint != null)
                    {
                        Vec3 planeNormal = this.AxisOcclusal;

                        var planeCenter = centerPoint.Value;
                        var planeRadius = (float)1;

                        // Refines the disk center and radius by reference, against the gingiva,
                        // preparation line and base parts of the part's jaw, so the drawn disk
                        // fits around those meshes instead of keeping the radius of 1.
                        ProstheticToothPlacementProcessor.FindDiskCenterAndRadiusForPlaneVisualization(
                            new CPlane(planeNormal, planeCenter),
                            toothPart.Jaw
                                .AllPartsOfTypes(new ToothPartTypeCollection(
                                    ToothPartType.GINGIVA,
                                    ToothPartType.PREPARATIONLINE,
                                    ToothPartType.BASE))
                                .Cast<ViewerObject>().ToList(),
                            ref planeRadius,
                            ref planeCenter);

                        // Two cylinder markers of height 0 share the same center, radius and
                        // normal. One is a translucent filled disk, and the other is drawn as a
                        // wireframe, which gives the plane a visible outline.
                        this.m_OcclusalPlane = scene.AddCylinderMarker(planeCenter, planeRadius, planeNormal, 0, this.m_OcclusalPlaneColor, false);
                        this.m_OcclusalPlane.Opacity = this.m_PlaneOpacity;
                        this.m_OcclusalPlane_Border = scene.AddCylinderMarker(planeCenter, planeRadius, planeNormal, 0, this.m_OcclusalPlaneColor, false);
                        this.m_OcclusalPlane_Border.DrawStyle3D = DrawStyle3D.Wireframe;
                        this.m_OcclusalPlane_Border.LineThickness = this.m_PlaneBorderThickness;
                    }
                }

                // In BASIC and single-arch modes the papilla incisiva is only a red sphere, not an
                // editable curve. This condition and the one for the editable spline below exclude
                // each other by mode, so each mode takes exactly one of the two paths.
                if (((this.Mode == ProstheticModelAnalysisData.ModelAnalyseType.BASIC) || (this.Mode == ProstheticModelAnalysisData.ModelAnalyseType.TOTAL_PROSTHESIS_SINGLE_ARCH)) && this.m_PapillaIncisivaSphere == null)
                {
                    // A stored center point is preferred. Without one, the saved spline is
                    // restored temporarily, its location is taken if it has at least one control
                    // point, and that location is snapped to the nearest point on the upper jaw.
                    // The temporary curve is disposed afterwards, so only the sphere remains in
                    // the scene.
                    var PapillaIncisivaCenter = toothPart.GetMeshData_Point("ModelAnalysis.PapillaIncisiva.Center", true);
                    if (PapillaIncisivaCenter == null)
                    {
                        var splineCurveTemp = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(toothPart, "ModelAnalysis.PapillaIncisiva");
                        if (splineCurveTemp != null)
                        {
                            splineCurveTemp.CurrentClickTargetObjectSingle = upperJaw;
                            splineCurveTemp.RecomputeRenderPoints();
                            if (splineCurveTemp.ControlPointCount > 0)
                            {
                                PapillaIncisivaCenter = splineCurveTemp.Location;
                                if (PapillaIncisivaCenter != null && upperJaw != null)
                                {
                                    PapillaIncisivaCenter = upperJaw.findNearestPoint(PapillaIncisivaCenter.Value).LocationGlobal;
                                }
                            }
                            splineCurveTemp.Dispose();
                        }
                    }
                    if (PapillaIncisivaCenter != null)
                    {
                        // The sphere radius is twenty times the configured papilla radius. For
                        // example, a field value of 0.05 gives a sphere of radius 1.0.
                        this.m_PapillaIncisivaSphere = scene.AddSphereMarker(PapillaIncisivaCenter.Value, this.m_PapillaIncisivaSphereRadius * 20, this.m_SphereMarkerColorRed, false);
                        this.m_PapillaIncisivaSphere.Lighting = this.m_SphereLighting;
                    }
                }

                // In the remaining modes the papilla incisiva is restored as an editable spline on
                // the upper jaw. It gets the shared spline styling, and render points are
                // recomputed after the click target is set so that they lie on that jaw.
                if (((this.Mode != ProstheticModelAnalysisData.ModelAnalyseType.BASIC) && (this.Mode != ProstheticModelAnalysisData.ModelAnalyseType.TOTAL_PROSTHESIS_SINGLE_ARCH)) && this.m_PapillaIncisiva == null)
                {
                    this.m_PapillaIncisiva = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(toothPart, "ModelAnalysis.PapillaIncisiva");
                    if (this.m_PapillaIncisiva != null)
                    {
                        this.m_PapillaIncisiva.ControlPointRadius = this.m_SplineControlPointRadius;
                        this.m_PapillaIncisiva.ControlPointRadiusNearMouse = this.m_SplineControlPointRadiusNearMouse;
                        this.m_PapillaIncisiva.ColorOfErrors = this.m_PapillaIncisiva.ColorOfLine = this.m_SplineColor;
                        this.m_PapillaIncisiva.ColorOfControlPoints = this.m_SplineControlPointColor;
                        this.m_PapillaIncisiva.LineThickness = this.m_SplineThickness;
                        this.m_PapillaIncisiva.CurrentClickTargetObjectSingle = upperJaw;
                        this.m_PapillaIncisiva.RecomputeRenderPoints();
                        // Detaching before attaching ensures that control-point edits raise this
                        // control's handler exactly once.
                        this.m_PapillaIncisiva.OnSplineCurveDrawingInterfaceChangedControlPoint -= this.OnSplineCurveDrawingInterfaceChangedControlPoint;
                        this.m_PapillaIncisiva.OnSplineCurveDrawingInterfaceChangedControlPoint += this.OnSplineCurveDrawingInterfaceChangedControlPoint;

                        // With a stored center, a solid blue sphere and a hidden, half-transparent
                        // marker sphere 1.5 times larger are placed at that point. For example, a
                        // field value of 0.05 gives radii 1.0 and 1.5. The papilla plane passes
                        // through the spline's render-point center, with its normal running from
                        // that center toward the stored point.
                        if (this.m_PapillaIncisivaSphere == null)
                        {
                            var PapillaIncisivaCenter = toothPart.GetMeshData_Point("ModelAnalysis.PapillaIncisiva.Center", true);
                            if (PapillaIncisivaCenter != null)
                            {
                                this.m_PapillaIncisivaSphere = scene.AddSphereMarker(PapillaIncisivaCenter.Value, this.m_PapillaIncisivaSphereRadius * 20, this.m_SphereMarkerColorBlue, false);
                                this.m_PapillaIncisivaMarkerSphere = scene.AddSphereMarker(PapillaIncisivaCenter.Value, this.m_PapillaIncisivaSphereRadius * 20 * 1.5, this.m_SphereMarkerColorBlue, false);
                                this.m_PapillaIncisivaPlane = new CPlane(
                                    PapillaIncisivaCenter.Value - this.m_PapillaIncisiva.RenderPointCenter,
                                    this.m_PapillaIncisiva.RenderPointCenter);
                                this.m_PapillaIncisivaMarkerSphere.Visible = false;
                                this.m_PapillaIncisivaMarkerSphere.Opacity = 0.5;
                                this.m_PapillaIncisivaMarkerSphere.Lighting = this.m_SphereLighting;
                                this.m_PapillaIncisivaSphere.Lighting = this.m_SphereLighting;
                                this.UpdatePapillaIncisivaCenterLineIntersectionVisualization();
                            }
                            else
                            {
                                // Without a stored center, the change handler is called with no
                                // sender and index -1 as an internal computation, so it derives
                                // the center from the spline. If that produced a sphere, its
                                // location is written back to the mesh data, and the next
                                // preparation reads it directly.
                                this.OnSplineCurveDrawingInterfaceChangedControlPoint(null, -1, ControlPointEventType.InternalPointComputation);
                                if (this.m_PapillaIncisivaSphere != null)
                                {
                                    toothPart.SetMeshData_Point("ModelAnalysis.PapillaIncisiva.Center", this.m_PapillaIncisivaSphere.Location, true);
                                }
                            }
                        }
                    }
                }

                // The same nullable variable is reused by the four BASIC-mode blocks for the two
                // tubers and the two tubercula. Each of those blocks assigns it before reading it.
                Vec3? tuberLocation;
                if (this.m_Tuber_Left == null)
                {
                    // In BASIC mode the left tuber is a single red labelled sphere. Its position
                    // comes from the stored center or, failing that, from a temporarily restored
                    // spline that has at least one control point.
                    if (this.Mode == ProstheticModelAnalysisData.ModelAnalyseType.BASIC)
                    {
                        tuberLocation = toothPart.GetMeshData_Point("ModelAnalysis.Tuber_Left_Center", true);
                        if (tuberLocation == null)
                        {
                            var splineCurveTemp = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(toothPart, "ModelAnalysis.Tuber_Left");
                            if (splineCurveTemp != null)
                            {
                                splineCurveTemp.CurrentClickTargetObjectSingle = upperJaw;
                                splineCurveTemp.RecomputeRenderPoints();
                                if (splineCurveTemp.ControlPointCount > 0)
                                {
                                    tuberLocation = splineCurveTemp.Location;
                                }
                                splineCurveTemp.Dispose();
                            }
                        }

                        if (tuberLocation != null)
                        {
                            // The point is projected onto the upper jaw along the occlusal axis
                            // when it lies too far from the mesh, using the tolerance 0.01. A null
                            // projection keeps the unprojected point, so the sphere is placed
                            // either way.
                            tuberLocation = ProstheticModelAnalysisData.ProjectPointOnMeshIfTooFar(tuberLocation.Value, this.AxisOcclusal, upperJaw, 0.01) ?? tuberLocation.Value;
                            var sphere = scene.AddSphereMarker(tuberLocation.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorRed, true);
                            sphere.Lighting = this.m_SphereLighting;
                            sphere.Opacity = this.m_SphereMarkerPointOpacity;
                            sphere.FontSize = 0.05;
                            sphere.Text = ConfigBase.Translation["Left"];
                            this.m_Tuber_Left = sphere;
                        }
                    }
                    else
                    {
                        // In the other modes the left tuber is kept as the restored spline itself,
                        // styled like the other editable curves and attached to the upper jaw. The
                        // field can therefore hold either a sphere or a spline depending on the
                        // mode.
                        this.m_Tuber_Left = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(toothPart, "ModelAnalysis.Tuber_Left");
                        if (this.m_Tuber_Left != null && this.m_Tuber_Left is SplineCurveDrawingInterface)
                        {
                            SplineCurveDrawingInterface splineCurve = this.m_Tuber_Left as SplineCurveDrawingInterface;
                            splineCurve.ControlPointRadius = this.m_SplineControlPointRadius;
                            splineCurve.ControlPointRadiusNearMouse = this.m_SplineControlPointRadiusNearMouse;
                            splineCurve.ColorOfErrors = splineCurve.ColorOfLine = this.m_SplineColor;
                            splineCurve.ColorOfControlPoints = this.m_SplineControlPointColor;
                            splineCurve.LineThickness = this.m_SplineThickness;
                            splineCurve.CurrentClickTargetObjectSingle = upperJaw;
                            splineCurve.RecomputeRenderPoints();
                        }
                    }
                }

                // The right tuber follows the same two paths as the left one. Only the metadata
                // keys and the translated label differ.
                if (this.m_Tuber_Right == null)
                {
                    if (this.Mode == ProstheticModelAnalysisData.ModelAnalyseType.BASIC)
                    {
                        tuberLocation = toothPart.GetMeshData_Point("ModelAnalysis.Tuber_Right_Center", true);
                        if (tuberLocation == null)
                        {
                            var splineCurveTemp = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(toothPart, "ModelAnalysis.Tuber_Right");
                            if (splineCurveTemp != null)
                            {
                                splineCurveTemp.CurrentClickTargetObjectSingle = upperJaw;
                                splineCurveTemp.RecomputeRenderPoints();
                                if (splineCurveTemp.ControlPointCount > 0)
                                {
                                    tuberLocation = splineCurveTemp.Location;
                                }
                                splineCurveTemp.Dispose();
                            }
                        }
                        if (tuberLocation != null)
                        {
                            tuberLocation = ProstheticModelAnalysisData.ProjectPointOnMeshIfTooFar(tuberLocation.Value, this.AxisOcclusal, upperJaw, 0.01) ?? tuberLocation.Value;
                            var sphere = scene.AddSphereMarker(tuberLocation.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorRed, true);
                            sphere.Lighting = this.m_SphereLighting;
                            sphere.Opacity = this.m_SphereMarkerPointOpacity;
                            sphere.FontSize = 0.05;
                            sphere.Text = ConfigBase.Translation["Right"];
                            this.m_Tuber_Right = sphere;
                        }
                    }
                    else
                    {
                        this.m_Tuber_Right = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(toothPart, "ModelAnalysis.Tuber_Right");
                        if (this.m_Tuber_Right != null && this.m_Tuber_Right is SplineCurveDrawingInterface)
                        {
                            SplineCurveDrawingInterface splineCurve = this.m_Tuber_Right as SplineCurveDrawingInterface;
                            splineCurve.ControlPointRadius = this.m_SplineControlPointRadius;
                            splineCurve.ControlPointRadiusNearMouse = this.m_SplineControlPointRadiusNearMouse;
                            splineCurve.ColorOfErrors = splineCurve.ColorOfLine = this.m_SplineColor;
                            splineCurve.ColorOfControlPoints = this.m_SplineControlPointColor;
                            splineCurve.LineThickness = this.m_SplineThickness;
                            splineCurve.CurrentClickTargetObjectSingle = upperJaw;
                            splineCurve.RecomputeRenderPoints();
                        }
                    }
                }

                // The first-ruga, pterygomandibular-raphe and first-premolar landmarks are single
                // stored points shown as labelled spheres. Ruga and premolar spheres are green and
                // raphe spheres are red. A missing key leaves the field null.
                if (this.m_FirstRugaLateral_Left == null)
                {
                    var rugaCenterNullable = toothPart.GetMeshData_Point("ModelAnalysis.FirstRugaLateral_Left", true);
                    if (rugaCenterNullable != null)
                    {
                        var sphere = scene.AddSphereMarker(rugaCenterNullable.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorGreen, true);
                        sphere.Lighting = this.m_SphereLighting;
                        sphere.Opacity = this.m_SphereMarkerPointOpacity;
                        sphere.FontSize = 0.05;
                        sphere.Text = ConfigBase.Translation["Left"];
                        this.m_FirstRugaLateral_Left = sphere;
                    }
                }

                if (this.m_FirstRugaLateral_Right == null)
                {
                    var rugaCenterNullable = toothPart.GetMeshData_Point("ModelAnalysis.FirstRugaLateral_Right", true);
                    if (rugaCenterNullable != null)
                    {
                        var sphere = scene.AddSphereMarker(rugaCenterNullable.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorGreen, true);
                        sphere.Lighting = this.m_SphereLighting;
                        sphere.Opacity = this.m_SphereMarkerPointOpacity;
                        sphere.FontSize = 0.05;
                        sphere.Text = ConfigBase.Translation["Right"];
                        this.m_FirstRugaLateral_Right = sphere;
                    }
                }

                if (this.m_RaphePterygomandibularis_Left == null)
                {
                    var centerNullable = toothPart.GetMeshData_Point("ModelAnalysis.RaphePterygomandibularis_Left", true);
                    if (centerNullable != null)
                    {
                        var sphere = scene.AddSphereMarker(centerNullable.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorRed, true);
                        sphere.Lighting = this.m_SphereLighting;
                        sphere.Opacity = this.m_SphereMarkerPointOpacity;
                        sphere.FontSize = 0.05;
                        sphere.Text = ConfigBase.Translation["Left"];
                        this.m_RaphePterygomandibularis_Left = sphere;
                    }
                }

                if (this.m_RaphePterygomandibularis_Right == null)
                {
                    var centerNullable = toothPart.GetMeshData_Point("ModelAnalysis.RaphePterygomandibularis_Right", true);
                    if (centerNullable != null)
                    {
                        var sphere = scene.AddSphereMarker(centerNullable.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorRed, true);
                        sphere.Lighting = this.m_SphereLighting;
                        sphere.Opacity = this.m_SphereMarkerPointOpacity;
                        sphere.FontSize = 0.05;
                        sphere.Text = ConfigBase.Translation["Right"];
                        this.m_RaphePterygomandibularis_Right = sphere;
                    }
                }

                if (this.m_FirstPremolarPosition_LeftUpper == null)
                {
                    var positionCenterNullable = toothPart.GetMeshData_Point("ModelAnalysis.FirstPremolarPosition_LeftUpper", true);
                    if (positionCenterNullable != null)
                    {
                        var sphere = scene.AddSphereMarker(positionCenterNullable.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorGreen, true);
                        sphere.Lighting = this.m_SphereLighting;
                        sphere.Opacity = this.m_SphereMarkerPointOpacity;
                        sphere.FontSize = 0.05;
                        sphere.Text = ConfigBase.Translation["Left"];
                        this.m_FirstPremolarPosition_LeftUpper = sphere;
                    }
                }

                if (this.m_FirstPremolarPosition_RightUpper == null)
                {
                    var positionCenterNullable = toothPart.GetMeshData_Point("ModelAnalysis.FirstPremolarPosition_RightUpper", true);
                    if (positionCenterNullable != null)
                    {
                        var sphere = scene.AddSphereMarker(positionCenterNullable.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorGreen, true);
                        sphere.Lighting = this.m_SphereLighting;
                        sphere.Opacity = this.m_SphereMarkerPointOpacity;
                        sphere.FontSize = 0.05;
                        sphere.Text = ConfigBase.Translation["Right"];
                        this.m_FirstPremolarPosition_RightUpper = sphere;
                    }
                }

                if (this.m_FirstPremolarPosition_LeftLower == null)
                {
                    var positionCenterNullable = toothPart.GetMeshData_Point("ModelAnalysis.FirstPremolarPosition_LeftLower", true);
                    if (positionCenterNullable != null)
                    {
                        var sphere = scene.AddSphereMarker(positionCenterNullable.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorGreen, true);
                        sphere.Lighting = this.m_SphereLighting;
                        sphere.Opacity = this.m_SphereMarkerPointOpacity;
                        sphere.FontSize = 0.05;
                        sphere.Text = ConfigBase.Translation["Left"];
                        this.m_FirstPremolarPosition_LeftLower = sphere;
                    }
                }

                if (this.m_FirstPremolarPosition_RightLower == null)
                {
                    var positionCenterNullable = toothPart.GetMeshData_Point("ModelAnalysis.FirstPremolarPosition_RightLower", true);
                    if (positionCenterNullable != null)
                    {
                        var sphere = scene.AddSphereMarker(positionCenterNullable.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorGreen, true);
                        sphere.Lighting = this.m_SphereLighting;
                        sphere.Opacity = this.m_SphereMarkerPointOpacity;
                        sphere.FontSize = 0.05;
                        sphere.Text = ConfigBase.Translation["Right"];
                        this.m_FirstPremolarPosition_RightLower = sphere;
                    }
                }

                // A plane is rebuilt only when both its filled disk and its border are missing,
                // and only if both a center and a normal are stored. Its radius is the diagonal of
                // the box around all gingiva parts of the jaw times m_PlaneRadiusFactor. For
                // example, a diagonal of 80 and a factor of 0.5 give 40. The box starts empty and
                // grows by each gingiva's bounding box.
                if (this.m_RapheMedianPlaneUpperJaw == null && this.m_RapheMedianPlaneUpperJaw_Border == null)
                {
                    var centerNullable = toothPart.GetMeshData_Point("ModelAnalysis.RapheMedianPlaneUpperJaw.Center", true);
                    var directionNullable = toothPart.GetMeshData_Direction("ModelAnalysis.RapheMedianPlaneUpperJaw.Normal", true);

                    if (centerNullable != null && directionNullable != null)
                    {
                        var boundingBox = ABox3.EmptyBox;
                        foreach (var tooth in this.GetJaw().AllPartsOfType(ToothPartType.GINGIVA))
                        {
                            boundingBox.ExtendBy(tooth.BoundingBox);
                        }

                        double radius = boundingBox.DiagonalLength * m_PlaneRadiusFactor;
                        this.m_RapheMedianPlaneUpperJaw = scene.AddCylinderMarker(centerNullable.Value, radius, directionNullable.Value, 0, this.m_PlaneColor, false);
                        this.m_RapheMedianPlaneUpperJaw.Opacity = this.m_PlaneOpacity;
                        this.m_RapheMedianPlaneUpperJaw_Border = scene.AddCylinderMarker(centerNullable.Value, radius, directionNullable.Value, 0, this.m_PlaneColor, false);
                        this.m_RapheMedianPlaneUpperJaw_Border.LineThickness = this.m_PlaneBorderThickness;
                        this.m_RapheMedianPlaneUpperJaw_Border.DrawStyle3D = DrawStyle3D.Wireframe;
                    }
                }

                // The lower-jaw median plane uses the same construction as the upper one. The
                // radius is also taken from the gingiva parts returned by GetJaw().
                if (this.m_RapheMedianPlaneLowerJaw == null && this.m_RapheMedianPlaneLowerJaw_Border == null)
                {
                    var centerNullable = toothPart.GetMeshData_Point("ModelAnalysis.RapheMedianPlaneLowerJaw.Center", true);
                    var directionNullable = toothPart.GetMeshData_Direction("ModelAnalysis.RapheMedianPlaneLowerJaw.Normal", true);

                    if (centerNullable != null && directionNullable != null)
                    {
                        var boundingBox = ABox3.EmptyBox;
                        foreach (var tooth in this.GetJaw().AllPartsOfType(ToothPartType.GINGIVA))
                        {
                            boundingBox.ExtendBy(tooth.BoundingBox);
                        }

                        double radius = boundingBox.DiagonalLength * m_PlaneRadiusFactor;
                        this.m_RapheMedianPlaneLowerJaw = scene.AddCylinderMarker(centerNullable.Value, radius, directionNullable.Value, 0, this.m_PlaneColor, false);
                        this.m_RapheMedianPlaneLowerJaw.Opacity = this.m_PlaneOpacity;
                        this.m_RapheMedianPlaneLowerJaw_Border = scene.AddCylinderMarker(centerNullable.Value, radius, directionNullable.Value, 0, this.m_PlaneColor, false);
                        this.m_RapheMedianPlaneLowerJaw_Border.LineThickness = this.m_PlaneBorderThickness;
                        this.m_RapheMedianPlaneLowerJaw_Border.DrawStyle3D = DrawStyle3D.Wireframe;
                    }
                }

                // The labial-surface limit planes follow the same pattern: a translucent filled
                // disk plus a wireframe border, both with the plane color and a radius scaled from
                // the gingiva bounding box.
                if (this.m_LabialSurfacesLimitUpperJaw == null && this.m_LabialSurfacesLimitUpperJaw_Border == null)
                {
                    var centerNullable = toothPart.GetMeshData_Point("ModelAnalysis.LabialSurfacesLimitUpperJaw.Center", true);
                    var directionNullable = toothPart.GetMeshData_Direction("ModelAnalysis.LabialSurfacesLimitUpperJaw.Normal", true);

                    if (centerNullable != null && directionNullable != null)
                    {
                        var boundingBox = ABox3.EmptyBox;
                        foreach (var tooth in this.GetJaw().AllPartsOfType(ToothPartType.GINGIVA))
                        {
                            boundingBox.ExtendBy(tooth.BoundingBox);
                        }

                        double radius = boundingBox.DiagonalLength * m_PlaneRadiusFactor;
                        this.m_LabialSurfacesLimitUpperJaw = scene.AddCylinderMarker(centerNullable.Value, radius, directionNullable.Value, 0, this.m_PlaneColor, false);
                        this.m_LabialSurfacesLimitUpperJaw.Opacity = this.m_PlaneOpacity;
                        this.m_LabialSurfacesLimitUpperJaw_Border = scene.AddCylinderMarker(centerNullable.Value, radius, directionNullable.Value, 0, this.m_PlaneColor, false);
                        this.m_LabialSurfacesLimitUpperJaw_Border.LineThickness = this.m_PlaneBorderThickness;
                        this.m_LabialSurfacesLimitUpperJaw_Border.DrawStyle3D = DrawStyle3D.Wireframe;
                    }
                }

                if (this.m_LabialSurfacesLimitLowerJaw == null && this.m_LabialSurfacesLimitLowerJaw_Border == null)
                {
                    var centerNullable = toothPart.GetMeshData_Point("ModelAnalysis.LabialSurfacesLimitLowerJaw.Center", true);
                    var directionNullable = toothPart.GetMeshData_Direction("ModelAnalysis.LabialSurfacesLimitLowerJaw.Normal", true);

                    if (centerNullable != null && directionNullable != null)
                    {
                        var boundingBox = ABox3.EmptyBox;
                        foreach (var tooth in this.GetJaw().AllPartsOfType(ToothPartType.GINGIVA))
                        {
                            boundingBox.ExtendBy(tooth.BoundingBox);
                        }

                        double radius = boundingBox.DiagonalLength * m_PlaneRadiusFactor;
                        this.m_LabialSurfacesLimitLowerJaw = scene.AddCylinderMarker(centerNullable.Value, radius, directionNullable.Value, 0, this.m_PlaneColor, false);
                        this.m_LabialSurfacesLimitLowerJaw.Opacity = this.m_PlaneOpacity;
                        this.m_LabialSurfacesLimitLowerJaw_Border = scene.AddCylinderMarker(centerNullable.Value, radius, directionNullable.Value, 0, this.m_PlaneColor, false);
                        this.m_LabialSurfacesLimitLowerJaw_Border.LineThickness = this.m_PlaneBorderThickness;
                        this.m_LabialSurfacesLimitLowerJaw_Border.DrawStyle3D = DrawStyle3D.Wireframe;
                    }
                }

                // The relieved papillae area is an editable spline on the upper jaw. When no curve
                // was stored for this part, the field stays null and the next part is tried.
                if (this.m_RelievedPapillaeArea == null)
                {
                    this.m_RelievedPapillaeArea = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(toothPart, "ModelAnalysis.RelievedPapillaeArea");
                    if (this.m_RelievedPapillaeArea != null)
                    {
                        this.m_RelievedPapillaeArea.ControlPointRadius = this.m_SplineControlPointRadius;
                        this.m_RelievedPapillaeArea.ControlPointRadiusNearMouse = this.m_SplineControlPointRadiusNearMouse;
                        this.m_RelievedPapillaeArea.ColorOfErrors = this.m_RelievedPapillaeArea.ColorOfLine = this.m_SplineColor;
                        this.m_RelievedPapillaeArea.ColorOfControlPoints = this.m_SplineControlPointColor;
                        this.m_RelievedPapillaeArea.LineThickness = this.m_SplineThickness;
                        this.m_RelievedPapillaeArea.CurrentClickTargetObjectSingle = upperJaw;
                        this.m_RelievedPapillaeArea.RecomputeRenderPoints();
                    }
                }

                // The cheek fraenum spheres are green and labelled left and right, like the ruga
                // spheres.
                if (this.m_CheekFraenum_Left == null)
                {
                    var cheekFraenumCenterNullable = toothPart.GetMeshData_Point("ModelAnalysis.CheekFraenum_Left", true);
                    if (cheekFraenumCenterNullable != null)
                    {
                        var sphere = scene.AddSphereMarker(cheekFraenumCenterNullable.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorGreen, true);
                        sphere.Lighting = this.m_SphereLighting;
                        sphere.Opacity = this.m_SphereMarkerPointOpacity;
                        sphere.FontSize = 0.05;
                        sphere.Text = ConfigBase.Translation["Left"];
                        this.m_CheekFraenum_Left = sphere;
                    }
                }

                if (this.m_CheekFraenum_Right == null)
                {
                    var cheekFraenumCenterNullable = toothPart.GetMeshData_Point("ModelAnalysis.CheekFraenum_Right", true);
                    if (cheekFraenumCenterNullable != null)
                    {
                        var sphere = scene.AddSphereMarker(cheekFraenumCenterNullable.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorGreen, true);
                        sphere.Lighting = this.m_SphereLighting;
                        sphere.Opacity = this.m_SphereMarkerPointOpacity;
                        sphere.FontSize = 0.05;
                        sphere.Text = ConfigBase.Translation["Right"];
                        this.m_CheekFraenum_Right = sphere;
                    }
                }

                if (this.m_LingualFrenulum == null)
                {
                    var lingualFrenulumCenterNullable = toothPart.GetMeshData_Point("ModelAnalysis.LingualFrenulum", true);
                    if (lingualFrenulumCenterNullable != null)
                    {
                        // The lingual frenulum sphere is red in single-arch mode and green
                        // otherwise, and it carries no text label.
                        var color = (this.Mode == ProstheticModelAnalysisData.ModelAnalyseType.TOTAL_PROSTHESIS_SINGLE_ARCH) ? this.m_SphereMarkerColorRed : this.m_SphereMarkerColorGreen;
                        this.m_LingualFrenulum = scene.AddSphereMarker(lingualFrenulumCenterNullable.Value, this.m_SphereMarkerRadius, color, true);
                        this.m_LingualFrenulum.Lighting = this.m_SphereLighting;
                        this.m_LingualFrenulum.Opacity = this.m_SphereMarkerPointOpacity;
                    }
                }

                // The tuberculum alveolare mandibulae mirrors the tuber logic on the lower jaw.
                // BASIC mode gives a projected red sphere, and the other modes give the restored
                // editable spline.
                if (this.m_TuberculumAlveolareMandibulae_Left == null)
                {
                    if (this.Mode == ProstheticModelAnalysisData.ModelAnalyseType.BASIC)
                    {
                        tuberLocation = toothPart.GetMeshData_Point("ModelAnalysis.TuberculumAlveolareMandibulae_Left_Center", true);
                        if (tuberLocation == null)
                        {
                            var splineCurveTemp = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(toothPart, "ModelAnalysis.TuberculumAlveolareMandibulae_Left");
                            if (splineCurveTemp != null)
                            {
                                splineCurveTemp.CurrentClickTargetObjectSingle = lowerJaw;
                                splineCurveTemp.RecomputeRenderPoints();
                                if (splineCurveTemp.ControlPointCount > 0)
                                {
                                    tuberLocation = splineCurveTemp.Location;
                                }
                                splineCurveTemp.Dispose();
                            }
                        }

                        if (tuberLocation != null)
                        {
                            // The projection uses the control's occlusal axis with the lower jaw
                            // as the target mesh, keeping the original point when the projection
                            // returns null.
                            tuberLocation = ProstheticModelAnalysisData.ProjectPointOnMeshIfTooFar(tuberLocation.Value, this.AxisOcclusal, lowerJaw, 0.01) ?? tuberLocation.Value;
                            var sphere = scene.AddSphereMarker(tuberLocation.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorRed, true);
                            sphere.Lighting = this.m_SphereLighting;
                            sphere.Opacity = this.m_SphereMarkerPointOpacity;
                            sphere.FontSize = 0.05;
                            sphere.Text = ConfigBase.Translation["Left"];
                            this.m_TuberculumAlveolareMandibulae_Left = sphere;
                        }
                    }
                    else
                    {
                        this.m_TuberculumAlveolareMandibulae_Left = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(toothPart, "ModelAnalysis.TuberculumAlveolareMandibulae_Left");
                        if (this.m_TuberculumAlveolareMandibulae_Left != null)
                        {
                            SplineCurveDrawingInterface splineCurve = this.m_TuberculumAlveolareMandibulae_Left as SplineCurveDrawingInterface;
                            splineCurve.ControlPointRadius = this.m_SplineControlPointRadius;
                            splineCurve.ControlPointRadiusNearMouse = this.m_SplineControlPointRadiusNearMouse;
                            splineCurve.ColorOfErrors = splineCurve.ColorOfLine = this.m_SplineColor;
                            splineCurve.ColorOfControlPoints = this.m_SplineControlPointColor;
                            splineCurve.LineThickness = this.m_SplineThickness;
                            splineCurve.CurrentClickTargetObjectSingle = lowerJaw;
                            splineCurve.RecomputeRenderPoints();
                        }
                    }
                }

                if (this.m_TuberculumAlveolareMandibulae_Right == null)
                {
                    if (this.Mode == ProstheticModelAnalysisData.ModelAnalyseType.BASIC)
                    {
                        tuberLocation = toothPart.GetMeshData_Point("ModelAnalysis.TuberculumAlveolareMandibulae_Right_Center", true);
                        if (tuberLocation == null)
                        {
                            var splineCurveTemp = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(toothPart, "ModelAnalysis.TuberculumAlveolareMandibulae_Right");
                            if (splineCurveTemp != null)
                            {
                                splineCurveTemp.CurrentClickTargetObjectSingle = lowerJaw;
                                splineCurveTemp.RecomputeRenderPoints();
                                if (splineCurveTemp.ControlPointCount > 0)
                                {
                                    tuberLocation = splineCurveTemp.Location;
                                }
                                splineCurveTemp.Dispose();
                            }
                        }
                        if (tuberLocation != null)
                        {
                            tuberLocation = ProstheticModelAnalysisData.ProjectPointOnMeshIfTooFar(tuberLocation.Value, this.AxisOcclusal, lowerJaw, 0.01) ?? tuberLocation.Value;
                            var sphere = scene.AddSphereMarker(tuberLocation.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorRed, true);
                            sphere.Lighting = this.m_SphereLighting;
                            sphere.Opacity = this.m_SphereMarkerPointOpacity;
                            sphere.FontSize = 0.05;
                            sphere.Text = ConfigBase.Translation["Right"];
                            this.m_TuberculumAlveolareMandibulae_Right = sphere;
                        }
                    }
                    else
                    {
                        this.m_TuberculumAlveolareMandibulae_Right = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(toothPart, "ModelAnalysis.TuberculumAlveolareMandibulae_Right");
                        if (this.m_TuberculumAlveolareMandibulae_Right != null)
                        {
                            SplineCurveDrawingInterface splineCurve = this.m_TuberculumAlveolareMandibulae_Right as SplineCurveDrawingInterface;
                            splineCurve.ControlPointRadius = this.m_SplineControlPointRadius;
                            splineCurve.ControlPointRadiusNearMouse = this.m_SplineControlPointRadiusNearMouse;
                            splineCurve.ColorOfErrors = splineCurve.ColorOfLine = this.m_SplineColor;
                            splineCurve.ColorOfControlPoints = this.m_SplineControlPointColor;
                            splineCurve.LineThickness = this.m_SplineThickness;
                            splineCurve.CurrentClickTargetObjectSingle = lowerJaw;
                            splineCurve.RecomputeRenderPoints();
                        }
                    }
                }

                // When occlusal projection of the alveolar ridge line is enabled in the
                // configuration, render points are no longer projected onto the click target. They
                // are instead projected onto the lower jaw along the negative of its occlusal
                // axis. RecomputeRenderPoints runs after either setting so that the curve reflects
                // it.
                if (this.m_AlveolarRidgeLine_Lower == null)
                {
                    this.m_AlveolarRidgeLine_Lower = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(toothPart, "ModelAnalysis.AlveolarRidgeLine_Lower");
                    if (this.m_AlveolarRidgeLine_Lower != null)
                    {
                        this.m_AlveolarRidgeLine_Lower.ControlPointRadius = this.m_SplineControlPointRadius;
                        this.m_AlveolarRidgeLine_Lower.ControlPointRadiusNearMouse = this.m_SplineControlPointRadiusNearMouse;
                        this.m_AlveolarRidgeLine_Lower.ColorOfErrors = this.m_AlveolarRidgeLine_Lower.ColorOfLine = this.m_SplineColor;
                        this.m_AlveolarRidgeLine_Lower.ColorOfControlPoints = this.m_SplineControlPointColor;
                        this.m_AlveolarRidgeLine_Lower.LineThickness = this.m_SplineThickness;
                        this.m_AlveolarRidgeLine_Lower.CurrentClickTargetObjectSingle = lowerJaw;
                        if (DentalData.Config.ApplicationSettings.TotalProsthesisEnableOcclusalProjectionOfAlveolarRidgeLine)
                        {
                            this.m_AlveolarRidgeLine_Lower.CurrentClickTargetObjectDoNotProjectRenderPoints = true;
                            this.m_AlveolarRidgeLine_Lower.SetDirectionalProjectionToMeshSplineEvaluator(lowerJaw, -lowerJaw.AxisOcclusal);
                        }
                        else
                        {
                            this.m_AlveolarRidgeLine_Lower.CurrentClickTargetObjectDoNotProjectRenderPoints = false;
                        }
                        this.m_AlveolarRidgeLine_Lower.RecomputeRenderPoints();
                    }
                }

                // The frontal ridge line center is shown as a sphere in the plane color rather
                // than one of the marker colors.
                if (this.m_FrontalRidgeLineCenter == null)
                {
                    var frontalRidgeLineCenterPoint = toothPart.GetMeshData_Point("ModelAnalysis.FrontalRidgeLineCenter", true);
                    if (frontalRidgeLineCenterPoint != null)
                    {
                        this.m_FrontalRidgeLineCenter = scene.AddSphereMarker(frontalRidgeLineCenterPoint.Value, this.m_SphereMarkerRadius, this.m_PlaneColor, true);
                        this.m_FrontalRidgeLineCenter.Lighting = this.m_SphereLighting;
                        this.m_FrontalRidgeLineCenter.Opacity = this.m_SphereMarkerPointOpacity;
                    }
                }

                // The upper alveolar ridge line uses the same optional directional projection as
                // the lower one, along the negative occlusal axis of the upper jaw.
                if (this.m_AlveolarRidgeLine_Upper == null)
                {
                    this.m_AlveolarRidgeLine_Upper = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(toothPart, "ModelAnalysis.AlveolarRidgeLine_Upper");
                    if (this.m_AlveolarRidgeLine_Upper != null)
                    {
                        this.m_AlveolarRidgeLine_Upper.ControlPointRadius = this.m_SplineControlPointRadius;
                        this.m_AlveolarRidgeLine_Upper.ControlPointRadiusNearMouse = this.m_SplineControlPointRadiusNearMouse;
                        this.m_AlveolarRidgeLine_Upper.ColorOfErrors = this.m_AlveolarRidgeLine_Upper.ColorOfLine = this.m_SplineColor;
                        this.m_AlveolarRidgeLine_Upper.ColorOfControlPoints = this.m_SplineControlPointColor;
                        this.m_AlveolarRidgeLine_Upper.LineThickness = this.m_SplineThickness;
                        this.m_AlveolarRidgeLine_Upper.CurrentClickTargetObjectSingle = upperJaw;
                        if (DentalData.Config.ApplicationSettings.TotalProsthesisEnableOcclusalProjectionOfAlveolarRidgeLine)
                        {
                            this.m_AlveolarRidgeLine_Upper.CurrentClickTargetObjectDoNotProjectRenderPoints = true;
                            this.m_AlveolarRidgeLine_Upper.SetDirectionalProjectionToMeshSplineEvaluator(upperJaw, -upperJaw.AxisOcclusal);
                        }
                        else
                        {
                            this.m_AlveolarRidgeLine_Upper.CurrentClickTargetObjectDoNotProjectRenderPoints = false;
                        }
                        this.m_AlveolarRidgeLine_Upper.RecomputeRenderPoints();
                    }
                }

                // The four molar points are blue, unlabelled spheres read from stored points.
                if (this.m_MolarPoint_UpperLeft == null)
                {
                    var molarCenterPoint = toothPart.GetMeshData_Point("ModelAnalysis.MolarPoint_UpperLeft", true);
                    if (molarCenterPoint != null)
                    {
                        this.m_MolarPoint_UpperLeft = scene.AddSphereMarker(molarCenterPoint.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorBlue, true);
                        this.m_MolarPoint_UpperLeft.Lighting = this.m_SphereLighting;
                        this.m_MolarPoint_UpperLeft.Opacity = this.m_SphereMarkerPointOpacity;
                    }
                }

                if (this.m_MolarPoint_UpperRight == null)
                {
                    var molarCenterPoint = toothPart.GetMeshData_Point("ModelAnalysis.MolarPoint_UpperRight", true);
                    if (molarCenterPoint != null)
                    {
                        this.m_MolarPoint_UpperRight = scene.AddSphereMarker(molarCenterPoint.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorBlue, true);
                        this.m_MolarPoint_UpperRight.Lighting = this.m_SphereLighting;
                        this.m_MolarPoint_UpperRight.Opacity = this.m_SphereMarkerPointOpacity;
                    }
                }

                if (this.m_MolarPoint_LowerLeft == null)
                {
                    var molarCenterPoint = toothPart.GetMeshData_Point("ModelAnalysis.MolarPoint_LowerLeft", true);
                    if (molarCenterPoint != null)
                    {
                        this.m_MolarPoint_LowerLeft = scene.AddSphereMarker(molarCenterPoint.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorBlue, true);
                        this.m_MolarPoint_LowerLeft.Lighting = this.m_SphereLighting;
                        this.m_MolarPoint_LowerLeft.Opacity = this.m_SphereMarkerPointOpacity;
                    }
                }

                if (this.m_MolarPoint_LowerRight == null)
                {
                    var molarCenterPoint = toothPart.GetMeshData_Point("ModelAnalysis.MolarPoint_LowerRight", true);
                    if (molarCenterPoint != null)
                    {
                        this.m_MolarPoint_LowerRight = scene.AddSphereMarker(molarCenterPoint.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorBlue, true);
                        this.m_MolarPoint_LowerRight.Lighting = this.m_SphereLighting;
                        this.m_MolarPoint_LowerRight.Opacity = this.m_SphereMarkerPointOpacity;
                    }
                }

                // Once both lower molar points, the lower jaw, the lower ridge line, the median
                // plane for the current mode and the occlusal plane all exist, the molar points
                // are adjusted. Unlike the creation blocks, this runs on every loop pass where the
                // prerequisites hold. The helper-line list is created once and handed over on each
                // pass.
                if (this.m_MolarPoint_LowerLeft != null && this.m_MolarPoint_LowerRight != null && this.LowerJaw != null && this.m_AlveolarRidgeLine_Lower != null && this.RapheMedianPlaneLowerJawToUseInCurrentMode != null && this.m_OcclusalPlane != null)
                {
                    if (this.m_MolarPoint_Helperlines == null)
                    {
                        this.m_MolarPoint_Helperlines = new List<ViewerObject>();
                    }

                    // The locations are copied into locals, passed by reference together with the
                    // plane's axis direction and location and the occlusal plane location, and
                    // written back, so the sphere markers end at the adjusted positions.
                    Vec3 leftMolarPoint = this.m_MolarPoint_LowerLeft.Location, rightMolarPoint = this.m_MolarPoint_LowerRight.Location;

                    ProstheticModelAnalysisProcessor.UpdateMolarPoints(
                        this.m_MolarPoint_Helperlines,
                        ref leftMolarPoint,
                        ref rightMolarPoint,
                        this.LowerJaw,
                        this.m_AlveolarRidgeLine_Lower,
                        (this.RapheMedianPlaneLowerJawToUseInCurrentMode as CylinderObject).AxisDirection,
                        this.RapheMedianPlaneLowerJawToUseInCurrentMode.Location,
                        this.m_OcclusalPlane.Location);

                    this.m_MolarPoint_LowerLeft.Location = leftMolarPoint;
                    this.m_MolarPoint_LowerRight.Location = rightMolarPoint;
                }

                if (this.m_StopLine_Left == null)
                {
                    var stopLineCenterPoint = toothPart.GetMeshData_Point("ModelAnalysis.StopLine_Left", true);
                    if (stopLineCenterPoint != null)
                    {
                        this.m_StopLine_Left = scene.AddSphereMarker(stopLineCenterPoint.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorBlue, true);
                        this.m_StopLine_Left.Lighting = this.m_SphereLighting;
                        this.m_StopLine_Left.Opacity = this.m_SphereMarkerPointOpacity;
                    }
                }

                if (this.m_StopLine_Right == null)
                {
                    var stopLineCenterPoint = toothPart.GetMeshData_Point("ModelAnalysis.StopLine_Right", true);
                    if (stopLineCenterPoint != null)
                    {
                        this.m_StopLine_Right = scene.AddSphereMarker(stopLineCenterPoint.Value, this.m_SphereMarkerRadius, this.m_SphereMarkerColorBlue, true);
                        this.m_StopLine_Right.Lighting = this.m_SphereLighting;
                        this.m_StopLine_Right.Opacity = this.m_SphereMarkerPointOpacity;
                    }
                }

                // The stop-line update also needs the molar points and reads their locations after
                // the molar update above. Moving this block before the molar block would feed it
                // unadjusted molar positions.
                if (this.m_StopLine_Left != null && this.m_StopLine_Right != null && this.LowerJaw != null && this.m_AlveolarRidgeLine_Lower != null && this.RapheMedianPlaneLowerJawToUseInCurrentMode != null && this.m_OcclusalPlane != null && this.m_MolarPoint_LowerLeft != null && this.m_MolarPoint_LowerRight != null)
                {
                    Vec3 leftStopLine = this.m_StopLine_Left.Location, rightStopLine = this.m_StopLine_Right.Location;
                    if (this.m_StopLine_Helperlines == null)
                    {
                        this.m_StopLine_Helperlines = new List<ViewerObject>();
                    }

                    ProstheticModelAnalysisProcessor.UpdateStopLines(
                        this.m_StopLine_Helperlines,
                        ref leftStopLine,
                        ref rightStopLine,
                        this.LowerJaw,
                        this.m_AlveolarRidgeLine_Lower,
                        (this.RapheMedianPlaneLowerJawToUseInCurrentMode as CylinderObject).AxisDirection,
                        this.RapheMedianPlaneLowerJawToUseInCurrentMode.Location,
                        this.m_OcclusalPlane.Location,
                        this.m_MolarPoint_LowerLeft.Location,
                        this.m_MolarPoint_LowerRight.Location);

                    this.m_StopLine_Left.Location = leftStopLine;
                    this.m_StopLine_Right.Location = rightStopLine;
                }

                // upper left (auto detect)
                if (this.m_BasicStaticUpper_Left == null)
                {
                    // Each auto-detect call runs only while its field is still null, so a value
                    // restored earlier in this pass or by an earlier part is not replaced. The
                    // upper calls come first, then the lower ones.
                    this.AutoDetectBasicStatic_UpperLeft();
                }

                // upper right (auto detect)
                if (this.m_BasicStaticUpper_Right == null)
                {
                    this.AutoDetectBasicStatic_UpperRight();
                }

                // upper left (auto detect)
                if (this.m_OuterCorrectionUpper_Left == null)
                {
                    this.AutoDetectOuterCorrection_UpperLeft();
                }

                // upper right (auto detect)
                if (this.m_OuterCorrectionUpper_Right == null)
                {
                    this.AutoDetectOuterCorrection_UpperRight();
                }

                // upper left (auto detect)
                if (this.m_InnerCorrectionUpper_Left == null)
                {
                    this.AutoDetectInnerCorrection_UpperLeft();
                }

                // upper right (auto detect)
                if (this.m_InnerCorrectionUpper_Right == null)
                {
                    this.AutoDetectInnerCorrection_UpperRight();
                }

                // lower left (auto detect)
                if (this.m_BasicStaticLower_Left == null)
                {
                    this.AutoDetectBasicStatic_LowerLeft();
                }

                // lower right (auto detect)
                if (this.m_BasicStaticLower_Right == null)
                {
                    this.AutoDetectBasicStatic_LowerRight();
                }

                // lower left (auto detect)
                if (this.m_OuterCorrectionLower_Left == null)
                {
                    this.AutoDetectOuterCorrection_LowerLeft();
                }

                // lower right (auto detect)
                if (this.m_OuterCorrectionLower_Right == null)
                {
                    this.AutoDetectOuterCorrection_LowerRight();
                }

                // lower left (auto detect)
                if (this.m_InnerCorrectionLower_Left == null)
                {
                    this.AutoDetectInnerCorrection_LowerLeft();
                }

                // lower right (auto detect)
                if (this.m_InnerCorrectionLower_Right == null)
                {
                    this.AutoDetectInnerCorrection_LowerRight();
                }

                // A final setup plane is rebuilt from a stored normal and its distance to the
                // origin, and only when both values exist. IsValid stays false for a plane that
                // was never set, so later parts can still supply it.
                if (!this.m_FinalSetupLineLower_Left_Plane.IsValid)
                {
                    var planeNormal = toothPart.GetMeshData_Direction("ModelAnalysis.FinalSetupLineLower_Left_Normal", true);
                    var planeDistToOrigin = toothPart.GetMeshData_Double("ModelAnalysis.FinalSetupLineLower_Left_DistanceToOrigin");
                    if (planeNormal != null && planeDistToOrigin != null)
                    {
                        this.m_FinalSetupLineLower_Left_Plane = new CPlane(planeNormal.Value, planeDistToOrigin.Value);
                    }
                }

                if (!this.m_FinalSetupLineLower_Right_Plane.IsValid)
                {
                    var planeNormal = toothPart.GetMeshData_Direction("ModelAnalysis.FinalSetupLineLower_Right_Normal", true);
                    var planeDistToOrigin = toothPart.GetMeshData_Double("ModelAnalysis.FinalSetupLineLower_Right_DistanceToOrigin");
                    if (planeNormal != null && planeDistToOrigin != null)
                    {
                        this.m_FinalSetupLineLower_Right_Plane = new CPlane(planeNormal.Value, planeDistToOrigin.Value);
                    }
                }

                if (!this.m_FinalSetupLineUpper_Left_Plane.IsValid)
                {
                    var planeNormal = toothPart.GetMeshData_Direction("ModelAnalysis.FinalSetupLineUpper_Left_Normal", true);
                    var planeDistToOrigin = toothPart.GetMeshData_Double("ModelAnalysis.FinalSetupLineUpper_Left_DistanceToOrigin");
                    if (planeNormal != null && planeDistToOrigin != null)
                    {
                        this.m_FinalSetupLineUpper_Left_Plane = new CPlane(planeNormal.Value, planeDistToOrigin.Value);
                    }
                }

                if (!this.m_FinalSetupLineUpper_Right_Plane.IsValid)
                {
                    var planeNormal = toothPart.GetMeshData_Direction("ModelAnalysis.FinalSetupLineUpper_Right_Normal", true);
                    var planeDistToOrigin = toothPart.GetMeshData_Double("ModelAnalysis.FinalSetupLineUpper_Right_DistanceToOrigin");
                    if (planeNormal != null && planeDistToOrigin != null)
                    {
                        this.m_FinalSetupLineUpper_Right_Plane = new CPlane(planeNormal.Value, planeDistToOrigin.Value);
                    }
                }

                // In toolbox mode the common correction areas are recomputed as soon as any one of
                // the eight inner or outer correction planes is still invalid.
                if (this.Mode == ProstheticModelAnalysisData.ModelAnalyseType.TOTAL_PROSTHESIS_TOOLBOX)
                {
                    if (!this.m_CommonOuterCorrectionLower_Left_Plane.IsValid ||
                        !this.m_CommonOuterCorrectionLower_Right_Plane.IsValid ||
                        !this.m_CommonOuterCorrectionUpper_Left_Plane.IsValid ||
                        !this.m_CommonOuterCorrectionUpper_Right_Plane.IsValid ||
                        !this.m_CommonInnerCorrectionLower_Left_Plane.IsValid ||
                        !this.m_CommonInnerCorrectionLower_Right_Plane.IsValid ||
                        !this.m_CommonInnerCorrectionUpper_Left_Plane.IsValid ||
                        !this.m_CommonInnerCorrectionUpper_Right_Plane.IsValid)
                    {
                        this.AutoDetectCommonCorrectionAreas();
                    }
                }
            }

            // BASIC mode swaps in basic pictures, preview names and descriptions for the papilla,
            // tuber, tuberculum and lower premolar tabs. The preview names are changed along with
            // the pictures, so each tab refers to its basic variant.
            if (Mode == ProstheticModelAnalysisData.ModelAnalyseType.BASIC)
            {
                this.m_AnalysisStepPerTab[this.tabPapillaIncisiva].UpdateImageName("ProstheticModelAnalysis_PapillaIncisiva_Basic");
                this.ProstheticModelAnalysis_PapillaIncisiva_Preview.Name = "ProstheticModelAnalysis_PapillaIncisiva_Basic_Preview";
                this.tabPapillaIncisivaDescription.Content = ConfigBase.Translation["ProstheticModelAnalysis.tabPapillaIncisiva.Description.Basic"];
                this.m_AnalysisStepPerTab[this.tabTuber].UpdateImageName("ProstheticModelAnalysis_Tuber_Basic");
                this.ProstheticModelAnalysis_Tuber_Preview.Name = "ProstheticModelAnalysis_Tuber_Basic_Preview";
                this.tabTuberDescription.Content = ConfigBase.Translation["ProstheticModelAnalysis.tabTuber.Description.Basic"];
                this.m_AnalysisStepPerTab[this.tabTuberculumAlveolareMandibulae].UpdateImageName("ProstheticModelAnalysis_TuberculumAlveolareMandibulae_Basic");
                this.ProstheticModelAnalysis_TuberculumAlveolareMandibulae_Preview.Name = "ProstheticModelAnalysis_TuberculumAlveolareMandibulae_Basic_Preview";
                this.tabTuberculumAlveolareMandibulaeDescription.Content = ConfigBase.Translation["ProstheticModelAnalysis.tabTuberculumAlveolareMandibulae.Description.Basic"];
                this.m_AnalysisStepPerTab[this.tabFirstPremolarPosition_Lower].UpdateImageName("ProstheticModelAnalysis_FirstPremolarPosition_Lower_Basic");
                this.ProstheticModelAnalysis_FirstPremolarPosition_Lower_Preview.Name = "ProstheticModelAnalysis_FirstPremolarPosition_Lower_Basic_Preview";
            }

            // The single-arch variants pick lower or upper pictures from the processor's jaw
            // indication. An unknown value (null) counts as upper, through the false default.
            // Several tabs also get new names, tooltips and descriptions.
            if (Mode == ProstheticModelAnalysisData.ModelAnalyseType.TOTAL_PROSTHESIS_SINGLE_ARCH)
            {
                var isLower = Processor.ApplicapleTeethAreLowerOrUpper ?? false;
                m_AnalysisStepPerTab[this.tabOcclusalPlane].UpdateImageName(isLower ? "ProstheticModelAnalysis_OcclusalPlaneSingleArchLower" : "ProstheticModelAnalysis_OcclusalPlaneSingleArchUpper");
                ProstheticModelAnalysis_OcclusalPlane_Preview.Name = isLower ? "ProstheticModelAnalysis_OcclusalPlaneSingleArchLower_Preview" : "ProstheticModelAnalysis_OcclusalPlaneSingleArchUpper_Preview";
                this.m_AnalysisStepPerTab[this.tabFirstPremolarPosition_Lower].UpdateImageName("ProstheticModelAnalysis_FirstPremolarPosition_Lower_SingleArch");
                ProstheticModelAnalysis_FirstPremolarPosition_Lower_Preview.Name = "ProstheticModelAnalysis_FirstPremolarPosition_Lower_SingleArch_Preview";
                this.m_AnalysisStepPerTab[this.tabFirstPremolarPosition_Upper].UpdateImageName("ProstheticModelAnalysis_FirstPremolarPosition_Upper_SingleArch");
                ProstheticModelAnalysis_FirstPremolarPosition_Upper_Preview.Name = "ProstheticModelAnalysis_FirstPremolarPosition_Upper_SingleArch_Preview";
                this.m_AnalysisStepPerTab[this.tabPapillaIncisiva].UpdateImageName("ProstheticModelAnalysis_PapillaIncisiva_SingleArch");
                this.m_AnalysisStepPerTab[this.tabPapillaIncisiva].UpdateName("ProstheticModelAnalysis.tabPapillaIncisiva.SingleArch");
                ProstheticModelAnalysis_PapillaIncisiva_Preview.Name = "ProstheticModelAnalysis_PapillaIncisiva_SingleArch_Preview";
                ProstheticModelAnalysis_PapillaIncisiva_Preview.ToolTip = ConfigBase.Translation["ProstheticModelAnalysis.tabPapillaIncisiva.Description.SingleArch"];
                this.tabPapillaIncisivaDescription.Content = ConfigBase.Translation["ProstheticModelAnalysis.tabPapillaIncisiva.Description.SingleArch"];
                this.m_AnalysisStepPerTab[this.tabLingualFrenulum].UpdateImageName("ProstheticModelAnalysis_LingualFrenulum_SingleArch");
                this.m_AnalysisStepPerTab[this.tabLingualFrenulum].UpdateName("ProstheticModelAnalysis.tabLingualFrenulum.SingleArch");
                ProstheticModelAnalysis_LingualFrenulum_Preview.Name = "ProstheticModelAnalysis_LingualFrenulum_SingleArch_Preview";
                ProstheticModelAnalysis_LingualFrenulum_Preview.ToolTip = ConfigBase.Translation["ProstheticModelAnalysis.tabLingualFrenulum.SingleArch"];
                this.tabLingualFrenulumDescription.Content = ConfigBase.Translation["ProstheticModelAnalysis.tabLingualFrenulum.Description.SingleArch"];
                m_AnalysisStepPerTab[this.tabMolarPointsSingleArch].UpdateImageName(isLower ? "ProstheticModelAnalysis_MolarPointsSingleArchLower" : "ProstheticModelAnalysis_MolarPointsSingleArchUpper");
                ProstheticModelAnalysis_MolarPointsSingleArch_Preview.Name = isLower ? "ProstheticModelAnalysis_MolarPointsSingleArchLower_Preview" : "ProstheticModelAnalysis_MolarPointsSingleArchUpper_Preview";
                this.tabMolarPointsSingleArchDescription.Content = isLower ? ConfigBase.Translation["ProstheticModelAnalysis.tabMolarPointsSingleArch_Lower.Description"] : ConfigBase.Translation["ProstheticModelAnalysis.tabMolarPointsSingleArch_Upper.Description"];
                this.m_AnalysisStepPerTab[this.tabRapheMedianPlaneLowerJaw].UpdateImageName("ProstheticModelAnalysis_RapheMedianPlaneLowerJaw_SingleArch");
                ProstheticModelAnalysis_RapheMedianPlaneLowerJaw_Preview.Name = "ProstheticModelAnalysis_RapheMedianPlaneLowerJaw_SingleArch_Preview";
                this.m_AnalysisStepPerTab[this.tabRapheMedianPlaneUpperJaw].UpdateImageName("ProstheticModelAnalysis_RapheMedianPlaneUpperJaw_SingleArch");
                ProstheticModelAnalysis_RapheMedianPlaneUpperJaw_Preview.Name = "ProstheticModelAnalysis_RapheMedianPlaneUpperJaw_SingleArch_Preview";
            }

            // Detaching before attaching keeps a single render-effect subscription per jaw. A
            // missing jaw is skipped.
            if (this.LowerJaw != null)
            {
                this.LowerJaw.OnRenderEffectChanged -= this.OnRenderEffectChanged;
                this.LowerJaw.OnRenderEffectChanged += this.OnRenderEffectChanged;
            }
            if (this.UpperJaw != null)
            {
                this.UpperJaw.OnRenderEffectChanged -= this.OnRenderEffectChanged;
                this.UpperJaw.OnRenderEffectChanged += this.OnRenderEffectChanged;
            }

            // The tabs of the current mode come first, in their configured order. The combo box
            // lists only their analysis steps. Its Items collection is cleared first, because WPF
            // rejects an ItemsSource while Items still holds entries.
            var workingList = new List<TabItem>();

            foreach (TabItem tab in this.m_TabsPerMode[this.Mode])
            {
                workingList.Add(tab);
            }

            comboBox.Items.Clear();
            comboBox.ItemsSource = workingList.Select(x => this.m_AnalysisStepPerTab[x]).ToList();

            // All other tabs already in the tab control are appended after the mode tabs, and the
            // control is rebuilt in that order. For example, mode tabs [A, C] and existing tabs
            // [A, B, C] give the combo steps for A and C and the tab order A, C, B.
            foreach (var obj in tabControl.Items)
            {
                if (!workingList.Contains<object>(obj))
                {
                    workingList.Add(obj as TabItem);
                }
            }

            tabControl.Items.Clear();

            foreach (TabItem tab in workingList)
            {
                tabControl.Items.Add(tab);
            }

            // Button states are refreshed before the first tab is selected, and index 0 is the
            // first tab of the current mode.
            this.UpdateButtonState();
            tabControl.SelectedIndex = 0;

            // In auto-run mode the walk is queued on the dispatcher at input priority, so it runs
            // after this method returns. It clicks Next while the button stays enabled and pumps
            // render events between clicks so each step can redraw.
            if (DentalData.Config.ApplicationSettings.AutoRun)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    while (this.nextButton.IsEnabled)
                    {
                        this.nextButton_Click(this, null);
                        VisualTreeConfigurator.DoWPFRedrawEvents(System.Windows.Threading.DispatcherPriority.Render, true);
                    }

                    this.UpdateButtonState();
                    VisualTreeConfigurator.DoWPFRedrawEvents(System.Windows.Threading.DispatcherPriority.Render, true);
                    // If the analysis can be accepted, the visual tree is climbed until the
                    // matching host is found: a wizard host when inside a wizard, otherwise a
                    // dialog host. Its Next or OK button is then clicked, and the search stops at
                    // the first match. If no host is found, nothing is clicked.
                    if (this.AcceptEnabled)
                    {
                        var p = (DependencyObject)this;
                        while ((p = VisualTreeHelper.GetParent(p)) != null)
                        {
                            if (this.IsInsideWizard)
                            {
                                var ch = p as ControlHostWizard;
                                if (ch != null)
                                {
                                    ch.NextButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, ch.NextButton));
                                    return;
                                }
                            }
                            else
                            {
                                var ch = p as ControlHostDialog;
                                if (ch != null)
                                {
                                    ch.buttonOK.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, ch.buttonOK));
                                    return;
                                }
                            }
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Input);
            }

            // Transparency and visibility are updated synchronously at the end, after all markers
            // and splines exist and before any queued auto-run step.
            this.UpdateTransparencyAndVisibilityFlag();
        }
    }
}
