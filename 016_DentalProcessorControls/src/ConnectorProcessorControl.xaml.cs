using DentalBaseDotNet;
using DentalConfig.MathUtils;
using DentalConfigControl;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using GalaSoft.MvvmLight.CommandWpf;
using MaterialDesignThemes.Wpf;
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
using System.Diagnostics;

namespace DentalProcessorControls
{
    public partial class ConnectorProcessorControl : IProcessorControl, IHotkeyHandler
    {
        private bool m_isPrepared = false;
        bool m_enforceConstraints = false;
        bool m_closing = false;
        bool m_appliedchanges = false;
        bool m_allteethintersectgingiva = false;
        KeyValuePair<CircularProfileCurve?, KeyValuePair<bool?, bool?>> m_previousShapeValues;

        private bool _disableConstraints;

        [NonSerialized]
        private ConnectorProcessor m_processor;

        private bool updatingMultithreaded = false;
        private Task _applyConnectorShapeLastTask = null;
        private int m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber = 0;
        private BackupUpcomingChangesSynchronizer m_backupUpcomingChangesSynchronizer;

        DispatcherTimer m_AutoApplyDispatcherTimer;
        bool? m_AutoApplyDispatcherTimerToDo = null;
        BackgroundHourGlassHolder m_AutoApplyDispatcherTimerToDoBackgroundHourGlassHolder;

        bool _sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParamsPending;
        bool? AdaptToGingivaPossibleCachePossiblyInitialized = null;

        int _UpdateSlidersFromConnectorsIsRunning = 0;

        CircularProfileWpf FirstCircularProfileWpf;
        CircularProfileWpf DefaultCircularProfileWpf;

        private bool? _ToothToToothObeyUserConstraints = null;
        private bool? _isToothToTooth;
        private bool? _NoConnectors;
        private Visibility oldNoConnectorsVisibility;
        private ConnectorViews _connectorViews;

        public ConnectorProcessorControl() 
        {
            // Construction errors are reported and shown instead of being thrown to the creator.
            try
            {
                InitializeComponent();
                SetAreaSliderVisibilities();
                // XAML bindings resolve against the control itself.
                DataContext = this;
            }
            catch (Exception ex)
            {
                DentalConfig.ErrorReporting.HandleException(ex);
                DentalConfig.SolverenMessageBox.Show(ex.ToString());
            }
        }

        public override IProcessor Processor
        {
            get
            {
                return m_processor;
            }
            set
            {
                // A processor of another type throws InvalidCastException; null is accepted.
                m_processor = (ConnectorProcessor)value;
            }
        }

        /// <summary>
        /// The empty default handler lets the event be raised without a null check.
        /// </summary>
        public event ConnectorPartChangedHandler OnToothToToothChanged = delegate (ConnectorPart a) { };
        List<ViewerObject> BridgeLenghtViewerObjects = new List<ViewerObject> { };
        List<SplineCurveDrawingInterface> BridgeLengthSplineObjects = new List<SplineCurveDrawingInterface> { };

        Dictionary<ToothPart, ConstructionParamCollection> m_faultyconnectors = new Dictionary<ToothPart, ConstructionParamCollection>();
        public bool VisualizeThicknessPossible
        {
            get
            {
                // True only if some connector has triangles and is not tooth-to-tooth; false with
                // no processor or no connectors.
                return m_processor?.ApplicableConnectors?.Any(c => c.TriangleCount > 0 && !c.IsToothToTooth) ?? false;
            }
        }

        Dictionary<CheckBox, bool?> m_previousCheckboxValues = new Dictionary<CheckBox, bool?>();
        Dictionary<DentalGUIHelper.ValueSlider, double?> m_previousSliderValues = new Dictionary<DentalGUIHelper.ValueSlider, double?>();

