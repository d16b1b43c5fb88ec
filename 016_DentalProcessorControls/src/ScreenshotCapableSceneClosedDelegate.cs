namespace DentalProcessorControls
{
    using DentalData;

    /// <summary>
    /// A scene opened from a scene file was closed.
    /// </summary>
    public delegate void ScreenshotCapableSceneClosedDelegate(Scene scene);
}
