/*
 * Computes the occlusal plane of a device model as a CPlane. The model is checked for NaN or
 * infinite plane, pivot and matrix values, NaN angles and height, and missing rotation axes. The
 * supplied device service then provides a matrix, and the plane through the origin with normal Z
 * is transformed by it.
 */
using System;
using DentalConfig;

using DentalBaseDotNet;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice
{
    public sealed class DefineOcclusalPlaneToolGetOcclusalPlaneService : IDefineOcclusalPlaneToolGetOcclusalPlaneService
    {
        private static readonly DefineOcclusalPlaneToolGetOcclusalPlaneService m_DefaultInstance = new DefineOcclusalPlaneToolGetOcclusalPlaneService();

        private DefineOcclusalPlaneToolGetOcclusalPlaneService() { }

        public static DefineOcclusalPlaneToolGetOcclusalPlaneService DefaultInstance
        {
            get => m_DefaultInstance;
        }

        public CPlane GetOcclusalPlaneAsCPlane(ProstheticPlaneRegistrationDeviceModel model, IProstheticPlaneRegistrationDeviceService service)
        {
            ArgumentNullException.ThrowIfNull(model);
            ArgumentNullException.ThrowIfNull(service);

            // Unlike the copy service, this check tests the rotation axes for null before their
            // pivots are read.
            if (model.OcclusalPlane.Normal.isNaN_Or_Infinity ||
                model.OcclusalPlane.Position.isNaN_Or_Infinity ||
                model.OcclusalPlane.PivotPoint.isNaN_Or_Infinity ||
                double.IsNaN(model.CurrentAngleBPInDeg) ||
                double.IsNaN(model.CurrentAngleCEInDeg) ||
                double.IsNaN(model.OcclusalPlane.CurrentHeight) ||
                model.RotationAxisBP == null ||
                model.RotationAxisCE == null ||
                model.RotationAxisBP.PivotPoint.isNaN_Or_Infinity ||
                model.RotationAxisCE.PivotPoint.isNaN_Or_Infinity ||
                model.MatrixToWorld.isNaN_Or_Infinity)
            {
                throw new ArgumentException("model data is corrupt");
            }

            // The result depends entirely on this matrix, since the starting plane is always the
            // fixed XY plane at the origin.
            var occlusalPlaneToModelMatrix = service.GetOcclusalPlaneToGlobalCoordinatesMatrix(model);
            var plane = new CPlane(Vec3.AxisZ, Vec3.Zero).GetTransformed(occlusalPlaneToModelMatrix);
            return plane;
        }
    }
}