        // shortcuts
        bool IHotkeyHandler.HandleHotkey(object sender, Key key)
        {
            // A disabled panel returns false so the key can go to other handlers.
            if (!IsEnabled)
                return false;

            // The keys are handled only while connector views exist.
            if (_connectorViews != null)
            {
                if (key == Key.D1)
                {
                    ShowPreviousConnector();
                    return true;
                }
                else if (key == Key.D2)
                {
                    ShowNextConnector();
                    return true;
                }
            }
            return false;
        }

		public void UpdateSecondaryViewsViewerGridSettings(ScaleSettings settings)
		{
			if (_connectorViews == null)
				return;

			_connectorViews.UpdateSecondaryViewsViewerGridSettings(settings);
		}

        /// <summary>
        /// The setting is read once, when the control is constructed.
        /// </summary>
        bool BridgeConnectorAllowToothToToothShowPrototypeWarning = ApplicationSettings.BridgeConnectorAllowToothToToothShowPrototypeWarning;

        List<ConnectorProcessor.BridgeWithLength> m_bridgeswithlengths = new List<ConnectorProcessor.BridgeWithLength>();
        Dictionary<CircularProfileWpf, BridgeConnectorShape> CircularProfileCurves = new Dictionary<CircularProfileWpf, BridgeConnectorShape>();

        void UpdateRenderMaterial(List<ConnectorPart> affectedConnectorsOrAll = null)
        {
            if (m_processor == null || !m_isPrepared || GetScene() == null)
                return;

            foreach (var connector in m_processor.ApplicableConnectors)
            {
                if (affectedConnectorsOrAll == null || affectedConnectorsOrAll.Contains(connector))
                {
                    if (connector.IsToothToTooth)
                    {
                        connector.RenderMaterial = ToothToToothRenderMaterial;
                    }
                    else
                    {
                        // A connector whose first tooth carries an edit interface keeps its
                        // current material.
                        if (connector.Tooth1.GetPartByType(ToothPartType.ConnectorEditInterface) == null)
                        {
                            connector.RenderMaterial = ColorParams.GetRenderMaterial(connector.PartType);
                        }
                    }
                }
            }
            GetScene().EnforceDrawNow();
        }

