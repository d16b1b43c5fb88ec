namespace DentalProcessorControls.TotalProsthesis
{
    /// <summary>
    /// Render effects of the total prosthesis parts while a control edits them.
    /// </summary>
    public static class TotalProsthesisRenderEffectHelper
    {
        /// <summary>
        /// Holds the render effects a control applied to the total prosthesis parts.
        /// </summary>
        public class RenderEffectHolder
        {
        }
    }
}
