// Stand-in for the CAD host's Image2DManager: loads 2D images into image parts of the scene, with the helpers of a jaw's 2D images.
// One class: the smile design names it by its namespace, the add/remove mesh control by its short name.
using DentalBaseDotNet;
using DentalProcessors;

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

    // Adds the image to the jaw and the scene and returns the part that is shown.
    public static Image2DPart AddImage2DToScene(Scene scene, Jaw jaw, Image2DPart image, bool select)
    {
        if (image == null)
            return null;
        if (!jaw.AllParts.Contains(image))
            jaw.AllParts.Add(image);
        scene.AddObject(image);
        return image;
    }

    // Takes a picture with a connected camera; no camera is connected here, so no image is taken and the callback is not called.
    public void LoadImageFormCamera(System.Windows.Window owner, Scene scene, Jaw jaw, string projectDir, string projectName, Action<Image2DPart, Scene, Jaw> imageTaken) { }

    // The processor that cuts the image, on the teeth that hold it.
    public static Load2DImageProcessor GetLoad2DImageProcessor(Jaw jaw, Image2DPart image)
    {
        return new Load2DImageProcessor { Teeth = image.Teeth.ToList() };
    }

    // The host sets the image's display settings; nothing is drawn here.
    public static void SetImageAppearance(Image2DPart image)
    {
    }

    // The clicks along a spline's control points, each a ray along the viewing direction.
    public static List<PolygonSelectionClick> PolygonSelectionClickFromSpline(Scene scene, SplineCurveDrawingInterface spline)
    {
        var direction = spline.Viewer?.ViewAxisZ ?? Vec3.AxisZ;
        return spline.ControlPoints.Select(p => new PolygonSelectionClick { ClickRay = new Ray(p, direction) }).ToList();
    }

    // The same camera picture with a callback that takes the image only.
    public void LoadImageFormCamera(System.Windows.Window owner, Scene scene, Jaw jaw, string projectDir, string projectName, Action<Image2DPart> imageTaken) { }

    // A new part of the image's file in place of the image (its placement undone); the caller swaps the parts.
    public static Image2DPart ResetImage(Scene scene, Jaw jaw, Image2DPart image) => LoadImage2DByFilename(scene, image.FileName);
}
