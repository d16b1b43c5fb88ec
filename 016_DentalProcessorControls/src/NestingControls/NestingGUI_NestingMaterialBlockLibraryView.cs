/*
 * Declares state for the material-block library view and the library itself: the view instance, a
 * flag set when a machine change occurs during the view's load, a counter tied to closing that
 * view's window, the library object, and a flag recording whether library initialization was
 * called.
 */
using System.Windows;
using System.Windows.Controls;

using DentalData;
using DentalConfig;
using DentalNesting;
using DentalHelperLib;
using DentalBaseDotNet;
using DentalBaseDotNet.CE_Messages;
using D = DentalData.Config;
using GalaSoft.MvvmLight.Messaging;
using ToothData;

namespace DentalProcessorControls.NestingControls
{
    public partial class NestingGUI
    {
        #region NestingMaterialBlockLibraryView

        NestingMaterialBlockLibraryView _NestingMaterialBlockLibraryView;

         #region  NestingMaterialBlockLibraryViewOnLoad Events

        bool _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEventMachineChangedEventHappened = false;
        #endregion


        #region NestingMaterialBlockLibraryViewWindow_Closing events

        /// <summary>
        /// An integer starting at zero rather than a bool, so it can count more than one hold at a
        /// time.
        /// </summary>
        int _NestingMaterialBlockLibraryViewWindow_Closing_NeverAskLockCount = 0;
        #endregion
        #endregion


        #region MaterialBlockLibrary

        MaterialBlockLibrary _MaterialBlockLibrary;
        

        bool _InitMaterialBlockLibraryCalled = false;
        #endregion
    }
}
