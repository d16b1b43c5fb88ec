/*
 * Manages connector editing in a WPF control. It reports whether a thickness view can be offered,
 * draws bridge lengths into a scene, prepares one connector for editing and handles switching
 * between the main tab and the freeform tab. PrepareConnector records the previous visibility,
 * transparency and mouse-collider state of each tooth part through the Save helpers before
 * changing it. The tab handler and PrepareConnector both read the two thickness checkboxes, so the
 * tab choice and the checkbox values together decide whether thickness is shown.
 */
using DentalBaseDotNet;
using DentalConfig.MathUtils;
using DentalConfigControl;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using GalaSoft.MvvmLight.CommandWpf;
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
        /// <summary>
        /// Offered only when at least one applicable connector has mesh triangles and is not
        /// tooth-to-tooth; a null processor or a null connector list gives false.
        /// </summary>
        public bool VisualizeThicknessPossible
        {
            get
            {
                return m_processor?.ApplicableConnectors?.Any(c => c.TriangleCount > 0 && !c.IsToothToTooth) ?? false;
            }
        }

        /// <summary>
        /// Bridges with fewer than two teeth are skipped because a length needs a neighbouring
        /// tooth. With bridges of 1, 2 and 3 teeth, only the last two are measured, drawn and added
        /// to the returned list.
        /// </summary>
        public static List<ConnectorProcessor.BridgeWithLength> VisualizeBridgeLengths(Scene scene, List<ToothList> bridges, List<ViewerObject> viewerobjects, List<SplineCurveDrawingInterface> splines, OutputForAutoTestSystemHelper.BridgeConstraintsData bridgeConstraintsData)
        {
            var total = new List<ConnectorProcessor.BridgeWithLength>();
            foreach (ToothList bridge in bridges)
            {
                if (bridge.Count > 1)
                {
                    var lengths = ConnectorProcessor.CalculateBridgeLengths(bridge.ToList(), false, bridgeConstraintsData);
                    total.AddRange(lengths);
                    DrawBridgeLengths(scene, lengths, viewerobjects, splines);
                }
            }
            return total;
        }

        /// <summary>
        /// Returns before changing anything when the controls are not loaded, the connector is null
        /// or disposed, or the tooth-part update fails; that failure is logged as a session event.
        /// Reason is used only in the trace line.
        /// </summary>
        void PrepareConnector(ConnectorPart c, string Reason)
        {
            if (m_processor == null || checkBoxVisualizeThickness == null || checkBoxVisualizeThicknessFreeform == null || tabFree == null)
                return;

            if (c == null || c.IsDisposedViewerObject)
                return;

            if (c.UpdateToothPartToBeConnectedIfMissing(false) == RetVal.ERROR)
            {
                DentalConfig.ErrorReporting.AddSessionEvent("ConnectorUpdateToothPartToBeConnectedIfMissingFailedInPrepareConnector(Name=\"" + c.Name + "\")");
                return;
            }

            Trace.WriteLine("ConnectorProcessorControl.PrepareConnector(" + c.Name + ", TriangleCount=" + c.TriangleCount + ", Reason=" + Reason + ")");

            {//visualization
                c.Visible = true;
                c.Opacity = 0.75;
                // Thickness shows when the main checkbox is ticked, or when the free tab is
                // selected and the freeform checkbox is ticked. A checkbox whose value is null
                // counts as ticked.
                c.VisualizeConnectorThickness = (checkBoxVisualizeThickness.IsChecked.GetValueOrDefault(true) || (tabFree.IsSelected && checkBoxVisualizeThicknessFreeform.IsChecked.GetValueOrDefault(true)));
				if (ApplicationSettings.BridgeConnectorAllowToothToTooth)
                {
                    if (c.IsToothToToothPossible)
                    {
                        // This only ever shows the tooth-to-tooth icon; nothing here hides it
                        // again.
                        if (ToothToToothConnectorIconPresenter.Visibility == Visibility.Collapsed)
                        {
                            ToothToToothConnectorIconPresenter.Visibility = Visibility.Visible;
                        }
                    }
                }
            } // visualization

            // When a connected part is a reduced part, the anatomic parts of its tooth stop taking
            // mouse hits and are capped at half opacity. An opacity of 0.8 becomes 0.5, while 0.3
            // stays 0.3.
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
                // The connected parts are raised to at least 0.5, so 0.2 becomes 0.5. Their
                // earlier state is saved first.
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

            // Registers the prepared connector with undo/redo after all its visual changes are in
            // place.
            undoRedoControl.UndoRedoControlInformation.AddPart(c, false);
        }

        /// <summary>
        /// The handler is async void, so a UserBreakException is caught here; otherwise it would
        /// escape to the dispatcher.
        /// </summary>
        private async void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try {
            if (m_processor == null || m_isPrepared == false || GetScene() == null)
                return;

            // Tooth selection is turned off on both tabs and is not turned back on in this
            // handler.
            ToothSelectionDisabled = true;
            if (tabFree.IsSelected)
            {
                // SelectionChanged bubbles up from nested selectors, so the prompt appears only
                // for a real tab change on tabControl.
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

                // Every applicable tooth is deselected when the freeform tab opens.
                foreach (Tooth t in m_processor.ApplicableTeeth)
                {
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

        /// <summary>
        /// The handler is empty, so mesh changes reported here cause no action and never set
        /// sendLaterAgainPlease.
        /// </summary>
        private void connector_OnMeshChangedEvent(ViewerObject objThatChanged, bool MeshCoordinateSystemTransformationChanged, bool VertexPositionDataChanged, bool TriangleIndexDataChanged, int MeshChangeIdentifier, ref bool sendLaterAgainPlease)
        {
        }
    }
}
