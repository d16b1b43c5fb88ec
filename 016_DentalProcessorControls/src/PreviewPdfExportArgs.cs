namespace DentalProcessorControls;

/// <summary>Settings and arguments for PDF export. </summary>
public class PreviewPdfExportArgs : EventArgs
{
    /// <summary>Stop export processing. </summary>
    public bool StopExport { get; set; }
}
