/*
 * Supplies overlay content controls that show a prototype warning unless configuration hides it.
 * The parameterless constructor chains to the two-flag one with both flags false. The derived
 * controls pass their own hide setting as forceHideWarning.
 */
using DentalConfig;
using DentalGUIHelper;
using System.ComponentModel;
using System.Windows;
using DentalData;

namespace DentalProcessorControls
{
    public class PrototypeOverlayContentControl : OverlayContentControl
    {
        public PrototypeOverlayContentControl()
            : this(false)
        {
        }
        public PrototypeOverlayContentControl(bool forceHideWarning)
            : this(forceHideWarning,  false)
        {
        }
        public PrototypeOverlayContentControl(bool forceHideWarning, bool forceShowWarning)
        {
            // In the designer no overlay is created and no settings are read.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            // forceShowWarning overrides everything. Otherwise the warning appears unless it is
            // forced hidden, hidden globally, or hidden for developer builds while CustomerID is
            // 0.
            if (forceShowWarning || (!forceHideWarning
                && !DentalData.Config.ApplicationSettings.HidePrototypeWarning
                && !(DentalData.Config.ApplicationSettings.HidePrototypeWarningInDeveloperBuilds && DentalData.ApplicationSettingsProviderCAD.CustomerID == 0)))
            {
                Overlay = new PrototypeWarningOverlay(false, DentalData.Config.ApplicationSettings.ImplantPlanningMode);
            }
        }
    }

    public class ModelCreatorPrototypeOverlayContentControl : PrototypeOverlayContentControl
    {
        public ModelCreatorPrototypeOverlayContentControl()
            : base(DentalData.Config.ApplicationSettings.ModelCreatorHidePrototypeWarning)
        {
        }
    }

    public class OrthoPrototypeOverlayContentControl : PrototypeOverlayContentControl
    {
        public OrthoPrototypeOverlayContentControl()
            : base(DentalData.Config.ApplicationSettings.StudyModelHidePrototypeWarning)
        {
        }
    }

}
