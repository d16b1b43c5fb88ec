using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors.Models.Interface.ToothPlacement;

 /// <summary>
/// Service used for visualizing the default upper and lower bows as a starting point in teeth placement.
/// </summary>
public interface IToothBowVisualizationService
{
    /// <summary>
    /// VisualizationTime is in milliseconds and 0 keeps the bows visible. For example, 3000 shows
    /// them for three seconds. Location places the bow models in the scene and is separate from the
    /// two bow transformations.
    /// </summary>
    void VisualizeToothBowWithLibraryModels(Scene scene, ToothBowVisualizationParameters parameters);
    /// <summary>
    /// Gives a starting parameter set. Because the record is nested in this interface, outside code
    /// names it IToothBowVisualizationService.ToothBowVisualizationParameters and can adjust it
    /// with a with-expression.
    /// </summary>
    ToothBowVisualizationParameters DefaultParameters();
    
    
    /// <param name="VisualizationTime">Number of milliseconds visualization will remain visible (0 for infinite).</param>
    /// <param name="ToothLibraryToUse">Library from which to fetch upper and lower library teeth models.</param>
    /// <param name="Location">
    /// Location at which the upper and lower bow models will live in the scene.
    /// This is NOT the matrix TO which the upperBowModel and the original scene bow matrices for the lower and upper bow are transformed!
    /// </param>
    /// <param name="LowerToothBow">Lower bow to do the visualization for.</param>                  
    /// <param name="UpperToothBow">Upper bow to do the visualization for.</param>
    /// <param name="WritePositionTopValues">
    /// Meta-data flag that tells the Tooth placement to change from 
    /// </param>
    /// <param name="ArticulatorPlaneNormal">Vector defining the point of view from which direction the tooth bow perspective will be changed to the </param>
    public record ToothBowVisualizationParameters(
        int VisualizationTime,
        string ToothLibraryToUse,
        Matrix4? Location,
        Matrix4 LowerBowTransformation,
        Matrix4 UpperBowTransformation,
        ToothBow LowerToothBow,
        ToothBow UpperToothBow,
        bool WritePositionTopValues,
        Vec3 ArticulatorPlaneNormal);
}
