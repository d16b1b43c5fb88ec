using System.Collections.Generic;
using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls.AdjustingOcclusions
{
    /// <summary>
    /// Selection of the parts to adapt with a brush, served by the control that hosts the
    /// adaptation panel.
    /// </summary>
    public interface IAdjustingOcclusionsSelectionWithBrushService
    {
        OcclusionsSelectionWithBrush SelectionWithBrush { get; set; }

        List<ToothPart> ToothPartsToBrush();

        void BackupTextureCoordinates();

        void OnNeighborsModeChanged();
    }
}
