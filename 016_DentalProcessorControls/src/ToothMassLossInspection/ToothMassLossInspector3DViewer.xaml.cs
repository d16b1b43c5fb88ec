/*
 * User control that hosts a 3D viewer for tooth mass loss inspection: the constructor loads the
 * XAML, then takes the ViewerHost from the control's resources, and Dispose releases that host.
 */
#region using
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using DentalBaseDotNet;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.Utility;
using System.Windows.Forms;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;
using TextBox = System.Windows.Controls.TextBox;
#endregion

namespace DentalProcessorControls.ToothMassLossInspection
{
    /// <summary>
    /// Interaction logic for ToothMassLossInspector3DViewer.xaml
    /// </summary>
    public partial class ToothMassLossInspector3DViewer : UserControl, IDisposable
    {
        public ViewerHost ViewerHost;
        
        public ToothMassLossInspector3DViewer()
        {
            InitializeComponent();

            // FindResource needs InitializeComponent to have run first and throws if no
            // "viewerHost" key is found; the as-cast leaves null for another type, which Dispose
            // allows.
            ViewerHost = FindResource("viewerHost") as ViewerHost;
        }
        
        public void Dispose()
        {
            ViewerHost?.Dispose();
        }
    }
}
