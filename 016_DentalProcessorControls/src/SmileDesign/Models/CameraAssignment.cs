namespace DentalProcessorControls.SmileDesign.Models
{
    /// <summary>
    /// The camera a realistic preview image of the report was taken with (kept by <see cref="SmileDesignModel.CameraAssignments"/>).
    /// </summary>
    public class CameraAssignment
    {
    }
}
