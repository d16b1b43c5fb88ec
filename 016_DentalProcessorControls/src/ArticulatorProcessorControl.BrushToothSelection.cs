/*
 * Handles a tooth selection made with the brush while the articulator is active. It does nothing
 * when there is no processor or when the processor is in auto-articulator mode. Otherwise it
 * updates the articulator from the selection, keeps the parts' deform widths across that update,
 * and hands the parts to the brush selection together with a texture channel.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;


using AForge.Video;
using AForge.Video.DirectShow;

using DentalHelperLib;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalProcessors;
using System.Windows.Media.Media3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using System.Windows.Input.StylusPlugIns;
using GalaSoft.MvvmLight.Command;
using System.Windows.Media.Converters;
using System.Windows.Controls.Primitives;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace DentalProcessorControls
{
    public partial class ArticulatorProcessorControl : IProcessorControl, IAcceptedOrRejected
    {
        /// <summary>
        /// Because this is async void, it runs on the UI thread up to the await and then resumes
        /// there. Any exception other than UserBreakException is not caught here and escapes to the
        /// dispatcher.
        /// </summary>
        private async void OnToothSelectionChangedByBrush(object sender, SelectionChangedEventArgs e)
        {
            // A UserBreakException from the update or from UseModel ends the handler quietly. If
            // the break is thrown inside the update, the restore step never runs, so the deform
            // widths are left as the update set them.
            try
            {
                // The processor and its mode are checked only once, before the await. Nothing is
                // checked again after the update resumes.
                if (m_processor == null || m_processor.AutoArticulatorMode)
                    return;

                BrushSelectionUndoRedo b = new BrushSelectionUndoRedo();
                b.StoreDeformWidthsParallel(m_processor.PossibleParts.Cast<ViewerObject>().ToList());

                // Updating the articulator may change the parts' deform widths. They are saved
                // before the update and restored afterward so the brush selection keeps them.
                await UpdateArticulatorFromSelection(null);

                b.RestoreDeformWidthsParallel(m_processor.PossibleParts.Cast<ViewerObject>().ToList());

                // The last argument tells the brush selection whether any tooth selection exists
                // yet.
                ArticulatorToothSelectionWithBrush.UseModel(m_processor.PossibleParts, ((IProcessor)m_processor).GetJaw().ArticulatorUseModelPartsAsScanData, ArticulatorToothSelection.ArticulatorToothSelectionWithBrushSelectedPartsOnlyTextureChannel, toothselection == null);
            }
            catch (UserBreakException)
            {

            }
        }
    }
}
