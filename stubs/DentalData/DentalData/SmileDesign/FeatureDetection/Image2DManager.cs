// Stand-in for the CAD host's DentalData.SmileDesign.FeatureDetection.Image2DManager: loads 2D images into image parts of the scene.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.FeatureDetection;

public class Image2DManager
{
    public static Image2DManager Instance { get; } = new Image2DManager();

    // Asks for an image file; null when the dialog is cancelled.
    public static Image2DPart LoadImage2DByDialog(string title, Scene scene, string initialDirectory)
    {
        using var dialog = new System.Windows.Forms.OpenFileDialog { Title = title, InitialDirectory = initialDirectory };
        return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? LoadImage2DByFilename(scene, dialog.FileName) : null;
    }

    // The image part of a file; decoding the pixels is the host's texture loader.
    public static Image2DPart LoadImage2DByFilename(Scene scene, string fileName) => new Image2DPart(ToothPartType.Image2D, scene) { FileName = fileName };

    // Takes a picture with a connected camera; no camera is connected here, so no image is taken and the callback is not called.
    public void LoadImageFormCamera(System.Windows.Window owner, Scene scene, Jaw jaw, string projectDir, string projectName, Action<Image2DPart, Scene, Jaw> imageTaken) { }
}
