/*
 * NestingGUIClosed is a public field, not declared with the event keyword, so any code holding the
 * control can assign or replace it outright.
 */
using System.Windows;
using System.Windows.Controls;

using DentalBaseDotNet;
using DentalData;
using DentalNesting;
using DentalConfig;
using System.Windows.Threading;
using D = DentalData.Config;
namespace DentalProcessorControls.NestingControls
{
    public partial class NestingGUI
    {
        public NestingGUIClosedEvent NestingGUIClosed;

        #region Tools

        #endregion
    }
}
