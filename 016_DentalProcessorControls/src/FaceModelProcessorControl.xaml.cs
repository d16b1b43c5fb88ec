/*
 * Declares a face-model processor control that adds nothing of its own and takes all behaviour
 * from FreeformProcessorControl.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalNesting;
using DentalProcessors;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Concurrent;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WPFToothSelectionControlv2;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for FaceModelProcessorControl.xaml
    /// </summary>
    public partial class FaceModelProcessorControl : FreeformProcessorControl
    {
        /// <summary>
        /// Does no setup of its own, so only the base class's parameterless constructor runs.
        /// </summary>
        public FaceModelProcessorControl()
        {
        }
    }
}
