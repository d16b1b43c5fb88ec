namespace DentalProcessorControls.SmileDesign.ToothColorPicker
{
    /// <summary>
    /// Colour picking in the scene for the active tooth colour picker: on while a picker is active.
    /// </summary>
    public class SceneColorPicker
    {
        public bool IsColorPicking { get; private set; }

        public void StartColorPicking() => IsColorPicking = true;

        public void StopColorPicking() => IsColorPicking = false;
    }
}
