using DentalConfig;
using DentalData;
using DentalGUIHelper.HourGlassHolder;
using System.Windows;

namespace DentalProcessorControls.ImplantPlanning.ApprovalDialog
{
    /// <summary>
    /// Wrapper class around the dialog.
    /// </summary>
    public class ImplantPlanningApprovalDialog
    {
        /// <summary>
        /// Shows the dialog and returns the result.
        /// </summary>
        public static bool Show (Jaw jaw)
        {
            // A null owner is resolved by the two-argument overload.
            return Show(null, jaw);
        }

        /// <summary>
        /// Shows the dialog and returns the result.
        /// </summary>
        public static bool Show (Window owner, Jaw jaw)
        {
            SolverenMessageBox.EnsureVisibleOwner(ref owner);
            // If owner is still null here, the application's main window becomes the owner.
            ImplantPlanningApprovalDialogWindow dialog = new ImplantPlanningApprovalDialogWindow(jaw)
            {
                Owner = owner ?? Application.Current.MainWindow
            };
            // The lock is disposed when ShowDialog returns or throws.
            using (new TemporaryDisabledLock())
            {
                dialog.ShowDialog();
            }
            // ShowDialog blocks until the window closes, so Result is final here.
            return dialog.Result;
        }
    }
}
