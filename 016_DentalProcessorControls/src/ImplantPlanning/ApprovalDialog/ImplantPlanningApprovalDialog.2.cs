/*
 * Shows a modal approval window for the given jaw and returns its result, picking as owner a
 * window already shown as a dialog when no owner is given.
 */
using System;
using System.Reflection;
using System.Windows;
using DentalData;
using DentalGUIHelper;

namespace DentalProcessorControls.ImplantPlanning.ApprovalDialog
{
    public class ImplantPlanningApprovalDialog
    {
        public static bool Show(Jaw jaw)
        {
            return Show(null, jaw);
        }
        public static bool Show(Window owner, Jaw jaw)
        {
            // The search runs only when more than one window is open; otherwise the owner falls
            // back to the main window.
            if (owner == null && Application.Current.Windows.Count > 1)
            {
                foreach (var window in Application.Current.Windows)
                {
                    var w = window as Window;
                    if (w != null)
                    {
                        try
                        {
                            // Reads a private field of Window by reflection; any exception skips
                            // that window, and the loop does not stop at the first match.
                            var showingAsDialog = (bool)typeof(Window).GetField("_showingAsDialog", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(w);
                            if (showingAsDialog)
                                owner = w;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            var win = new ImplantPlanningApprovalDialogWindow(jaw) { Owner = owner ?? Application.Current.MainWindow };
            // The lock is disposed only after ShowDialog returns, when the dialog closes.
            using (new HourGlassHolder.TemporaryDisabledLock())
                win.ShowDialog();
            return win.Result;
        }
    }
}
