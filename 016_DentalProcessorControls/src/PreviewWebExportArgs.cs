namespace DentalProcessorControls;

using DentalHelperLib;

/// <summary>Settings and arguments for Web export. </summary>
public class PreviewWebExportArgs : EventArgs
{
    /// <summary>Current scene. </summary>
    public DentalData.Scene Scene { get; set; }

    /// <summary> Scene's Jaw. </summary>
    public DentalData.Jaw Jaw { get; set; }

    /// <summary>Export result. </summary>
    public DentalConfig.OpResult<WebGLWriteResult> Result { get; set; } = DentalConfig.OpResult.FromSuccess<WebGLWriteResult>();
}
