using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DentalBaseDotNet;
using DentalData;
using DentalData.SmileDesign;
using DentalData.SmileDesign.Helpers;
using DentalProcessorControls.SmileDesign.Models;

namespace DentalProcessorControls.SmileDesign.Utils
{
    /// <summary>
    /// The smile design's own photo integration, used when the smile photo service gives none: the lip line from the
    /// drawn lip curve and the depth range of the photo scene; and the import of the service's smile lines as helpers.
    /// </summary>
    public static class SmileDesignPhotoIntegrationUtils
    {
        /// <summary>
        /// The smile lines cannot be placed on the photo.
        /// </summary>
        public class SmileLinesException : Exception
        {
            public SmileLinesException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// The photo integration of the photo from the model: the lip line of the photo's lip curve (of the face scan's
        /// when the photo is none of the smile design's photos), the lower jaw in place, the far clip at the depth range
        /// from the smile photo back to the retracted one. Null without a lip curve.
        /// </summary>
        public static PhotoIntegrationData GeneratePhotoIntegration(SmileDesignModel model, Scene scene, Image2DPart image)
        {
            HelperLipCurve lipCurve = image != null && (image == model.SmileImage || image == model.RetractedImage) ? model.Helpers.LipCurve : model.Helpers.LipCurveFaceScan;
            lipCurve ??= model.Helpers.LipCurve ?? model.Helpers.LipCurveFaceScan;
            List<Vec3> points = lipCurve?.GetControlPoints();
            if (points == null || points.Count == 0)
                return null;
            model.CalculateDepths();
            return new PhotoIntegrationData
            {
                LipSplinePoints = points.ToList(),
                LowerJawTransform = Matrix4.Identity,
                FarClip = model.SmileImageDepth - model.RetractedImageDepth,
            };
        }

        /// <summary>
        /// Applies the photo integration to the photo: its lower jaw transform is kept on the photo, and the data is stored
        /// as the model's automatic photo integration.
        /// </summary>
        public static void ApplyPhotoIntegration(PhotoIntegrationData pid, SmileDesignModel model, Scene scene, Jaw jaw, Image2DPart image, bool applyLowerJawTransform, bool storeAsAutomaticData)
        {
            if (applyLowerJawTransform)
                image.SetMeshData_Matrix4(SmileDesignSmilePhotoService.DataKeyLowerJawTransform, pid.LowerJawTransform);
            if (storeAsAutomaticData)
                model.StoreAutomaticPhotoIntegrationData(pid);
        }

        /// <summary>
        /// The smile lines of the photo as JSON, angles in radians: those the smile photo service found on the photo,
        /// else the model's; inside a SmileLinesRoot when smileLinesRoot is set. Null without smile lines.
        /// </summary>
        public static string ConvertSmileLinesToJson(SmileDesignModel model, Image2DPart image, bool smileLinesRoot)
        {
            Task<SmileLines> task = model.SmilePhotoService?.GetSmileLinesTask(image);
            SmileLines smileLines = task != null && task.Status == TaskStatus.RanToCompletion ? task.Result : null;
            smileLines ??= model.GetSmileLines();
            if (smileLines == null)
                return null;
            smileLines = smileLines.CloneDeep();
            smileLines.ConvertAnglesFromDegToRad();
            return smileLinesRoot
                ? JsonConvert.SerializeObject(new SmileLinesRoot { SmileLines = smileLines }, Formatting.Indented)
                : JsonConvert.SerializeObject(smileLines, Formatting.Indented);
        }

        /// <summary>
        /// Places the smile lines on the photo as helpers. The host's smile lines carry no line the helpers could be
        /// placed on here, so they cannot be imported: SmileLinesException, after which the caller places the
        /// standard helpers from the eyes.
        /// </summary>
        public static void ImportSmileLines(SmileLines smileLines, SmileDesignModel model, Image2DPart image)
        {
            throw new SmileLinesException("The smile lines hold no line to place on the photo.");
        }
    }
}
