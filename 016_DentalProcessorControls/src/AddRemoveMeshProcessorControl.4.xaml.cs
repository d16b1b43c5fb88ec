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
using static DentalBaseDotNet.Logging;
using static ConstructionInfoFileXML.Extensions;
using Microsoft.FeatureRecognitionDotNet;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für AddRemoveMeshProcessorControl.xaml
    /// </summary>
    public partial class AddRemoveMeshProcessorControl : IProcessorControl, ICanDropFilesToMainWindow, IAcceptedOrRejected
    {
        #region Class which holds info about a def jaw state (upper, lower, both)
        /// <summary>
        /// A named jaw selection. Name doubles as the translation key used to build a display text
        /// when no explicit description is set.
        /// </summary>
        public class JawType
        {
            #region Static Members
            // Defines
            public static readonly JawType UPPER = new JawType("Jaw.Upper");
            public static readonly JawType LOWER = new JawType("Jaw.Lower");
            public static readonly JawType BOTH = new JawType("Jaw.Both");
            #endregion

            #region Fields, Properties and Constructors
            // Jaw name and what it means
            public string Name { get; set; }

            private string _Description;
            public string Description
            {
                // Return the backing field or construct a string which describes the object
                get
                {
                    // An explicit description wins. An empty string counts as unset and falls
                    // through to the translated text.
                    if (!string.IsNullOrEmpty(_Description))
                        return _Description;
                    // Without a name there is no key to translate, so an empty text is returned
                    // instead of a lookup.
                    if (Name == null)
                        return "";

                    return ConfigBase.Translation[Name];
                }
                // Set the backing field if necessary
                set { _Description = value; }
            }
            
            public JawType(string name)
            {
                Name = name;
            }
            #endregion
        }
        #endregion

        #region Mesh Visualization fo "Generic Visualization Tool"

        /// <summary>
        /// Fades every part that is not being edited. Parts in PartsToModify keep whatever opacity
        /// they already have, and all others are set to 0.3.
        /// </summary>
        private void ApplyToothPartColor(ToothPart p)
        {
            if (PartsToModify.Contains(p))
                return; // Keep partsToModify parts as they are
            else
            {
                p.Opacity = 0.3; // 30% for the rest
            }
        }
        
        #endregion

        #region Main Control Stuff which has generaly nothing to do with adding or removing material
        /// <summary>
        /// Runs when the control loads. The parts list has to be loaded before auto-apply is
        /// switched on.
        /// </summary>
        private async void createAntagonistControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Update the parts list for this control
                await Load(null, null);

                // Auto-apply is enabled only after Load finishes without throwing.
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
            DoWPFUpdateEventsAfterMeshChange(false);
        }

        private static void SetDebugShaderParam(ViewerObject o)
        {
            o.ProcessMeshChangedEvents(true, false);
        }

        private static string DDIFiles<T>(System.IO.FileInfo fi)
        {
            return fi.FullName;
        }

        // For drag&drop
        private static bool LoadAsMesh(DragDropInfo ddInfo)
        {
            // Both extension checks ignore case, so ".DentalCAD" is treated the same as
            // ".dentalcad".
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

        #region ToothPartVisualizer
        // Draws small arrows at x,y,z showing the coordinate system of a selected ToothPart
        public class CoordinateSystemVisualizer : IDisposable
        {
            /// <summary>
            /// Holds the three axis arrows, always in X, Y, Z order. The list is empty after
            /// disposal or when the parameterless constructor is used.
            /// </summary>
            private List<ArrowObject> arrows = new List<ArrowObject>();

            public CoordinateSystemVisualizer()
            {
            }

            /// <summary>
            /// Draws unit-length arrows from location: X is red, Y is green and Z is blue.
            /// </summary>
            public CoordinateSystemVisualizer(Viewer viewer, Vec3 location)
            {
                // Draw the default coordinate system at location with dynamic size
                arrows.Add(viewer.AddArrowMarker(location, location + Vec3.AxisX, System.Drawing.Color.Red));
                arrows.Add(viewer.AddArrowMarker(location, location + Vec3.AxisY, System.Drawing.Color.Green));
                arrows.Add(viewer.AddArrowMarker(location, location + Vec3.AxisZ, System.Drawing.Color.Blue));
            }

            /// <summary>
            /// Disposes the old arrows before drawing new ones so that markers from the previous
            /// location do not stay in the viewer.
            /// </summary>
            public void UpdateChanged(Viewer viewer, Vec3 location)
            {
                arrows.ForEach(a => { a.Dispose(); });
                arrows.Clear();

                // Draw the default coordinate system at location with dynamic size
                arrows.Add(viewer.AddArrowMarker(location, location + Vec3.AxisX, System.Drawing.Color.Red));
                arrows.Add(viewer.AddArrowMarker(location, location + Vec3.AxisY, System.Drawing.Color.Green));
                arrows.Add(viewer.AddArrowMarker(location, location + Vec3.AxisZ, System.Drawing.Color.Blue));
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                // Disposing more than once is harmless, because the list is already empty on a
                // second call.
                arrows.ForEach(a => { a.Dispose(); });
                arrows.Clear();
            }
        }
        #endregion
    }
}
