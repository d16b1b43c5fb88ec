using System;

namespace DentalProcessorControls.AdjustingOcclusions
{
    /// <summary>
    /// Services the adaptation panel of the freeform control uses.
    /// </summary>
    public interface IAdjustingOcclusionsServices : IDisposable
    {
    }

    public class AdjustingOcclusionsServices : IAdjustingOcclusionsServices
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Selection of the parts to adapt with a brush, served by the freeform control.
    /// </summary>
    public interface IAdjustingOcclusionsSelectionWithBrushService
    {
        DentalHelperLib.OcclusionsSelectionWithBrush SelectionWithBrush { get; set; }

        System.Collections.Generic.List<DentalData.ToothPart> ToothPartsToBrush();

        void BackupTextureCoordinates();

        void OnNeighborsModeChanged();
    }
}
