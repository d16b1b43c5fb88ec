/*
 * Holds the nesting queue state: the queue itself, its view, a flag recording whether queue
 * initialization was called, and a machine descriptor remembered for warnings.
 */
using System.Windows;
using System.Windows.Controls;

using DentalData;
using DentalConfig;
using DentalNesting;
using DentalHelperLib;
using DentalBaseDotNet;
using D = DentalData.Config;
using DentalGUIHelper;
using DentalProcessors;
namespace DentalProcessorControls.NestingControls
{
    public partial class NestingGUI
    {
        #region NestingQueue

        #region Related
        MachineDescriptor _LastWarningDoneMachineDescriptor;
        #endregion



        #region Fields

        NestingQueueView _NestingQueueView;

        NestingQueue _NestingQueue;

        bool _InitNestingQueueCalled;

        #endregion
        #endregion

    }
}
