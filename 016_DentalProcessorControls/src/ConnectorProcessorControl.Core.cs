/*
 * Connects a ConnectorProcessor to the WPF viewer so the user can inspect and edit bridge
 * connectors. Hotkeys step through the connector views, and each undo or redo triggers a full
 * refresh: sliders, icons, edit overlays, render materials and the active connector are rebuilt
 * from the processor's ApplicableConnectors. The members share m_processor, m_isPrepared and
 * _connectorViews. UpdateEditInterfaces and UpdateRenderMaterial return early until a processor is
 * set, m_isPrepared is true and a scene exists, so they only act once the control has been
 * prepared. Static helpers compute bridge lengths and draw them as colored splines with text
 * labels.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.MathUtils;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ConnectorProcessorControl.xaml
    /// </summary>
    public partial class ConnectorProcessorControl : IProcessorControl, IHotkeyHandler
    {
        /// <summary>
        /// Signature for notifications that carry the connector whose tooth-to-tooth state changed.
        /// </summary>
        public delegate void ConnectorPartChangedHandler(ConnectorPart param0);

        /// <summary>
        /// Starts with an empty handler, so the event can be raised directly without a null check.
        /// </summary>
        public event ConnectorPartChangedHandler OnToothToToothChanged = (param0 => { });

        private List<ViewerObject> BridgeLenghtViewerObjects = new List<ViewerObject>();
        private List<SplineCurveDrawingInterface> BridgeLengthSplineObjects = new List<SplineCurveDrawingInterface>();
        private Dictionary<ToothPart, ConstructionParamCollection> m_faultyconnectors = new Dictionary<ToothPart, ConstructionParamCollection>();
        /// <summary>
        /// Read once when the control is created, so later changes to the application setting do
        /// not reach an existing instance.
        /// </summary>
        private bool BridgeConnectorAllowToothToToothShowPrototypeWarning = Config.ApplicationSettings.BridgeConnectorAllowToothToToothShowPrototypeWarning;

        private bool m_isPrepared = false;
        private bool m_enforceConstraints;
        private bool m_closing;
        private bool m_appliedchanges;
        private bool m_allteethintersectgingiva;
        private bool _disableConstraints;
        private readonly Dictionary<CheckBox, bool?> m_previousCheckboxValues = new Dictionary<CheckBox, bool?>();
        private readonly Dictionary<ValueSlider, double?> m_previousSliderValues = new Dictionary<ValueSlider, double?>();
        private KeyValuePair<CircularProfileCurve?, KeyValuePair<bool?, bool?>> m_previousShapeValues;

        /// <summary>
        /// This should never be called from a different thread than the MainWindow thread.
        /// Expensive calculations should be Task'ed instead or via updatingMultithreaded with UI changes through BeginInvoke etc.
        /// </summary>
        [NonSerialized]
        private ConnectorProcessor m_processor;
        private bool updatingMultithreaded;
        private Task _applyConnectorShapeLastTask;
        private int m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber;
        private BackupUpcomingChangesSynchronizer m_backupUpcomingChangesSynchronizer;
        private DispatcherTimer m_AutoApplyDispatcherTimer;
        private bool? m_AutoApplyDispatcherTimerToDo = null;
        private BackgroundHourGlassHolder m_AutoApplyDispatcherTimerToDoBackgroundHourGlassHolder;
        private bool? AdaptToGingivaPossibleCachePossiblyInitialized = null;
        private List<ConnectorProcessor.BridgeWithLength> m_bridgeswithlengths = new List<ConnectorProcessor.BridgeWithLength>();
        private bool _sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParamsPending;

        private int _UpdateSlidersFromConnectorsIsRunning;
        /// <summary>
        /// Dictionary allows to select the values shown on the GUI with a CircularProfileCurve
        /// </summary>
        private Dictionary<CircularProfileWpf, BridgeConnectorShape> CircularProfileCurves = new Dictionary<CircularProfileWpf, BridgeConnectorShape>();

        /// <summary>
        /// The first CircularProfileWpf, that should always be available, stored in this variable to avoid "not enough items" exceptions
        /// </summary>
        private CircularProfileWpf FirstCircularProfileWpf;
        /// <summary>
        /// The default Profile
        /// </summary>
        private CircularProfileWpf DefaultCircularProfileWpf;

        private bool? _ToothToToothObeyUserConstraints = null;
        private bool? _isToothToTooth = null;
        private bool? _NoConnectors = null;
        private Visibility oldNoConnectorsVisibility;
        private ConnectorViews _connectorViews;


        /// <summary>
        /// Any exception from XAML initialization or slider setup is reported and shown in a
        /// message box instead of being thrown, so the control can exist partly initialized.
        /// </summary>
        public ConnectorProcessorControl()
        {
            try
            {
                InitializeComponent();

                SetAreaSliderVisibilities();
                // Setting DataContext to the control itself makes XAML bindings resolve against
                // this class's own properties.
                DataContext = this;
            }
            catch (Exception e)
            {
                ErrorReporting.HandleException(e);
                SolverenMessageBox.Show(e.ToString());
            }
        }

        public override IProcessor Processor
        {
            get { return m_processor; }
            // The cast throws InvalidCastException for any other processor type; a null value
            // passes through and disables the guarded update methods.
            set { m_processor = (ConnectorProcessor) value; } //requires a ConnectorProcessor
        }

        /// <summary>
        /// D1 and D2 step backward and forward through connectors, but only while connector views
        /// exist; returning false for every other key, or when there are no views, leaves the key
        /// to other handlers.
        /// </summary>
        bool IHotkeyHandler.HandleHotkey(object sender, Key key)
        {
            if (_connectorViews != null)
            {
                if (key == Key.D1)
                {
                    ShowPreviousConnector();
                    return true;
                }
                if (key == Key.D2)
                {
                    ShowNextConnector();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Has no effect until connector views exist; otherwise the grid settings go straight to
        /// the views.
        /// </summary>
        public void UpdateSecondaryViewsViewerGridSettings(ScaleSettings settings)
        {
            if (_connectorViews == null)
            {
                return;
            }

            _connectorViews.UpdateSecondaryViewsViewerGridSettings(settings);
        }

        #region Preparing
        /// <summary>
        /// Rebuilds the whole connector UI after an undo or redo, because the restored state can
        /// replace connector objects the UI still references.
        /// </summary>
        private void UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undo_otherwise_redo)
        {
            if (m_processor == null)
            {
                return;
            }

            // The hourglass and the suppress-draw lock cover the whole refresh, so the
            // intermediate states are not drawn while sliders and parts change.
            using (new HourGlassHolder())
            {
                Scene scene = GetScene();
                if (scene == null)
                {
                    return;
                }

                using (Viewer.SuppressDrawLock suppressDrawLock = scene.GetSuppressDrawLock())
                {
                    // Stays null when there are no connector views, so the restore at the end
                    // falls back to false.
                    bool? oldRedrawDisabled=null;
                    ConnectorPart actconnector=null;
                    if (_connectorViews != null)
                    {
                        oldRedrawDisabled = _connectorViews.RedrawDisabled;

                        _connectorViews.RedrawDisabled = true; //for performance

                        // The active connector is captured before DestroyConnectorData, because
                        // destroying the view data clears the reference that is needed afterwards.
                        actconnector = _connectorViews.GetActiveOrLastActiveConnector();
                        _connectorViews.DestroyConnectorData(); //if not refreshed, we can have Dispose'd or PartActivated'd connectors in views
                    }
                    UpdateSlidersFromConnectors(); //includes sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParams(true)

                    // Stores the bottom-distance values a second time only if the slider or
                    // checkbox is visible and actually holds a value, so hidden or indeterminate
                    // controls do not write over the construction parameters.
                    if ((sliderConnectorMinimumDistanceToScanDataOnBottom.Visibility == Visibility.Visible && sliderConnectorMinimumDistanceToScanDataOnBottom.Value != null)
                        || (cbConnectorMinimumDistanceToScanDataOnBottom.Visibility == Visibility.Visible && cbConnectorMinimumDistanceToScanDataOnBottom.IsChecked != null))
                    {
                        sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParams(true);
                    }

                    UpdateIcons();
                    UpdateEditInterfaces(true);
                    UpdateRenderMaterial();

                    if (_connectorViews != null)
                    {
                        // The old connector is reselected only if the undo left it usable: not
                        // disposed, still on a tooth and with at least one triangle; otherwise the
                        // views are left with no active connector.
                        if (actconnector == null || actconnector.IsDisposedViewerObject || actconnector.Tooth == null || actconnector.TriangleCount == 0)
                        {
                            _connectorViews.SetActiveConnector(null, false);
                        }
                        else
                        {
                            _connectorViews.SetActiveConnector(actconnector, true);
                        }

                        _connectorViews.RedrawDisabled = oldRedrawDisabled.GetValueOrDefault(false);
                    }

                    // Switching the flag off and back on forces the thickness colors to be
                    // recalculated for the restored geometry; this only happens while thickness
                    // display is checked on the selected tab.
                    if ((tabDefault.IsSelected && checkBoxVisualizeThickness.IsChecked.GetValueOrDefault(false)) ||
                        (tabFree.IsSelected && checkBoxVisualizeThicknessFreeform.IsChecked.GetValueOrDefault(false))
                    ) //force redraw of the thickness colors
                    {
                        foreach (ConnectorPart cp in m_processor.ApplicableConnectors)
                        {
                            cp.VisualizeConnectorThickness = false;
                            cp.VisualizeConnectorThickness = true;
                        }
                    }
                }
                // Runs after the suppress-draw lock has been disposed, so the requested redraw is
                // not held back.
                if (scene != null)
                    scene.EnforceDrawSoon();
            }
        }

        /// <summary>
        /// Keeps one ConnectorEditInterface on Tooth1 of each usable connector, replaces stale ones
        /// and sets which text and handles they show; affectedTeethOrAll limits the work to
        /// connectors whose two teeth are both in the list.
        /// </summary>
        public void UpdateEditInterfaces(bool enable = true, List<Tooth> affectedTeethOrAll = null)
        {
            if (m_processor == null || !m_isPrepared || GetScene() == null)
            {
                return;
            }

            Scene scene = GetScene();
            if (scene != null)
            {
                FreeformSettings freeformSettings = scene.FreeformSettings;
                // The settings are read, changed and assigned back, so the scene's
                // FreeformSettings setter receives the change.
                freeformSettings.DisableFreeformAutoBackup = true;
                scene.FreeformSettings = freeformSettings;

                base.UpdateTouchScreenButtonToCustomStates(true, "", "", false, true);
            }

            foreach (ConnectorPart cp in m_processor.ApplicableConnectors)
            {
                if (affectedTeethOrAll != null && !(affectedTeethOrAll.Contains(cp.Tooth1) && affectedTeethOrAll.Contains(cp.Tooth2)))
                {
                    continue;
                }

                // A connector with no triangles, not added to the viewer, or marked for deletion
                // gets no edit overlay.
                bool disableEdit = cp.TriangleCount == 0 || !cp.IsAddedToViewer || cp.ConnectorMarkedForDelete;

                ToothPart editinterface = cp.Tooth1.GetPartByType(ToothPartType.EditVisualization);

                // The existing overlay is removed and disposed if editing is turned off, if it is
                // disposed or not a ConnectorEditInterface, or if it belongs to a different
                // connector part, which can happen after undo.
                if (editinterface != null && (!enable || editinterface.IsDisposedViewerObject || disableEdit ||
                                              !(editinterface is ConnectorEditInterface) ||
                                              !ReferenceEquals((editinterface as ConnectorEditInterface).MyConnectorPart, cp)))
                //also remove and replace for some unwanted inconsistencies
                {
                    cp.Tooth1.RemovePart(editinterface);
                    editinterface.Dispose();
                    editinterface = null;
                }

                // Each connector processed here is registered with the undo/redo information, even
                // one that gets no overlay.
                if(undoRedoControl != null)
                {
                    undoRedoControl.UndoRedoControlInformation.AddPart(cp, false);
                }

                if (!disableEdit)
                {
                    // A new overlay is created only when enable is true and no valid one is left;
                    // when enable is false, every overlay was removed above.
                    if (enable && editinterface == null)
                    {
                        editinterface = new ConnectorEditInterface(cp)
                        {
                            DrawTextInForeground = Config.ApplicationSettings.BridgeConnectorDrawThicknessTextInForeground
                        };
                        cp.Tooth1.AddPart(editinterface);
                        editinterface.IsAddedToViewer = true;
                    }

                    if (editinterface != null)
                    {
                        ConnectorEditInterface ce = editinterface as ConnectorEditInterface;
                        // Zero means no mode flags, which is what connectors that are not being
                        // viewed keep.
                        ConnectorEditInterface.Modes mode = 0;

                        // With no connector views, every connector counts as viewed; with views,
                        // only the active or last active connector does.
                        bool connectorviewing = _connectorViews == null || _connectorViews.GetActiveOrLastActiveConnector() == cp;

                        if (connectorviewing)
                        {
                            mode = tabFree != null && tabFree.IsSelected ? ConnectorEditInterface.Modes.All : ConnectorEditInterface.Modes.ShowTextOnDirectSelection;
                        }

                        // Overrides the tab-based mode, so tooth-to-tooth connectors never show
                        // thickness text or edit handles.
                        if (cp.IsToothToTooth)
                        {
                            mode = ConnectorEditInterface.Modes.None; //we can currently only display thickness values for non-ToothToTooth connectors, at least not for free and default editing which we want to force here
                        }

                        // These display options are applied only in the mode without connector
                        // views.
                        if (_connectorViews == null)
                        {
                            ce.VisualizeSizeByFont = null; //we should'nt need this anymore, but ok for old stored templates which have this enabled
                            ce.OnlyShowThicknessTextOnMouseOver = Config.ApplicationSettings.BridgeConnectorOnlyShowThicknessTextOnMouseOver; //new option, allows to only show thickness values on mouse over
                        }

                        ce.ModeFlags = mode;
                    }
                }
            }
        }

        /// <summary>
        /// Lowers gingiva opacity on both teeth of a connector that has been pulled down to the
        /// gingiva at least once. This applies only to a GumA part whose tooth has a virtual
        /// gingiva Y coordinate and while the pull-down setting is on. For example, with a maximum
        /// of 0.5, a visible gingiva scan at 0.8 has its transparency flag saved and is set to 0.5,
        /// while one at 0.3 is left alone. A NaN maximum or one of 1 or more changes nothing.
        /// </summary>
        private void UpdatePullDownToGingivaVisibility(ConnectorPart c)
        {
            if (c == null || !c.PullDownToGingivaDoneOnce.GetValueOrDefault(false))
            {
                return;
            }

            for (int toothno = 0; toothno < 2; toothno++)
            {
                ToothPart tpart = c.Part1And2[toothno];
                if (tpart != null)
                {
                    {
                        Tooth tooth = c.Tooth1And2[toothno];
                        if (tooth != null)
                        {
                            double vgingivapos = tooth.GetConstructionParam(ConstructionParam.VirtualGingivaYCoordinate);
                            if (!double.IsNaN(vgingivapos) && tpart.PartType == ToothPartType.GumA && Config.ApplicationSettings.TotalProsthesisBridgeConnectorPullDownToGingiva)
                            {
                                double maxopacity = Config.ApplicationSettings.TotalProsthesisBridgeConnectorPullDownToGingivaSetGingivaOpacityMax;
                                if (!double.IsNaN(maxopacity) && maxopacity < 1)
                                {
                                    foreach (ToothPart gumpiece in tooth.GetPartsOfTypes(
                                        new ToothPartTypeCollection(ToothPartType.GingivaModel, ToothPartType.GingivaScan, ToothPartType.GingivaScan_PreOP,
                                            ToothPartType.GingivaScan_ImplantModel)))
                                    {
                                        if (gumpiece.Visible && gumpiece.OpacitySignedWithVisibility > maxopacity)
                                        {
                                            // The flag is saved before the opacity changes, so the
                                            // earlier opacity can be restored later.
                                            SaveTransparencyFlag(gumpiece, false);
                                            gumpiece.OpacitySignedWithVisibility = maxopacity;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion


        #region Updating
        /// <summary>
        /// Raises width, area and height up to each tooth's own minimum and leaves maxima
        /// untouched; for example, a width of 0.6 with a minimum of 0.8 becomes 0.8. A NaN value
        /// fails the comparison and is left as it is.
        /// </summary>
        private void EnforceConnectorConstructionParameterMinimum()
        {
            var options = new ConstructionParamCollection() { ConstructionParam.Connector_Width, ConstructionParam.Connector_Area, ConstructionParam.Connector_Height };

            foreach (Tooth tooth in ApplicableTeethOrCurrentlySelectedOnly)
            {
                foreach (ConstructionParam constructionParam in options)
                {
                    if (tooth.GetConstructionParam(constructionParam) < tooth.GetConstructionParamMinimum(constructionParam))
                    {
                        tooth.SetConstructionParam(constructionParam, tooth.GetConstructionParamMinimum(constructionParam));
                    }
                }
            }
        }

        /// <summary>
        /// Bridges with fewer than two teeth are skipped. The lengths of all other bridges are
        /// collected and returned, and they are drawn one bridge at a time into the caller's
        /// viewerobjects and splines lists, which let the caller remove the objects later.
        /// </summary>
        public static List<ConnectorProcessor.BridgeWithLength> VisualizeBridgeLengths(Scene scene, List<ToothList> bridges, List<ViewerObject> viewerobjects, List<SplineCurveDrawingInterface> splines)
        {
            List<ConnectorProcessor.BridgeWithLength> bridgeswithlengths = new List<ConnectorProcessor.BridgeWithLength>();

            foreach (ToothList tl in bridges)
            {
                if (tl.Count > 1)
                {
                    List<ConnectorProcessor.BridgeWithLength> bridgeswithlength = ConnectorProcessor.CalculateBridgeLengths(tl.ToList(), forcetable: false);
                    bridgeswithlengths.AddRange(bridgeswithlength);
                    DrawBridgeLengths(scene, bridgeswithlength, viewerobjects, splines);
                }
            }

            return bridgeswithlengths;
        }

        /// <summary>
        /// Draws nothing when BridgeConnectorVisualizeLengths is off, but VisualizeBridgeLengths
        /// still returns the computed lengths to its caller.
        /// </summary>
        public static void DrawBridgeLengths(Scene scene, List<ConnectorProcessor.BridgeWithLength> bridgeswithlengths, List<ViewerObject> viewerobjects, List<SplineCurveDrawingInterface> splines)
        {
            if (Config.ApplicationSettings.BridgeConnectorVisualizeLengths)
            {
                List<Tooth> Bridges = new List<Tooth>();
                foreach (ConnectorProcessor.BridgeWithLength bwl in bridgeswithlengths)
                {
                    // Premolar bridges are drawn in red, and every other bridge type in cyan.
                    Color color = bwl.bridgetype == ConnectorProcessor.BridgeType.Premolar ? Color.Red : Color.Cyan;
                    SplineCurveDrawingInterface spline = new SplineCurveDrawingInterface(scene, false, false, 4);
                    splines.Add(spline);
                    spline.LineThickness = 5;
                    spline.ColorOfErrors = color;

                    foreach (Vec3 v in bwl.arc_approx)
                    {
                        // The arc points lie in the bridge's local frame, so the inverse
                        // transformation maps each point back into scene coordinates before it
                        // becomes a control point.
                        Vec3 vback = bwl.transformation.Inverse().Mult(v);
                        spline.AddControlPoint(vback, new Vec3(1, 0, 0));
                    }

                    Vec3 center = spline.GetCenter();
                    // A label is added only when the spline center is finite, so a degenerate arc
                    // gets a line but no text.
                    if (!center.isNaN_Or_Infinity)
                    {
                        TextObject text = new TextObject(scene, string.Concat(bwl.bridgetype, " ", bwl.length.ToStringFloorDecimals(2)), 1);
                        text.Location = center;
                        text.IsAddedToViewer = true;
                        // Marked as not serialized, so the label exists only for display and is
                        // not saved with the scene.
                        text.SerializationDisabled = true;
                        text.SetColorDiffuseAndSpecular(color);
                        viewerobjects.Add(text);
                    }

                    Bridges.AddRange(bwl.bridge);
                }

                // All parts of every measured tooth are set to 0.3 opacity so that the length
                // curves and labels stay visible through them.
                foreach (Tooth t in Bridges)
                {
                    foreach (ToothPart tpart in t.Parts)
                    {
                        tpart.Opacity = 0.3;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the slider range from the widest span across the teeth: the smallest minimum and
        /// the largest maximum. For example, minima 0.5 and 0.7 with maxima 3 and 4 give a range of
        /// 0.5 to 4. The shown value comes from GetCommonParameterForTeeth.
        /// </summary>
        private void ConfigureValueSliderFromParamAbsoluteMinMax(List<Tooth> teeth, ConstructionParam c, ValueSlider vs)
        {
            if (teeth.Count == 0)
            {
                // An empty list would leave the range at the double.MaxValue and double.MinValue
                // starting values, so it is rejected here.
                throw new Exception("Cannot configure ValueSlider from empty tooth list!");
            }
            double minmin = Double.MaxValue;
            foreach (Tooth t in teeth)
            {
                double minval = t.GetConstructionParamMinimum(c);
                if (minval < minmin)
                    minmin = minval;
            }

            double maxmax = Double.MinValue;
            foreach (Tooth t in teeth)
            {
                double maxval = t.GetConstructionParamMaximum(c);
                if (maxval > maxmax)
                    maxmax = maxval;
            }

            double? compparam = IProcessor.GetCommonParameterForTeeth(teeth, c);

            vs.ConfigureSlider(minmin, maxmax, compparam, false, null, null);
        }
        #endregion

        #region Palette related methods
        /// <summary>
        /// Updates the rendermaterial based on a list of connector parts, 
        /// in PrepareControl, the whole list will be updated
        /// </summary>
        private void UpdateRenderMaterial(List<ConnectorPart> affectedConnectorsOrAll = null)
        {
            // Does nothing before preparation; the full list is used when affectedConnectorsOrAll
            // is null.
            if (m_processor == null || !m_isPrepared || GetScene()==null)
            {
                return;
            }

            foreach (ConnectorPart cp in m_processor.ApplicableConnectors)
            {
                if (affectedConnectorsOrAll != null && !affectedConnectorsOrAll.Contains(cp))
                {
                    continue;
                }

                // Tooth-to-tooth connectors always get their own material, whatever their edit
                // state.
                if (cp.IsToothToTooth)
                {
                    cp.RenderMaterial = ToothToToothRenderMaterial;
                }
                else
                {
                    // Other connectors are reset to the palette material only if Tooth1 has no
                    // edit visualization, so the material of a connector that is being edited is
                    // left as it is.
                    ToothPart editvisualization = cp.Tooth1.GetPartByType(ToothPartType.EditVisualization);

                    if (editvisualization == null)
                    {
                        cp.RenderMaterial = Config.ColorParams.GetRenderMaterial(cp.PartType);
                    }
                }
            }
            // Draws immediately instead of scheduling a redraw, even when the filter matched no
            // connector.
            GetScene().EnforceDrawNow();
        }
        #endregion
    }
}