        public void UpdateEditInterfaces(bool enable, List<Tooth> affectedTeethOrAll = null ) 
        {
            if( m_processor == null || !m_isPrepared || GetScene() == null )
                return;

            {
                Scene scene = GetScene();
                if (scene != null)
                {
                    FreeformSettings freeformSettings = scene.FreeformSettings;
                    // The settings are changed and then assigned back through the property, so the
                    // scene gets the new auto-backup setting.
                    freeformSettings.DisableFreeformAutoBackup = true;
                    scene.FreeformSettings = freeformSettings;
                    UpdateTouchScreenButtonToCustomStates(true, "", "", false, true);
                }
            }

            foreach (var connector in m_processor.ApplicableConnectors)
            {
                // && binds tighter than ||, so a connector is handled when no list is given or
                // when both of its teeth are in the list.
                if (affectedTeethOrAll == null || affectedTeethOrAll.Contains(connector.Tooth1) && affectedTeethOrAll.Contains(connector.Tooth2) )
                {
                    // A connector without triangles, not in the viewer or marked for delete loses
                    // its edit interface whatever enable says.
                    bool removeeditinterfaceanyway = connector.TriangleCount == 0 || !connector.IsAddedToViewer || connector.ConnectorMarkedForDelete;

                    ToothPart editinterface = connector.Tooth1.GetPartByType(ToothPartType.ConnectorEditInterface);
                    if (editinterface != null)
                    {
                        // An existing interface is also replaced when it belongs to another
                        // connector or is not a ConnectorEditInterface.
                        if (!enable || editinterface.IsDisposedViewerObject || removeeditinterfaceanyway || !(editinterface is ConnectorEditInterface) || (editinterface as ConnectorEditInterface).MyConnectorPart != connector)
                        {
                            connector.Tooth1.RemovePart(editinterface);
                            editinterface.Dispose();
                            editinterface = null;
                        }
                    }

                    if (connector.UpdateToothPartToBeConnectedIfMissing(false) == RetVal.ERROR)
                    {

                        DentalConfig.ErrorReporting.AddSessionEvent("ConnectorUpdateToothPartToBeConnectedIfMissingFailedInUpdateEditInterfaces(Name=\"" + connector.Name + "\")");
                        // If the connected part cannot be restored, no interface is created or
                        // updated for this connector.
                        removeeditinterfaceanyway = true;
                    }

                    if (undoRedoControl != null)
                    {
                        // cache so undo/redo operations will work
                        undoRedoControl.UndoRedoControlInformation.AddPart(connector, false);
                    }

                    if (!removeeditinterfaceanyway)
                    {
                        if (enable && editinterface == null)
                        {
                            editinterface = new DentalProcessors.ConnectorEditInterface(connector)
                            {
                                DrawTextInForeground = ApplicationSettings.BridgeConnectorDrawThicknessTextInForeground
                            };
                            connector.Tooth1.AddPart(editinterface);
                            editinterface.IsAddedToViewer = true;
                        }

                        if (editinterface != null)
                        {
                            ConnectorEditInterface edit = editinterface as ConnectorEditInterface;
                            // Connectors other than the active one keep mode 0.
                            ConnectorEditInterface.Modes newmode = 0;
                            if (_connectorViews == null || _connectorViews.GetActiveOrLastActiveConnector() == connector)
                            {
                                // int.MaxValue sets every mode flag on the free tab; otherwise
                                // only Width is set.
                                newmode = (tabFree != null && tabFree.IsSelected) ? (ConnectorEditInterface.Modes)int.MaxValue : ConnectorEditInterface.Modes.Width;
                            }

                            if (connector.IsToothToTooth)
                            {
                                // Tooth-to-tooth connectors get every flag, whichever tab is shown
                                // or connector is active.
                                newmode = ~(ConnectorEditInterface.Modes)0;
                            }

                            if (_connectorViews == null)
                            {
                                edit.VisualizeSizeByFont = null;
                                edit.OnlyShowThicknessTextOnMouseOver = ApplicationSettings.BridgeConnectorOnlyShowThicknessTextOnMouseOver;
                            }
                            edit.ModeFlags = newmode;
                        }
                    }
                }
            }
            // VisualizeThicknessPossible is computed from connector state, so bindings are told to
            // read it again.
            this.RaisePropertyChanged("VisualizeThicknessPossible");
        }

        private void UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undo_otherwise_redo)
        {
            if (m_processor == null)
                return;

            using (new HourGlassHolder())
            {
                var scene = GetScene();
                if (scene == null)
                {
                    return;
                }
                using (scene.GetSuppressDrawLock())
                {
                    bool? oldRedrawDiabled = null;
                ConnectorPart lastActiveConnector = null;
                if (_connectorViews != null)
                {
                    // Redraw is held off while connector data is destroyed and rebuilt, and the
                    // old flag is put back once that is done.
                    oldRedrawDiabled = _connectorViews.RedrawDisabled;
                    _connectorViews.RedrawDisabled = true;
                    lastActiveConnector = _connectorViews.GetActiveOrLastActiveConnector();
                    _connectorViews.DestroyConnectorData();
                }
                UpdateSlidersFromConnectors();

                // && binds tighter than ||, so the values are stored back when either the visible
                // slider has a value or the visible checkbox has a definite state.
                if (sliderConnectorMinimumDistanceToScanDataOnBottom.Visibility == Visibility.Visible && sliderConnectorMinimumDistanceToScanDataOnBottom.Value != null
                    || cbConnectorMinimumDistanceToScanDataOnBottom.Visibility == Visibility.Visible && cbConnectorMinimumDistanceToScanDataOnBottom.IsChecked != null)
                {
                    sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParams(true);
                }

                UpdateIcons();
                UpdateEditInterfaces(true);
                UpdateRenderMaterial();

                if (_connectorViews != null)
                {
                    // The last active connector is restored only if it still exists, has a tooth
                    // and has triangles after the undo or redo; otherwise no connector is active.
                    if (lastActiveConnector == null || lastActiveConnector.IsDisposedViewerObject || lastActiveConnector.Tooth == null || lastActiveConnector.TriangleCount == 0)
                    {
                        _connectorViews.SetActiveConnector(null, false);
                    }
                    else
                    {
                        _connectorViews.SetActiveConnector(lastActiveConnector, true);
                    }
                    _connectorViews.RedrawDisabled = oldRedrawDiabled ?? false;
                }
                // Thickness display is refreshed only if its checkbox is ticked on the tab now
                // shown.
                if (tabDefault.IsSelected && checkBoxVisualizeThickness.IsChecked.GetValueOrDefault(false) || tabFree.IsSelected && checkBoxVisualizeThicknessFreeform.IsChecked.GetValueOrDefault(false))
                {
                    foreach (var c in m_processor.ApplicableConnectors)
                    {
                        c.VisualizeConnectorThickness = false;
                        // Toggled off and then on, not set once, so the visualization sees a
                        // change and refreshes even when it was already on.
                        c.VisualizeConnectorThickness = true;
                    }
                }
                }
                if (scene != null)
                {
                    scene.EnforceDrawSoon();
                }
            }
        }

