/*
 * Holds update state for the reconstructions view: a DispatcherTimer, whose ticks run on the
 * thread of its dispatcher, the mode used by the last GUI update, and a counter of pending updates
 * from the nesting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using DentalBaseDotNet;
using DentalConfig;
using DentalHelperLib;
using DentalData;
using DentalNesting;
using D = DentalData.Config;

namespace DentalProcessorControls.NestingControls
{
    public partial class NestingGUI
    {
        #region NestingReconstructionsView
        DispatcherTimer _UpdateHeightTimer;
        private bool _LastUpdateGUIByPreformNestingMode;

        #region NestingReconstructionsView.Update...Pending


        int _UpdateGUIFromNestingSoonPending;
        #endregion
        #endregion

    }
}
