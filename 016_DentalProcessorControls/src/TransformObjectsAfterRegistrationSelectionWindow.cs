using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    /// <summary>
    /// The window in which the user confirms the further objects the DICOM registration moves along; while it is
    /// open the registration waits (the control's PauseAsyncOperation).
    /// </summary>
    public class TransformObjectsAfterRegistrationSelectionWindow : Window
    {
        private TransformObjectsAfterRegistrationSelectionWindow(Scene scene)
        {
            var panel = new StackPanel();
            foreach (var part in scene.ViewerObjects.OfType<ToothPart>())
                panel.Children.Add(new CheckBox { Content = part.NameOverrideForDisplay ?? part.PartTypeForDisplay, IsChecked = true, Tag = part });
            var okButton = new Button { Content = ConfigBase.Translation["OK"] };
            okButton.Click += (s, e) => Close();
            panel.Children.Add(okButton);
            Content = panel;
        }

        // Shows the window over the main window; only one such window is open at a time.
        public static void InitAndShowWindow(RegisterDicomProcessor processor, IProcessorControl processorControl, DentalCADWindow dentalCADWindow, Scene scene, Jaw jaw, DicomScan dicomObject)
        {
            if (processor == null || scene == null || jaw == null || dicomObject == null)
                return;
            foreach (var open in Application.Current?.Windows.OfType<TransformObjectsAfterRegistrationSelectionWindow>().ToList() ?? new List<TransformObjectsAfterRegistrationSelectionWindow>())
                open.Close();
            var window = new TransformObjectsAfterRegistrationSelectionWindow(scene) { Owner = dentalCADWindow };
            window.Show();
        }
    }
}
