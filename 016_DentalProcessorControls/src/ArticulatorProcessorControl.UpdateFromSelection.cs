/*
 * Refreshes the articulator from the current selection, then flags the processor's parameters as
 * changed, treating a user break as a normal exit.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading.Tasks;
using DentalNesting;

namespace DentalProcessorControls
{
    public partial class ArticulatorProcessorControl : IProcessorControl, IAcceptedOrRejected
    {
        private async Task<bool> UpdateArticulatorFromSelectionAndSetParameterChanged()
        {
            try
            {
                await this.UpdateArticulatorFromSelection(this);
                // Runs only when the awaited update finishes without a UserBreakException.
                this.m_processor.setParameterChanged(true);
                return true;
            }
            catch (UserBreakException e)
            {

            }

            // Reached after a user break, so callers get true whether or not the update finished.
            return true;
        }
    }
}
