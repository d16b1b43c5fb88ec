using System;
using System.Collections.Generic;
using System.Linq;
using DentalGUIHelper;
using DentalProcessors;

namespace DentalProcessorControls
{
    public partial class ConnectorProcessorControl
    {
        /// <summary>
        /// Whether the connectors of the teeth keep their size constraints (the merge and freeform steps call this on their
        /// bridges; no file held it). When they do not and showErrors is set, the faulty connectors are named to the user (in the
        /// session log in auto-run mode). Under a hard block the bridges count as invalid; otherwise only the warning is given.
        /// </summary>
        public static bool FindBridgesWithInvalidConstraints(List<Tooth> teeth, List<ConnectorProcessor.BridgeWithLength> bridges, bool showErrors, bool isHardBlock, bool checkMergedMesh, bool drawBridges)
        {
            var faultyConnectors = ConnectorProcessor.CheckConnectorSizeConstraints(teeth, false);
            if (faultyConnectors.Count == 0)
                return true;
            if (showErrors)
                ShowFaultyConnectors(faultyConnectors.Keys);
            return !isHardBlock;
        }

        /// <summary>
        /// Names the connectors that break their size constraints to the user (in the session log in auto-run mode).
        /// </summary>
        private static void ShowFaultyConnectors(IEnumerable<ToothPart> faultyConnectors)
        {
            string message = ConfigBase.Translation["DentalProcessors.ConnectorProcessorControl.BridgeLengthConnectorSizeWarning.Text3"];
            foreach (ToothPart part in faultyConnectors)
                message += Environment.NewLine + "-" + part.Name;
            if (Config.ApplicationSettings.AutoRun)
                ErrorReporting.AddSessionEvent(message);
            else
                SolverenMessageBox.Show(message, ConfigBase.Translation["DentalProcessors.ConnectorProcessorControl.BridgeLengthConnectorSizeWarning.Title"]);
        }
    }
}
