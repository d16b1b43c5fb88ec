namespace DentalProcessorControls
{
    using System.Windows;
    using DentalData;

    /// <summary>
    /// A scene opened from a scene file, with the window that shows it (screenshots can be taken of it).
    /// </summary>
    public delegate void ScreenshotCapableSceneOpenedDelegate(Scene scene, FrameworkElement window);
}
