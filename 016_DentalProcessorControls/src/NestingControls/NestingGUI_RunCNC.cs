/*
 * Holds CNC-run state: a flag marking whether a slot-selection update is running, and the CNC view
 * control, stored in a field that shares its type's name.
 */
using System.Windows;
using System.Windows.Controls;

using DentalBaseDotNet;
using DentalData;
using DentalNesting;
using DentalConfig;

using System.Windows.Threading;
using D = DentalData.Config;

using WeakReferenceT = DentalBaseDotNet.WeakReferenceT<DentalNesting.MaterialBlock>;
using System.Windows.Media.Media3D;
using DentalNesting.CNCControl;
using DentalProcessorControls.Tools;
namespace DentalProcessorControls.NestingControls
{
    public partial class NestingGUI
    {

        #region RunCNC

        bool _UpdateSlotSelectionRunning;

        CNCViewControl CNCViewControl;
        #endregion
    }
}
