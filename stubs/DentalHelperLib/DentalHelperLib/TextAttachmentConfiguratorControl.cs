// Stand-in for the CAD host's DentalHelperLib.TextAttachmentConfiguratorControl: the panel configuring a text attachment on the given parts.
using DentalData;

namespace DentalHelperLib
{
    public class TextAttachmentConfiguratorControl : System.Windows.Controls.UserControl
    {
        public TextAttachmentConfiguratorControl(System.Windows.Window owner, Scene scene, Jaw jaw, List<ToothPart> applicableParts, bool withBackplate, bool previewMode)
        {
            Scene = scene;
            Jaw = jaw;
            ApplicableParts = applicableParts;
        }

        public Scene Scene { get; }

        public Jaw Jaw { get; }

        public List<ToothPart> ApplicableParts { get; }

        public TextAttachment Attachement { get; set; } = new TextAttachment();

        public TextAttachmentTextPropertiesControl TextProperties { get; } = new TextAttachmentTextPropertiesControl();

        public DentalGUIHelper.ValueSlider ThicknessSlider { get; } = new DentalGUIHelper.ValueSlider();

        public DentalGUIHelper.ValueSlider TextSizeSlider { get; } = new DentalGUIHelper.ValueSlider();

        public DentalGUIHelper.ValueSlider BackplateOutwardExtensionSlider { get; } = new DentalGUIHelper.ValueSlider();

        public System.Windows.Controls.CheckBox BackplateEnabledCheckBox { get; } = new System.Windows.Controls.CheckBox();

        public System.Windows.Controls.RadioButton BackplateSnapModeRadioButtonFullSnap { get; } = new System.Windows.Controls.RadioButton();

        public System.Windows.Controls.RadioButton BackplateSnapModeRadioButtonFlatSurfaceSnap { get; } = new System.Windows.Controls.RadioButton();

        public System.Windows.Controls.RadioButton BackplateSnapModeRadioButtonHalfSnap { get; } = new System.Windows.Controls.RadioButton();

        public System.Windows.Controls.RadioButton BackplateSnapModeRadioButtonNoSnap { get; } = new System.Windows.Controls.RadioButton();

        public TextAttachment.SnapMode BackplateSnapMode { get; set; }

        public bool IsBackplateEnabled => BackplateEnabledCheckBox.IsChecked == true;

        // The text placed when the text box is empty.
        public string DefaultText { get; set; } = string.Empty;

        public bool IsLockedForMovement { get; set; }

        public void SetBackplateSettingsVisibility(bool visible)
        {
            System.Windows.Visibility visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            BackplateOutwardExtensionSlider.Visibility = visibility;
            BackplateSnapModeRadioButtonFullSnap.Visibility = visibility;
            BackplateSnapModeRadioButtonFlatSurfaceSnap.Visibility = visibility;
            BackplateSnapModeRadioButtonHalfSnap.Visibility = visibility;
            BackplateSnapModeRadioButtonNoSnap.Visibility = visibility;
        }

        public void Dispose()
        {
            Attachement?.SetVisible(false);
        }
        public bool PreviewMode { get; set; }

        // Whether the configured text makes a valid attachment; the host's text geometry decides, none is made here.
        public bool IsValid { get; set; }
    }
}
