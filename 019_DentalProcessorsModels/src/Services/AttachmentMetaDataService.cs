/*
 * Writes load-time metadata onto an attachment part: the processor that loaded it, its axes,
 * pivot, matrix, zero point, center, oriented box, file name, signature and scaling permission. A
 * value is written only when its key is missing or holds NaN or infinity, so a later call on the
 * same part keeps the first values. The stored Z and X axes then set the part's occlusal and
 * mesial axes. It also removes sub-object metadata whose tooth number matches no tooth of the
 * part, stamps the engine build string, and passes merged-attachment calls on to AttachmentDotNet.
 */
using BarProfileFileXML;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalProcessors.Models.Interface.Services;

namespace DentalProcessors.Models.Services;

public class AttachmentMetaDataService : IAttachmentMetaDataService
{
    internal IAttachmentDotNet AttachmentDotNet { get; }
    internal IErrorReportingService ErrorReportingService { get; }
    internal IBarLibraryService BarLibraryService { get; }
    internal IAttachmentMetaDataConfigService AttachmentMetaDataServiceConfig { get; }

    public AttachmentMetaDataService(IAttachmentDotNet attachmentDotNet, IErrorReportingService errorReportingService, IBarLibraryService barLibraryService, IAttachmentMetaDataConfigService configService)
    {
        this.AttachmentDotNet = attachmentDotNet;
        this.ErrorReportingService = errorReportingService;
        this.BarLibraryService = barLibraryService;
        this.AttachmentMetaDataServiceConfig = configService;
    }

    /// <summary>
    /// The processor is identified by its runtime type name, which goes to the string overload.
    /// </summary>
    public void AttachmentInitCurrentLoadedLibraryAttachmentMetaData(ToothPart att, DentalProcessors.Models.Interface.IIProcessor processorThatLoadedAttachment)
    {
        AttachmentInitCurrentLoadedLibraryAttachmentMetaData(att, processorThatLoadedAttachment.GetType().ToString());
    }

    public void AttachmentInitMarkAsBoltType(ToothPart att, Interface.Services.AttachmentBoltType boltType)
    {
        // The enum is stored as its integer value.
        att.SetMeshData_Int("IsAttachmentBoltType", (int)boltType);
    }

