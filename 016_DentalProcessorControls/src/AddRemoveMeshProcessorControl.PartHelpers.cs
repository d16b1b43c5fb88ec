/*
 * Small helpers for the mesh add/remove control. They dim the tooth parts that are not being
 * modified, load the parts list when the control loads, and pass mesh-change notifications on.
 * They also read the path, part type and mesh-or-not decision from dropped files.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Linq;
using System.Collections.Generic;


using Microsoft.Win32;

using DentalGUIHelper;
using DentalData;
using DentalBaseDotNet;
using DentalProcessors;
using DentalHelperLib;
using DentalConfig;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für AddRemoveMeshProcessorControl.xaml
    /// </summary>
    public partial class AddRemoveMeshProcessorControl : IProcessorControl, ICanDropFilesToMainWindow, IAcceptedOrRejected
    {
        #region Mesh Visualization fo "Generic Visualization Tool"

        private void ApplyToothPartColor(ToothPart p)
        {
            // Parts in the modify list keep whatever opacity they already have. Only the others
            // are dimmed, so calling this again never changes them.
            if (PartsToModify.Contains(p))
                return; // Keep partsToModify parts as they are
            else
            {
                p.Opacity = 0.3; // 30% for the rest
            }
        }
        
        #endregion

        #region Main Control Stuff which has generaly nothing to do with adding or removing material
        private async void createAntagonistControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Update the parts list for this control
                await Load(null, null);

                // This runs only when Load finishes without a UserBreakException. A cancelled load
                // is swallowed and leaves auto-apply unchecked.
                checkBoxAutoApply.IsChecked = true;
            }
            catch (UserBreakException)
            {
            }
        }
        #endregion


        // Look that other things update their states correctly
        private void UpdateAfterMeshChange()
        {
            // Passes false through to the shared WPF update routine.
            DoWPFUpdateEventsAfterMeshChange(false);
        }

        private static void SetDebugShaderParam(ViewerObject o)
        {
            o.ProcessMeshChangedEvents(true, false);
        }

        private static string DDIFiles<T>(System.IO.FileInfo fi)
        {
            // The type argument has no effect on the result, which is always the absolute path.
            return fi.FullName;
        }

        // For drag&drop
        private static bool LoadAsMesh(DragDropInfo ddInfo)
        {
            // Both sides are lowercased, so ".DentalCAD" also matches. Any other extension is not
            // loaded as a mesh.
            return ddInfo.FileInfo.Extension.ToLowerInvariant() == ".dentalcad" || ddInfo.FileInfo.Extension.ToLowerInvariant() == ".implantplanningscene";
        }

        // For drag&drop
        private static ToothPartType LoadAsPartType(DragDropInfo ddInfos)
        {
            return ddInfos.LoadAsPartType;
        }

        // For drag&drop
        private static string MeshFileName(DragDropInfo ddInfo)
        {
            return ddInfo.FileInfo.FullName;
        }

    }
}
