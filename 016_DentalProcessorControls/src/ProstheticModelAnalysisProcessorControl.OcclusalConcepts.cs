/*
 * Adds to the partial processor control a private enumeration naming two occlusal concepts, canine
 * guidance and balanced occlusion.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ProstheticModelAnalysisProcessorControl.xaml
    /// </summary>
    public partial class ProstheticModelAnalysisProcessorControl : IProcessorControl, IHotkeyHandler
    {
        #region Classes

        private enum OcclusalConcepts
        {
            /// <summary>
            /// Being first with no explicit value, this is 0, so it is the default of any unset
            /// field of this type.
            /// </summary>
            CanineGuidance,
            BalancedOcclusion
        }
        #endregion
    }
}
