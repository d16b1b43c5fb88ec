/*
 * Builds the tooth segment from the current margin spline. It refuses when there is no processor
 * or the margin is too short, keeps or clears the correction depending on the checkbox, closes and
 * locks the margin, and then awaits segment creation. A failure shows the error and unlocks the
 * margin, while success enables undo and switches to the auto tab.
 */
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DentalNesting;
using System.Windows.Media.Effects;
using System.Windows.Markup;
using System.Windows.Shapes;
using DentalBaseDotNet;
using Path = System.IO.Path;

namespace DentalProcessorControls
{
    public partial class CopyAndPasteToothProcessorControl : IProcessorControl, IUndoRedo, ICorrectPlacementInfoBoxViewModel
    {
        public enum ModesType
        {
            COPY,
            MIRROR,
            EXTRACT
        }

        private enum TargetTypesEnum { NONE, SITU, LIBRARYMODEL, WAXUP }

        public async Task<bool> ApplyChangesAsync()
        {
            // Three or fewer control points leave nothing to build, so nothing changes and false
            // is returned.
            if (m_processor == null || m_processor.SegmentMargin.ControlPoints.Count <= 3)
                return false;

            // IsChecked is nullable, and only an explicit false clears the correction, so a null
            // state keeps it.
            if (chkKeepCorrection.IsChecked == false)
                m_processor.ClearCorrection();
            else
                m_processor.StoreWeightToFeatureLabel();


            m_processor.SegmentMargin.ClosedSpline = true;
            m_processor.SegmentMargin.IsActive = false;
            // Both painting flags are reset before segmentation, whatever its outcome.
            segmentationPaintingChanged = false;
            segmentationPaintingChangedSinceLastBackup = false;

            bool pbSuccess = await AsyncAwaitHelper.callFuncAsync(() => m_processor.CreateSegment());
            if (!pbSuccess)
            {
                SolverenMessageBox.Show(m_processor.CreateSegmentError, ConfigBase.Translation["CopyAndPasteToothProcessor.SourceError"], MessageBoxButton.OK, MessageBoxImage.Error);
                // Reactivating the margin lets it be edited again before another try.
                m_processor.SegmentMargin.IsActive = true;
            }
            else
            {
                UndoEnabled = true;
                m_processor.SegmentedTooth.ReapplyRenderEffect();
                SwitchToTab(tabAuto);
            }

            return pbSuccess;
        }
    }
}
