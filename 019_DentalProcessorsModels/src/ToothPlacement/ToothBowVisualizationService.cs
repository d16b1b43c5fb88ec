/*
 * Builds default visualization parameters from configuration, loading both tooth bows from their
 * files. It then places a library model for every tooth number on the matching bow and moves it
 * into articulator space for a limited display time. With WritePositionTopValues set, it also
 * computes a top position per tooth, marks it with a red sphere, and saves both bows back to the
 * configured files. The bows in the parameters are changed in place by the visualization.
 */
using System.Linq;
using DentalBaseDotNet;
using DentalData;
using DentalProcessors.Models.Interface.Articulator;
using DentalProcessors.Models.Interface.ToothPlacement;

namespace DentalProcessors.Models.ToothPlacement;

internal class ToothBowVisualizationService : IToothBowVisualizationService
{
    private readonly ILoadToothModelService _loadToothModelService;
    private readonly IArticulatorAutoRegistrationConfigService _configService;

    public ToothBowVisualizationService(ILoadToothModelService _loadToothModelService, IArticulatorAutoRegistrationConfigService _configService)
    {
        this._loadToothModelService = _loadToothModelService;
        this._configService = _configService;
    }

    /// <summary>
    /// Each call loads both bows again from file. Location is null, so no extra placement is
    /// applied, and the articulator plane normal is Z.
    /// </summary>
    public IToothBowVisualizationService.ToothBowVisualizationParameters DefaultParameters()
    {
        var visualizationTime = _configService.ToothBowDebugVisualizationTime;
        var toothLibraryToUse = "generic";
        Matrix4? location = null;

        var lowerBowTransformation = _configService.LowerToothBowToArticulator;
        var upperBowTransformation = _configService.UpperToothBowToArticulator;

        var upperToothBow = _loadToothModelService.LoadToothBow(_configService.UpperToothBowFilePath);
        var lowerToothBow = _loadToothModelService.LoadToothBow(_configService.LowerToothBowFilePath);

        var writeTopPos = _configService.ShowToothBowDebugVisualization_UpdateToothBowWithCalculatedValues;
        var normal = Vec3.AxisZ;

        return new IToothBowVisualizationService.ToothBowVisualizationParameters(visualizationTime,                    
                    toothLibraryToUse,
                    location,
                    lowerBowTransformation,
                    upperBowTransformation,
                    lowerToothBow,
                    upperToothBow,
                    writeTopPos,
                    normal);
    }

    /// <summary>
    /// A new Tooth is made for each known tooth number. Its library model comes from the default
    /// file name of the chosen library and is added to that tooth before placement.
    /// </summary>
    public void VisualizeToothBowWithLibraryModels(Scene scene, IToothBowVisualizationService.ToothBowVisualizationParameters parameters)
    {
        var toothNumbers = ToothSorter.AllToothNumbers;
        var teethToUse = toothNumbers.Select(toothNumber => new Tooth(toothNumber));

        foreach (var tooth in teethToUse)
        {
            var toothBow = tooth.IsUpper == true ? parameters.UpperToothBow : parameters.LowerToothBow;
            var toothModel = _loadToothModelService.LoadLibraryModelFromFile(ToothPartType.ToothLibraryModel,
                scene,
                _loadToothModelService.GetDefaultModelFilename(tooth, tooth.ToothNumber, parameters.ToothLibraryToUse), tooth.ToothNumber);

            tooth.AddPart(toothModel);
            
            // this places the model first on the bow, so we get the position
            _loadToothModelService.PlaceBowModel(toothModel, tooth, toothBow, false);

            // The bow-to-articulator transform of the upper or lower bow, taken from the tooth's
            // side.
            var transformation = tooth.IsUpper == true ? parameters.UpperBowTransformation : parameters.LowerBowTransformation;

            if (parameters.Location.HasValue)
            {
                // With a location, the transform is further multiplied by the inverse of the Artex
                // plane transformation and then by that location.
                transformation *= _configService.TransformationToArticulatorPlaneArtex.Inverse() * parameters.Location.Value;
            }

            // Runs before the model is moved, so the projected point stays in bow coordinates. The
            // bow position is projected onto the plane of the model's XY-oriented box for the
            // given normal, stored as PositionTop, and drawn at its transformed place.
            if (parameters.WritePositionTopValues)
            {
                var pos = toothBow[tooth.ToothNumber].Position;

                var faceToMiddlePos = toothModel.GetBoundingBoxO_XY(parameters.ArticulatorPlaneNormal).GetPlane(parameters.ArticulatorPlaneNormal).projectPoint(pos);

                toothBow[tooth.ToothNumber].PositionTop = faceToMiddlePos;

                scene.AddSphereMarker(transformation * faceToMiddlePos, 0.5, System.Drawing.Color.Red).NumberOfMillisecondsUntilObjectIsRemovedFromViewer = parameters.VisualizationTime;
            }

            // The transformation is appended to the placement on the bow and then baked into the
            // mesh and the part axes.
            toothModel.MatrixToWorld *= transformation;
            toothModel.ApplyTransformationToMeshAndToothPartAxes();

            toothModel.IsAddedToViewer = true;
            toothModel.Visible = true;
            // The model is removed from the viewer after the configured time.
            toothModel.NumberOfMillisecondsUntilObjectIsRemovedFromViewer = parameters.VisualizationTime;
        }

        // Saved once, after the loop, so both files contain every tooth's updated PositionTop.
        if (parameters.WritePositionTopValues)
        {
            parameters.LowerToothBow.SaveToFile(_configService.LowerToothBowFilePath);
            parameters.UpperToothBow.SaveToFile(_configService.UpperToothBowFilePath);
        }
    }
}