    public void AttachmentInitCurrentLoadedLibraryAttachmentMetaData(ToothPart att, string processorThatLoadedAttachment)
    {
        // Null parts and parts with no triangles get no metadata at all.
        if (att == null || att.TriangleCount == 0)
        {
            return;
        }
        // attachment loaded by processor
        if (processorThatLoadedAttachment != null)
        {
            // The processor is registered on the part and its name recorded; a null name records
            // the literal "None" instead.
            att.SetProcessorsUsed(processorThatLoadedAttachment);
            att.SetMeshData_String("AttachmentLoadedByProcessor", processorThatLoadedAttachment);
        }
        else
        {
            att.SetMeshData_String("AttachmentLoadedByProcessor", "None");
        }

        // attachment orientation
        if (att.GetMeshData_Direction("AttachmentAxisZOnLoad")?.isNaN_Or_Infinity ?? true)
        {
            // Only the Z key is checked, so when it is missing or invalid all three axes are reset
            // to the world axes, overwriting any X or Y already stored.
            att.SetMeshData_Direction("AttachmentAxisXOnLoad", Vec3.AxisX, false);
            att.SetMeshData_Direction("AttachmentAxisYOnLoad", Vec3.AxisY, false);
            att.SetMeshData_Direction("AttachmentAxisZOnLoad", Vec3.AxisZ, false);
        }
        // attachment pivot outside of attachment
        if (att.GetMeshData_Point("AttachmentLocationOnLoad")?.isNaN_Or_Infinity ?? true)
        {
            var location = att.Location;
            // The ray runs through the part's location along its local Z axis in world space; if
            // either the forward or the reversed ray misses the mesh, the location is treated as
            // lying outside it and is moved to the nearest mesh point.
            var ray = new Ray(location, att.MatrixToWorld.MultDirMatrix(Vec3.AxisZ));
            if (att.findRayIntersection(ray, 0.0, double.MaxValue) == null
                    || att.findRayIntersection(-ray, 0.0, double.MaxValue) == null)
            {
                // no intersection in at least one ray direction
                var nearestPointInfo = att.findNearestPoint(location);
                if (nearestPointInfo != null)
                    location = nearestPointInfo.LocationGlobal;
            }
            // The pivot is stored in the part's local frame, not in world coordinates.
            att.SetMeshData_Point("AttachmentLocationOnLoad", att.MatrixFromWorld * location, false);
        }
        // attachment matrixtoworld
        if ((att.GetMeshData_Matrix4("AttachmentMatrixOnLoad")?.isZero ?? true) || (att.GetMeshData_Matrix4("AttachmentMatrixOnLoad")?.isNaN_Or_Infinity ?? true))
        {
            // A zero matrix counts as unset, just like NaN or infinity.
            att.SetMeshData_Matrix4("AttachmentMatrixOnLoad", Matrix4.Identity);
        }
        // attachment zero location
        if (att.GetMeshData_Point("AttachmentZeroOnLoad")?.isNaN_Or_Infinity ?? true)
        {
            // This is the world origin expressed in the part's local frame.
            att.SetMeshData_Point("AttachmentZeroOnLoad", att.MatrixFromWorld * Vec3.Zero);
        }
        // attachment center
        if (att.GetMeshData_Point("AttachmentCenterOnLoad")?.isNaN_Or_Infinity ?? true)
        {
            // Unlike the pivot and zero point, the center is stored as the world location without
            // conversion.
            att.SetMeshData_Point("AttachmentCenterOnLoad", att.Location);
        }
        // attachment bounding box
        if (att.GetMeshData_Point("AttachmentOBoxOnLoad")?.isNaN_Or_Infinity ?? true)
        {
            // The box is built in world space along the stored Z and X axes and then moved into
            // the local frame; it is skipped if either axis cannot be read back.
            if (att.GetMeshData_Direction("AttachmentAxisZOnLoad") is Vec3 axisz
                && att.GetMeshData_Direction("AttachmentAxisXOnLoad") is Vec3 axisx)
            {
                att.SetMeshData_OBox3("AttachmentOBoxOnLoad", att.GetBoundingBoxO_XY(axisz, axisx).GetTransformed(att.MatrixFromWorld));
            }
        }

        // File details are filled in only while no attachment file name is stored.
        if (string.IsNullOrEmpty(att.GetMeshData_String("AttachmentFilename")))
        {
            string filename = att.FileName;
            if (!string.IsNullOrEmpty(filename))
            {
                // try to append a file signature
                att.SetMeshData_String("AttachmentFileSignature", null); // allow setting none
                att.SetMeshData_Int("AttachmentAllowScaling", null); // allow setting none
                try
                {
                    var barLibEntry = BarLibraryService.GetAttachmentInfos(filename, false);
                    if (barLibEntry != null)
                    {
                        if (!string.IsNullOrEmpty(barLibEntry.Signature))
                        {
                            att.SetMeshData_String("AttachmentFileSignature", barLibEntry.Signature);
                        }
                        else
                        {
                            att.SetMeshData_String("AttachmentFileSignature", barLibEntry.Signature);
                        }
                        // A library entry without its own scaling flag gets the configured
                        // default.
                        att.SetMeshData_Int("AttachmentAllowScaling", barLibEntry.AllowScaling.GetValueOrDefault(AttachmentMetaDataServiceConfig.AttachmentAllowScalingDefaultIfUndefined));
                    }

                }
                catch (Exception ex)
                {
                    // A failed lookup is reported, and processing continues with the file name
                    // step.
                    ErrorReportingService.HandleException(ex, true);
                }

                try
                {
                    // Rooted paths are made relative to the library directory; any exception here
                    // is swallowed and the absolute path is kept.
                    if (System.IO.Path.IsPathRooted(filename))
                    {
                        filename = AttachmentMetaDataServiceConfig.LibDir_MakePathRelativeTo(filename);
                    }
                }
                catch (Exception)
                {
                }
            }
            // This runs even when the part has no file name.
            att.SetMeshData_String("AttachmentFilename", filename);
        }

        // Runs on every call, with world Z and X used if the keys are absent, and both axes
        // normalized.
        att.AxisOcclusal = (att.GetMeshData_Direction("AttachmentAxisZOnLoad") ?? Vec3.AxisZ).GetNormalized();
        att.AxisMesial = (att.GetMeshData_Direction("AttachmentAxisXOnLoad") ?? Vec3.AxisX).GetNormalized();
    }