        void EnforceConnectorConstructionParameterMinimum()
        {
            // Only these three thickness parameters are checked. A value below its minimum is
            // raised to the minimum, and values are never lowered.
            ConstructionParamCollection cps = new ConstructionParamCollection { ConstructionParam.BridgeConnectorThickness, ConstructionParam.BridgeConnectorTangentialThickness, ConstructionParam.BridgeConnectorTangentialThicknessPerpendicular };
            foreach (Tooth tooth in ApplicableTeethOrCurrentlySelectedOnly)
            {
                foreach (ConstructionParam cp in cps)
                {
                    if (tooth.GetConstructionParam(cp, false) < tooth.GetConstructionParamMinimum(cp))
                    {
                        tooth.SetConstructionParam(cp, tooth.GetConstructionParamMinimum(cp));
                    }
                }
            }
        }

        public static List<ConnectorProcessor.BridgeWithLength> VisualizeBridgeLengths(Scene scene, List<ToothList> bridges, List<ViewerObject> viewerobjects, List<SplineCurveDrawingInterface> splines, OutputForAutoTestSystemHelper.BridgeConstraintsData bridgeConstraintsData)
        {
            var total = new List<ConnectorProcessor.BridgeWithLength>();
            foreach (ToothList bridge in bridges)
            {
                // A single tooth has no span, so only bridges of two or more teeth are measured.
                if (bridge.Count > 1)
                {
                    var lengths = ConnectorProcessor.CalculateBridgeLengths(bridge.ToList(), false, bridgeConstraintsData);
                    total.AddRange(lengths);
                    DrawBridgeLengths(scene, lengths, viewerobjects, splines);
                }
            }
            return total;
        }

        public static void DrawBridgeLengths(Scene scene, List<ConnectorProcessor.BridgeWithLength> bridgeswithlengths, List<ViewerObject> viewerobjects, List<SplineCurveDrawingInterface> splines)
        {
            // With the setting off nothing is drawn, but VisualizeBridgeLengths still returns the
            // computed lengths.
            if (ApplicationSettings.BridgeConnectorVisualizeLengths)
            {
                List<Tooth> teeth = new List<Tooth>();
                foreach (var result in bridgeswithlengths)
                {
                    // Red marks a NotAllTeethTooth bridge and cyan marks every other type.
                    var color = result.bridgetype == ConnectorProcessor.BridgeType.NotAllTeethTooth ? Color.Red : Color.Cyan;
                    SplineCurveDrawingInterface d = new SplineCurveDrawingInterface(scene, false, false, 4);
                    splines.Add(d);
                    d.LineThickness = 5;
                    d.ColorOfErrors = color;

                    foreach (Vec3 v in result.arc_approx)
                    {
                        // Each arc point is mapped through the inverse of the bridge
                        // transformation before it becomes a control point.
                        Vec3 vv = result.transformation.Inverse().Mult(v);
                        d.AddControlPoint(vv, new Vec3(1, 0, 0));
                    }
                    // The length is floored, not rounded, so 12.349 shows as "12.34".
                    string txt = result.bridgetype.ToString()+" " + (result.length).ToStringFloorDecimals(2);
                    var center = d.GetCenter();

                    // The label is left out when the spline centre is NaN or infinite.
                    if (!center.isNaN_Or_Infinity)
                    {
                        TextObject t = new TextObject(scene, txt, 1.0);
                        t.Location = center;
                        t.IsAddedToViewer = true;
                        t.SerializationDisabled = true;
                        t.SetColorDiffuseAndSpecular(color);
                        viewerobjects.Add(t);
                    }

                    teeth.AddRange(result.bridge);
                }

                // All parts of every measured tooth are set to opacity 0.3, so the lines and
                // labels show through them.
                foreach (Tooth tooth in teeth)
                {
                    foreach (ToothPart p in tooth.Parts)
                    {
                        p.Opacity = 0.3;
                    }
                }
            }
        }

