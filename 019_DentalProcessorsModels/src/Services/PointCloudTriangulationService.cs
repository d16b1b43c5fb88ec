/*
 * Turns a tooth part's point cloud into a mesh. Triangulate skips null or empty parts and runs
 * only when one of two implant license modules is active. It may re-run itself on another thread
 * through ThreadPowerAcquiration. It then transforms the part, drops its triangles, optionally
 * reduces points, triangulates along the negated occlusal axis, installs the new mesh and changes
 * the file extension. IsAddedToViewer is restored however the call ends.
 */
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface.Services;
using System;
using System.Diagnostics;

namespace DentalProcessors.Models.Services
{
    internal class PointCloudTriangulationService : IPointCloudTriangulationService
    {
        /// <summary>
        /// Static, so it is shared by every instance. It counts calls currently inside the
        /// background hand-off check.
        /// </summary>
        private static int procinBackground = 0;

        internal ICheckLicenseService CheckLicenseService { get; }
        internal ITriangulationDotNet TriangulationService { get; }
        internal DentalConfig.IErrorReportingService ErrorReportingService { get; }
        internal IPointCloudTriangulationConfigurationService Configuration { get; }

        public PointCloudTriangulationService(ICheckLicenseService licenseService, ITriangulationDotNet triangulationService, DentalConfig.IErrorReportingService errorReportingService, IPointCloudTriangulationConfigurationService configurationService)
        {
            CheckLicenseService = licenseService;
            TriangulationService = triangulationService;
            ErrorReportingService = errorReportingService;
            Configuration = configurationService;
        }

        public void Triangulate(ToothPart part)
        {
            if (part == null || part.VertexCount == 0)
                return;

            if (!CheckLicenseService.IsModuleActive(LicensableFeature.ModuleCADImplantDevelopment) && !CheckLicenseService.IsModuleActive(LicensableFeature.ModuleCADImplantClinic))
                return;

            // When the hand-off reports true, the other run did the work and this call stops.
            if (MoveTriangulateCallToBackgroundTaskIfRequired(part))
                return;

            // Parts with one to three vertices are left as they are.
            if (part.VertexCount <= 3)
                return;

            // Saved because PreparePart may take the part out of the viewer.
            bool oldIsAddedToViewerValue = part.IsAddedToViewer;
            try
            {
                Vec3 normal = part.AxisOcclusal;
                // An invalid or zero occlusal axis falls back to the Z axis.
                if (normal.isNaN_Or_Infinity || normal.isZeroVector)
                    normal = Vec3.AxisZ;

                PreparePart(part);

                ViewerObject result = null;
                try
                {
                    result = TriangulationService.TriangulatePointCloud(part, new Vec4(-normal.x, -normal.y, -normal.z, 0), double.MaxValue, false);
                    if (result == null)
                        throw new Exception("Triangulation result was null");
                }
                catch (Exception ex)
                {
                    // On failure, including a null result, the error is reported and the part
                    // stays transformed and without triangles.
                    ErrorReportingService.HandleException(new Exception("TriangulatePointCloud failed", ex));
                    return;
                }
                
                // Captured before SetMeshFrom, so the rename starts from the name the part had
                // before the new mesh.
                string oldFileName = part.FileName;
                part.SetMeshFrom(result, false);
                part.Lighting = true;

                ChangeFileExtension(part, oldFileName);
            }
            finally
            {
                part.IsAddedToViewer = oldIsAddedToViewerValue;
            }
        }

        private void PreparePart(ToothPart part)
        {
            // Only parts in the viewer with over a million vertices are taken out, refreshed and
            // drawn at once before processing.
            if (part.IsAddedToViewer && part.VertexCount > 1000000)
            {
                part.IsAddedToViewer = false;

                // fixes viewer object error which occurred on very big scans.
                if (part.VertexCount > 3)
                {
                    part.Refresh(true, true, true, true);
                }

                part.Scene.EnforceDrawNow();
            }

            part.ApplyTransformationToMeshUsingJawMatrix();
            part.RemoveTriangles();

            double reducePointCloudValue = Configuration.PointCloudReduction;
            // Reduction runs only for a positive value below double.MaxValue. Zero or a negative
            // value disables it.
            if (reducePointCloudValue > 0 && reducePointCloudValue < double.MaxValue)
            {
                Trace.WriteLine(string.Format("ReducePointCloud pre: {0}", part.VertexCount));

                part.ReducePointCloud(reducePointCloudValue);

                Trace.WriteLine(string.Format("ReducePointCloud post: {0}", part.VertexCount));
            }
        }

        private void ChangeFileExtension(ToothPart part, string oldFileName)
        {
            // A part without a file name keeps none.
            if (string.IsNullOrEmpty(oldFileName))
                return;
            
            try
            {
                // For example, "scan.old" with extension ".new" becomes "scan.new". If the path is
                // rejected, the old name stays.
                part.FileName = System.IO.Path.ChangeExtension(oldFileName, Configuration.DefaultSaveExtension);
            }
            catch (Exception)
            {
                // skip
            }
        }

        private bool MoveTriangulateCallToBackgroundTaskIfRequired(ToothPart part)
        {            
            if (!Configuration.BackgroundTaskCreationPossible)
                return false;

            // we have to ensure that our function is not running in main window thread and we have enough background task capacity before moving call to background task to avoid endless loop for calling
            try
            {
                // With a single call the counter is 1 and the work stays on this thread. The
                // hand-off happens only outside the blocking area and while another call is
                // already inside this check.
                procinBackground++;
                // Its just a workaround to get Triangulate to start it in a background thread if possible.
                if (ThreadPowerAcquiration.IsCurrentlyRunningInNonThreadMessageQueueBlockingArea || procinBackground == 1)
                    return false;
                else
                {
                    // Runs Triangulate(part) through ThreadPowerAcquiration, which passes through
                    // this check again. True tells the caller to stop, and false lets it continue
                    // inline.
                    object abortFlagObject = ThreadPowerAcquiration.RunThisFunctionAvoidWindowsHangDetection(new Action<ToothPart>(Triangulate), new object[] { part }, new EventHandler(DentalHelperLib.IProcessor.__internMessageLoopDelegate));
                    if ((bool)abortFlagObject)
                        return true;
                }
            }
            finally
            {
                // Runs on every path, including the early returns.
                procinBackground--;
            }

            return false;
        }
    }
}
