// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningProcessorControlBase, the base of the implant planning processor controls.
using DentalData;
namespace DentalHelperLib
{
    public abstract class ImplantPlanningProcessorControlBase : IProcessorControl
    {
        public DentalData.Scene Scene => GetScene();

        public DentalData.Jaw Jaw => GetJaw();

        // The jaw's (first) DICOM scan.
        public DentalData.DicomScan DicomObject => GetJaw()?.DicomHeadScans.FirstOrDefault();

        // Opens the control in a host; the host window places it in a panel of its own.
        protected ControlHost AddControlHost(System.Windows.FrameworkElement control)
        {
            var host = new ControlHost(control);
            new System.Windows.Controls.Grid().Children.Add(host);
            return host;
        }

        // Restores the visibility the control changed.
        protected virtual void ShutDownImplantProcessorControl()
        {
            RestoreVisibilityFlags();
        }

        // Whether the libraries of the implants in the jaw fail their check: true (the step stops) when one of them is unsigned.
        protected Task<bool> CheckUsedLibrariesOnStartup()
        {
            var entries = (GetJaw()?.Teeth ?? new List<Tooth>())
                .Select(t => t.ImplantConfigs?.ImplantForImplantPlanningConfig?.SelectedLibraryEntry)
                .Where(e => e != null);
            return Task.FromResult(entries.Any(e => !ImplantLibrary.IsSigned(e, true)));
        }
    }
}
