using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls.SmileDesign.ViewerObjects
{
    /// <summary>
    /// Measures the parts in the scene's view plane: each part's width and height in mm, kept on the
    /// part as its measurement text while the tool lives; Dispose takes them off again.
    /// </summary>
    public class MeasurementTool : IDisposable
    {
        public const string DataKeyMeasurement = "SmileDesign.Measurement";

        private readonly Scene _scene;
        private readonly List<ToothPart> _parts;

        /// <summary>
        /// The transparency the measurements are shown with.
        /// </summary>
        public double Transparency { get; }

        public MeasurementTool(Scene scene, List<ToothPart> parts, double transparency = 0.0)
        {
            _scene = scene;
            _parts = parts ?? new List<ToothPart>();
            Transparency = transparency;
            _parts.ForEach(Measure);
        }

        private void Measure(ToothPart part)
        {
            if (part?.BoundingBox == null || part.BoundingBox.IsEmpty)
                return;
            List<Vec3> corners = Enumerable.Range(0, 8).Select(part.BoundingBox.GetCorner).ToList();
            double width = corners.Max(c => c.Dot(_scene.ViewAxisRight)) - corners.Min(c => c.Dot(_scene.ViewAxisRight));
            double height = corners.Max(c => c.Dot(_scene.ViewAxisUp)) - corners.Min(c => c.Dot(_scene.ViewAxisUp));
            part.SetMeshData_String(DataKeyMeasurement, width.ToString("0.0") + " x " + height.ToString("0.0"));
        }

        public void Dispose()
        {
            foreach (ToothPart part in _parts)
                part?.SetMeshData_String(DataKeyMeasurement, null);
        }
    }
}