        void ConfigureValueSliderFromParamAbsoluteMinMax(List<Tooth> teeth, ConstructionParam c, DentalGUIHelper.ValueSlider vs)
        {
            // With no teeth the minimum and maximum would stay at double.MaxValue and
            // double.MinValue, so an empty list is rejected.
            if (teeth.Count == 0)
            {
                throw new Exception("Cannot configure ValueSlider from empty tooth list!");
            }

            // The range covers all teeth: minima 0.5 and 0.7 with maxima 2.0 and 3.0 give a slider
            // from 0.5 to 3.0.
            double curmin = double.MaxValue;
            foreach (Tooth t in teeth)
            {
                double abmin = t.GetConstructionParamMinimum(c);
                if (abmin < curmin)
                {
                    curmin = abmin;
                }
            }

            double curmax = double.MinValue;
            foreach (Tooth t in teeth)
            {
                double abmax = t.GetConstructionParamMaximum(c);
                if (abmax > curmax)
                {
                    curmax = abmax;
                }
            }

            var value = IProcessor.GetCommonParameterForTeeth(teeth, c);
            vs.ConfigureSlider(curmin, curmax, value, false);
        }

        void PrepareConnector(ConnectorPart c, string Reason)
        {
            // Nothing is done until the XAML controls and the processor exist.
            if (m_processor == null || checkBoxVisualizeThickness == null || checkBoxVisualizeThicknessFreeform == null || tabFree == null)
                return;

            if (c == null || c.IsDisposedViewerObject)
                return;

            // A connector whose connected part cannot be restored is logged and left unprepared.
            if (c.UpdateToothPartToBeConnectedIfMissing(false) == RetVal.ERROR)
            {
                DentalConfig.ErrorReporting.AddSessionEvent("ConnectorUpdateToothPartToBeConnectedIfMissingFailedInPrepareConnector(Name=\"" + c.Name + "\")");
                return;
            }

            Trace.WriteLine("ConnectorProcessorControl.PrepareConnector(" + c.Name + ", TriangleCount=" + c.TriangleCount + ", Reason=" + Reason + ")");

            {//visualization
                c.Visible = true;
                c.Opacity = 0.75;
                // An indeterminate checkbox counts as ticked. The default-tab checkbox alone
                // enables thickness display even when the free tab is shown.
                c.VisualizeConnectorThickness = (checkBoxVisualizeThickness.IsChecked.GetValueOrDefault(true) || (tabFree.IsSelected && checkBoxVisualizeThicknessFreeform.IsChecked.GetValueOrDefault(true)));
				if (ApplicationSettings.BridgeConnectorAllowToothToTooth)
                {
                    if (c.IsToothToToothPossible)
                    {
                        // The tooth-to-tooth icon is only ever shown here, never hidden.
                        if (ToothToToothConnectorIconPresenter.Visibility == Visibility.Collapsed)
                        {
                            ToothToToothConnectorIconPresenter.Visibility = Visibility.Visible;
                        }
                    }
                }
            } // visualization

            // Anatomic parts of a tooth whose connected part is reduced stop taking mouse hits and
            // are dimmed to at most 0.5 opacity. Their state is saved first so it can be restored.
            if( ToothPartTypeCollection.ReducedParts.Contains(c.Part1.PartType) ) {
                foreach( ToothPart p in c.Tooth1.GetAllPartsByType(ToothPartTypeCollection.AnatomicParts) ) {
                    SaveTransparencyAndMouseColliderFlag(p, false);
                    p.IsMouseCollider = MouseColliderState.Nope;
                    p.Opacity = Math.Min(p.Opacity, 0.5);
                }
            }

            if (ToothPartTypeCollection.ReducedParts.Contains(c.Part2.PartType))
            {
                foreach (ToothPart p in c.Tooth2.GetAllPartsByType(ToothPartTypeCollection.AnatomicParts))
                {
                    SaveTransparencyAndMouseColliderFlag(p, false);
                    p.IsMouseCollider = MouseColliderState.Nope;
                    p.Opacity = Math.Min(p.Opacity, 0.5);
                }
            }

            if (c.Part1 != null)
            {
                SaveVisibilityFlag(c.Part1);
                SaveTransparencyAndMouseColliderFlag(c.Part1, false);
                // Connected parts are raised to at least 0.5 opacity and never made more
                // transparent here.
                c.Part1.OpacitySignedWithVisibility = Math.Max(c.Part1.OpacitySignedWithVisibility, 0.5);
            }

            if (c.Part2 != null)
            {
                SaveVisibilityFlag(c.Part2);
                SaveTransparencyAndMouseColliderFlag(c.Part2, false);
                c.Part2.OpacitySignedWithVisibility = Math.Max(c.Part2.OpacitySignedWithVisibility, 0.5);
            }

            UpdatePullDownToGingivaVisibility(c);
            UpdateTransparencyAndVisibilityFlag();

            undoRedoControl.UndoRedoControlInformation.AddPart(c, false);
        }

