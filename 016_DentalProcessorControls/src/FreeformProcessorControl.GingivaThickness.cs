/*
 * Runs the freeform processor's gingiva adaptation to thimble crowns while the control is disabled
 * and an hourglass is shown, then returns the resulting tooth parts, or null. The
 * gingiva-thickness visualization flag is off during the run and is restored afterwards, whatever
 * the outcome.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalNesting;
using DentalProcessors;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WPFToothSelectionControlv2;

namespace DentalProcessorControls
{
    /// <summary>
    /// Lógica de interacción para FreeformProcessorControl.xaml
    /// </summary>
    public partial class FreeformProcessorControl : IProcessorControl, ICanDropFilesToMainWindow
    {
        public async Task<List<ToothPart>> runGingivaThicknessFn()
        {
            // Only a FreeformVirtualWaxUpBaseProcessor can run this; any other processor, or none,
            // gives null.
            var freeformProcessor = m_processor as FreeformVirtualWaxUpBaseProcessor;
            if (freeformProcessor == null)
            {
                return null;
            }
            var aw = AsyncAwaitHelper;

            this.IsEnabled = false;
            // A null flag counts as off, so it is restored as false.
            var oldState = freeformProcessor.GingivaThicknessVisualizationEnabled ?? false;
            try
            {
                freeformProcessor.GingivaThicknessVisualizationEnabled = false;//we do not want to apply the highlight here
                aw.ShowHourGlass(Window.GetWindow(this), true, ConfigBase.Translation["GingivaAdaptToThimbleCrown"], closePossible: true);
                var result = await aw.callFuncAsync(() =>
                {
                    return freeformProcessor.runGingivaAapterToTCsFunction();
                });
                return result;
            }
            catch (UserBreakException)
            { }
            finally
            {
                aw.HideHourGlass();
                freeformProcessor.GingivaThicknessVisualizationEnabled = oldState;
                this.IsEnabled = true;
            }
            // Reached only after a UserBreakException is swallowed; other exceptions still
            // propagate once the finally block has restored state.
            return null;
        }
    }
}
