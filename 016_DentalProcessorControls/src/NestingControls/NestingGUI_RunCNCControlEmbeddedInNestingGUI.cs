/*
 * Keeps state for running CNC from inside the nesting GUI and for an extreme compact mode: the
 * embedded RunCNCControl, a public switch seeded from settings, a mode flag, and nullable slots
 * for the machine label's visibility, the selector tools setting, and the old maximum width and
 * height.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using DentalData;
using DentalConfig;
using DentalNesting;
using DentalHelperLib;
using DentalBaseDotNet;
using D = DentalData.Config;
using DentalGUIHelper;
using GalaSoft.MvvmLight.Messaging;
using DentalBaseDotNet.CE_Messages;

using DentalProcessors;
using System.Windows.Media.Media3D;
using WeakReferenceT = DentalBaseDotNet.WeakReferenceT<DentalNesting.MaterialBlock>;
using DentalProcessorControls.Tools;

namespace DentalProcessorControls.NestingControls
{
    public partial class NestingGUI
    {
        RunCNCControl _RunCNCControlEmbeddedInNestingGUI;

        public bool NestingRunCNCEmbeddedInNestingGUI = D.ApplicationSettings.NestingRunCNCEmbeddedInNestingGUI;

        bool _InExtremeCompactMode;

        /// <summary>
        /// Each of these four starts null, meaning no value has been stored yet.
        /// </summary>
        Visibility? _InExtremeCompactModetbMachineOnVisibilityBefore = null;
        bool? _InExtremeCompactModeMachineSelectorTools = null;
        double? _InExtremeCompactModeOldMaxWidth = null;
        double? _InExtremeCompactModeOldMaxHeight = null;
    }
}