    public void UpdateSubObjectToothNumbers(ToothPart part)
    {
        // The first pass collects sub-object indexes whose positive tooth number matches no tooth
        // in part.Teeth; a zero or missing number is kept. Example: count 3 with numbers 11, 0, 21
        // and only tooth 11 present gives toRemove = [2].
        List<int> toRemove = new List<int>();
        int subObjectCount = part.GetMeshData_Int("SubObject_Count") ?? 0;
        if (subObjectCount <= 0)
            return;

        for (int i = 0; i < subObjectCount; i++)
        {
            // The keys read are "SubObject_ToothNumber_0", "SubObject_ToothNumber_1" and so on.
            string metaDataKey = $"{"SubObject_ToothNumber"}_{i}";
            int toothNumber = part.GetMeshData_Int(metaDataKey) ?? 0;
            if (toothNumber > 0)
            {
                Tooth? tooth = null;
                foreach (Tooth t in part.Teeth)
                {
                    if (t.ToothNumber == toothNumber)
                    {
                        tooth = t;
                        break;
                    }
                }
                if (tooth == null)
                    toRemove.Add(i);
            }
        }

        if (toRemove.Count <= 0)
            return;

        for (int j = 0; j < toRemove.Count; j++)
        {
            // For index 2 the postfix is "_2", and every key that starts with "SubObject_" and
            // ends with it is cleared.
            string postfix = "_" + toRemove[j].ToString();
            var meshDataKeys = part.GetMeshDataKeys();
            for (int i = 0; i < meshDataKeys.Count(); i++)
            {
                var key = meshDataKeys[i];
                if(key.StartsWith("SubObject_") && key.EndsWith(postfix))
                {
                    part.ClearMeshData(key);
                }
            }
        }
        // The remaining sub-object metadata is updated only when at least one index was removed.
        AttachmentDotNet.UpdateSubObjectMetaDataAfterRemoval(part);
    }

    public void StoreEngineBuildIntoSubObjectMetaData(ToothPart part, string context)
    {
        // The build string comes from the error reporting metadata.
        string engineBuild = ErrorReportingService.GetMetaData("EngineBuildString");
        int subObjectCount = part.GetMeshData_Int("SubObject_Count") ?? 0;
        if (subObjectCount <= 0)
        {
            // Without sub-objects a single key is written, e.g. context "Load" gives
            // "SubObject_LoadEngineBuild".
            part.SetMeshData_String("SubObject_" + context + "EngineBuild", engineBuild);
            return;
        }

        for (int i = 0; i < subObjectCount; i++)
        {
            // With sub-objects one key is written per index, e.g. context "Load" and i = 0 give
            // "SubObject_SubObject_LoadEngineBuild_0".
            part.SetMeshData_String($"{"SubObject"}_{"SubObject"}_{context}{"EngineBuild"}_{i}", engineBuild);
        }
    }

    /// <summary>
    /// This and the next method hand their work straight to AttachmentDotNet.
    /// </summary>
    public void StoreMergedAttachmentInformationIntoMetaData(ToothPart bridgePart, ToothPart bridgeSplitter, bool includeNonMergedInformation, bool includeNonMergedInformationWasSubtract)
    {
        AttachmentDotNet.StoreMergedAttachmentInformationIntoMetaData(bridgePart, bridgeSplitter, includeNonMergedInformation, includeNonMergedInformationWasSubtract);
    }

    public void RemoveMergedAttachmentInformationFromMetaDataThatAreTooFarAway(ToothPart bridgePart)
    {
        AttachmentDotNet.RemoveMergedAttachmentInformationFromMetaDataThatAreTooFarAway(bridgePart);
    }
}
