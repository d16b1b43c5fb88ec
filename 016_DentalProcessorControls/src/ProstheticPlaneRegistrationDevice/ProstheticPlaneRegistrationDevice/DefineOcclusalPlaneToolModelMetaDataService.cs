/*
 * Stores and restores a device model as an XML string in the mesh data of a ToothPart, under one
 * fixed key. SaveToMetaData checks the model for NaN or infinite values and a zero matrix,
 * serializes it to XML and writes it under the key. LoadFromMetaData reads the string back,
 * deserializes it and runs its own checks, returning null for a missing entry but throwing on data
 * that fails the checks. Load also rejects a zero plane normal and an empty parts list, so a model
 * that save accepts can still fail to load.
 */
using System;
using System.IO;

using DentalBaseDotNet;
using DentalConfig.Extensions;
using DentalData;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice
{
    public sealed class DefineOcclusalPlaneToolModelMetaDataService : IDefineOcclusalPlaneToolModelMetaDataService
    {
        /// <summary>
        /// Load and save share this key. Changing it makes load look under a different key than
        /// earlier saves used.
        /// </summary>
        private const string m_Name_DefineOcclusalPlaneToolProstheticPlaneRegistrationDeviceModel = "DefineOcclusalPlaneTool.ProstheticPlaneRegistrationDeviceModel";

        private static readonly DefineOcclusalPlaneToolModelMetaDataService m_DefaultInstance = new DefineOcclusalPlaneToolModelMetaDataService();

        private DefineOcclusalPlaneToolModelMetaDataService() { }

        public static DefineOcclusalPlaneToolModelMetaDataService DefaultInstance
        {
            get => m_DefaultInstance;
        }

        public ProstheticPlaneRegistrationDeviceModel LoadFromMetaData(ToothPart toothPartForStorage)
        {
            ArgumentNullException.ThrowIfNull(toothPartForStorage);
            var contentStr = toothPartForStorage.GetMeshData_String(m_Name_DefineOcclusalPlaneToolProstheticPlaneRegistrationDeviceModel);
            // Null or empty content means nothing was stored, and callers get null rather than an
            // exception.
            if (contentStr.IsNullOrEmpty())
                return null;

            // The string is written into a memory stream and the position reset to 0 so the XML
            // deserializer reads from the start. Without the rewind it would begin at the end of
            // the written data.
            var ms = new MemoryStream();
            var sw = new StreamWriter(ms);
            sw.Write(contentStr);
            sw.Flush();
            ms.Position = 0;
            var model = ProstheticPlaneRegistrationDeviceModel.DeserializeObjectFromXml(ms);

            // A null result from the deserializer is passed on as null, the same as a missing
            // entry.
            if (model == null)
                return null;

            //more checks for corrupt data
            if (model.OcclusalPlane.Position.isNaN_Or_Infinity ||
                model.OcclusalPlane.PivotPoint.isNaN_Or_Infinity ||
                model.OcclusalPlane.Normal.isNaN_Or_Infinity ||
                model.OcclusalPlane.Normal.isZeroVector ||
                double.IsInfinity(model.CurrentAngleBPInDeg) ||
                double.IsNaN(model.CurrentAngleBPInDeg) ||
                double.IsInfinity(model.CurrentAngleCEInDeg) ||
                double.IsNaN(model.CurrentAngleCEInDeg) ||
                double.IsInfinity(model.OcclusalPlane.CurrentHeight) ||
                double.IsNaN(model.OcclusalPlane.CurrentHeight) ||
                model.RotationAxisBP.DirectionVector.isNaN_Or_Infinity ||
                model.RotationAxisBP.PivotPoint.isNaN_Or_Infinity ||
                model.RotationAxisCE.DirectionVector.isNaN_Or_Infinity ||
                model.RotationAxisCE.PivotPoint.isNaN_Or_Infinity ||
                model.MatrixToWorld.isZero ||
                model.ProstheticPlaneRegistrationDeviceModelParts.Count == 0)
            {
                // This is reached when the stored XML parsed but holds non-finite values, a zero
                // normal, a zero matrix or no parts. Such data is reported as an exception, unlike
                // a missing entry.
                throw new ArgumentException("meta data corrupted");
            }

            return model;
        }

        public void SaveToMetaData(ProstheticPlaneRegistrationDeviceModel model, ToothPart toothPartForStorage)
        {
            ArgumentNullException.ThrowIfNull(model);
            ArgumentNullException.ThrowIfNull(toothPartForStorage);
            //check models for integrety
            if (double.IsNaN(model.CurrentAngleBPInDeg) ||
                double.IsInfinity(model.CurrentAngleBPInDeg) ||
                double.IsNaN(model.CurrentAngleCEInDeg) ||
                double.IsInfinity(model.CurrentAngleCEInDeg) ||
                double.IsNaN(model.OcclusalPlane.CurrentHeight) ||
                double.IsInfinity(model.OcclusalPlane.CurrentHeight) ||
                model.OcclusalPlane.Normal.isNaN_Or_Infinity ||
                model.OcclusalPlane.Position.isNaN_Or_Infinity ||
                model.OcclusalPlane.PivotPoint.isNaN_Or_Infinity ||
                model.RotationAxisBP.DirectionVector.isNaN_Or_Infinity ||
                model.RotationAxisCE.DirectionVector.isNaN_Or_Infinity ||
                model.RotationAxisBP.PivotPoint.isNaN_Or_Infinity ||
                model.RotationAxisCE.PivotPoint.isNaN_Or_Infinity ||
                model.OcclusalPlane.PivotPoint.isNaN_Or_Infinity ||
                model.MatrixToWorld.isNaN_Or_Infinity ||
                model.MatrixToWorld.isZero)
            {
                throw new ArgumentException("model data is corrupt.");
            }

            // The XML is only written after the checks pass, so a rejected model leaves any
            // earlier stored value under the key unchanged.
            var contentStr = model.SerializeObjectToXml();
            toothPartForStorage.SetMeshData_String(m_Name_DefineOcclusalPlaneToolProstheticPlaneRegistrationDeviceModel, contentStr);
        }
    }
}
