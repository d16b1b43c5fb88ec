using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls
{
    /// <summary>
    /// The connector multi-view mode of the connector control: a tool window beside the main window that follows one
    /// active connector at a time; edits of the connector control then apply to that connector only.
    /// </summary>
    public class ConnectorViews : UserControl, IDisposable
    {
        public delegate void ActiveConnectorChangedHandler(ConnectorViews sender, ConnectorPart oldConnector, ConnectorPart newConnector);

        public event ActiveConnectorChangedHandler ActiveConnectorChanged;

        private readonly double _windowOpeningXOffset;
        private DentalHelperLib.DentalToolWindow _toolWindow;
        private ConnectorPart _activeConnector;
        private ConnectorPart _lastActiveConnector;
        private ScaleSettings _viewerGridSettings;

        public ConnectorViews(ConnectorProcessorControl control, Scene scene, Jaw jaw, double windowOpeningXOffset)
        {
            _windowOpeningXOffset = windowOpeningXOffset;
        }

        /// <summary>While set, the views are not redrawn (several changes are made in a row).</summary>
        public bool RedrawDisabled { get; set; }

        /// <summary>The teeth of the active connector, or of the last active one while none is active.</summary>
        public List<Tooth> ActiveConnectorOrLastTeeth { get; private set; }

        public ConnectorPart GetActiveConnector() => _activeConnector;

        public ConnectorPart GetActiveOrLastActiveConnector() => _activeConnector ?? _lastActiveConnector;

        public void SetActiveConnector(ConnectorPart connector, bool forceUpdate)
        {
            ConnectorPart old = _activeConnector;
            if (old == connector && !forceUpdate)
                return;
            _activeConnector = connector;
            if (connector != null)
            {
                _lastActiveConnector = connector;
                ActiveConnectorOrLastTeeth = new List<Tooth>(connector.Teeth);
            }
            IsEnabled = connector != null || _lastActiveConnector != null;
            ActiveConnectorChanged?.Invoke(this, old, connector);
        }

        /// <summary>Drops the connectors the views show (they are recreated or disposed); the last teeth stay known.</summary>
        public void DestroyConnectorData()
        {
            _activeConnector = null;
            _lastActiveConnector = null;
        }

        public void UpdateSecondaryViewsViewerGridSettings(ScaleSettings settings)
        {
            _viewerGridSettings = settings;
        }

        /// <summary>Opens the views in a tool window of the main window, moved right by the opening offset.</summary>
        public void AddToMainWindow(DentalCADWindow mainWindow)
        {
            if (mainWindow == null || _toolWindow != null)
                return;
            _toolWindow = mainWindow.OpenToolWindow(this);
            if (_toolWindow != null && _windowOpeningXOffset != 0)
                _toolWindow.Left = mainWindow.Left + _windowOpeningXOffset;
        }

        /// <summary>Turns the scene to the connector: it becomes the rotation centre and is zoomed to.</summary>
        public static void SetConnectorSideView(Scene scene, ConnectorPart connector)
        {
            if (scene == null || connector == null)
                return;
            scene.SetRotationCenter(connector.BoundingBox.Center);
            scene.ZoomOutUntilFullyVisible(connector.BoundingBox);
        }

        public void Dispose()
        {
            _toolWindow?.Close();
            _toolWindow = null;
            _activeConnector = null;
        }
    }
}
