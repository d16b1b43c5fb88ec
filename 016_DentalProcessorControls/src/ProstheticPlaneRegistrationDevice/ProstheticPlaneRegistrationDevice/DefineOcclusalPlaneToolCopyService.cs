/*
 * Copies a prosthetic plane registration device model for the occlusal plane tool through one
 * shared instance. CopyModel first rejects a model whose plane, angles, matrix or rotation axes
 * hold NaN or non-finite values, whose axis ranges are inverted, or whose parts are null. It then
 * builds a new model with fresh occlusal plane and rotation-axis objects, filled field by field.
 * The parts collection is not copied; the new model gets the same reference.
 */
using System;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice
{
    public sealed class DefineOcclusalPlaneToolCopyService : IDefineOcclusalPlaneToolCopyService
    {
        /// <summary>
        /// This single instance is created with the type. The private constructor makes
        /// DefaultInstance the only way to obtain one.
        /// </summary>
        private static readonly DefineOcclusalPlaneToolCopyService m_DefaultInstance = new DefineOcclusalPlaneToolCopyService();

        private DefineOcclusalPlaneToolCopyService() { }

        public static DefineOcclusalPlaneToolCopyService DefaultInstance
        {
            get => m_DefaultInstance;
        }

        public ProstheticPlaneRegistrationDeviceModel CopyModel(ProstheticPlaneRegistrationDeviceModel model)
        {
            ArgumentNullException.ThrowIfNull(model);
            // Angles and height are tested only for NaN here, so an infinite angle passes. Each
            // axis range must satisfy max >= min: min 10 with max 5 throws, while min and max both
            // 10 passes.
            if (model.OcclusalPlane.Normal.isNaN_Or_Infinity ||
                model.OcclusalPlane.PivotPoint.isNaN_Or_Infinity ||
                double.IsNaN(model.CurrentAngleBPInDeg) ||
                double.IsNaN(model.CurrentAngleCEInDeg) ||
                double.IsNaN(model.OcclusalPlane.CurrentHeight) ||
                model.MatrixToWorld.isNaN_Or_Infinity ||

                model.RotationAxisBP.DirectionVector.isNaN_Or_Infinity ||
                model.RotationAxisBP.PivotPoint.isNaN_Or_Infinity ||
                model.RotationAxisCE.DirectionVector.isNaN_Or_Infinity ||
                model.RotationAxisCE.PivotPoint.isNaN_Or_Infinity ||
                double.IsNaN(model.RotationAxisBP.AngleMinValue) ||
                double.IsNaN(model.RotationAxisBP.AngleMaxValue) ||
                model.RotationAxisBP.AngleMaxValue < model.RotationAxisBP.AngleMinValue ||
                double.IsNaN(model.RotationAxisCE.AngleMinValue) ||
                double.IsNaN(model.RotationAxisCE.AngleMaxValue) ||
                model.RotationAxisCE.AngleMaxValue < model.RotationAxisCE.AngleMinValue ||
                model.ProstheticPlaneRegistrationDeviceModelParts == null)
                throw new ArgumentException("model to copy has invalid values.");

            var newModel = new ProstheticPlaneRegistrationDeviceModel();
            newModel.Name = model.Name;
            // A new occlusal plane object means edits to the copy's plane do not touch the
            // source's plane object. Its fields are filled further down.
            newModel.OcclusalPlane = new ProstheticPlaneRegistrationDeviceOcclusalPlane();
            newModel.CurrentAngleCEInDeg = model.CurrentAngleCEInDeg;
            newModel.CurrentAngleBPInDeg = model.CurrentAngleBPInDeg;
            newModel.MatrixToWorld = model.MatrixToWorld;
            //all parameters of prosthetic model are not changeable;
            //can be used as it is;
            //never changed and never setted new
            newModel.ProstheticPlaneRegistrationDeviceModelParts = model.ProstheticPlaneRegistrationDeviceModelParts;

            // Each rotation axis gets a new object in the same way, with direction, pivot and
            // angle limits copied from the source.
            newModel.RotationAxisBP = new ProstheticPlaneRegistrationDeviceRotationAxis();
            newModel.RotationAxisBP.DirectionVector = model.RotationAxisBP.DirectionVector;
            newModel.RotationAxisBP.PivotPoint = model.RotationAxisBP.PivotPoint;
            newModel.RotationAxisBP.AngleMaxValue = model.RotationAxisBP.AngleMaxValue;
            newModel.RotationAxisBP.AngleMinValue = model.RotationAxisBP.AngleMinValue;

            newModel.RotationAxisCE = new ProstheticPlaneRegistrationDeviceRotationAxis();
            newModel.RotationAxisCE.DirectionVector = model.RotationAxisCE.DirectionVector;
            newModel.RotationAxisCE.PivotPoint = model.RotationAxisCE.PivotPoint;
            newModel.RotationAxisCE.AngleMaxValue = model.RotationAxisCE.AngleMaxValue;
            newModel.RotationAxisCE.AngleMinValue = model.RotationAxisCE.AngleMinValue;

            newModel.OcclusalPlane.CurrentHeight = model.OcclusalPlane.CurrentHeight;
            newModel.OcclusalPlane.Normal = model.OcclusalPlane.Normal;
            newModel.OcclusalPlane.PivotPoint = model.OcclusalPlane.PivotPoint;
            newModel.OcclusalPlane.Position = model.OcclusalPlane.Position;
            return newModel;
        }
    }
}