        private async void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try {
            if (m_processor == null || m_isPrepared == false || GetScene() == null)
                return;

            // Tooth selection stays disabled while this panel's tabs are used.
            ToothSelectionDisabled = true;
            if (tabFree.IsSelected)
            {
                // Only a change made on tabControl itself asks about unapplied changes.
                // SelectionChanged bubbles up from nested selectors, and calls with a null event
                // skip the question.
                if (e != null && e.OriginalSource == tabControl)
                {
                    var dr = await AskToApplyUnappliedChanges();
                    if (dr == System.Windows.Forms.DialogResult.Cancel)
                    {
                        e.Handled = true;
                        // return to old tab:
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.tabControl.SelectedIndex = 0;
                        }), DispatcherPriority.ContextIdle, new object[] { });
                        return;
                    }
                }

                foreach (Tooth t in m_processor.ApplicableTeeth)
                {
                    // The free tab starts with no tooth selected.
                    t.Selected = false;
                }
                foreach (ConnectorPart c in m_processor.ApplicableConnectors)
                {
                    c.VisualizeConnectorThickness = checkBoxVisualizeThicknessFreeform.IsChecked.GetValueOrDefault(true);
                }
            }
            else
            {
                foreach (ConnectorPart c in m_processor.ApplicableConnectors)
                {
                    c.VisualizeConnectorThickness = checkBoxVisualizeThickness.IsChecked.GetValueOrDefault(true);
                }
            }

            UpdateEditInterfaces(true, null);

            UpdateSlidersFromConnectors();

            this.GetScene().EnforceDrawNow();

            } catch( UserBreakException )
            {
            }
        }

        private void connector_OnMeshChangedEvent(ViewerObject objThatChanged, bool MeshCoordinateSystemTransformationChanged, bool VertexPositionDataChanged, bool TriangleIndexDataChanged, int MeshChangeIdentifier, ref bool sendLaterAgainPlease)
        {
        }
    }
}
