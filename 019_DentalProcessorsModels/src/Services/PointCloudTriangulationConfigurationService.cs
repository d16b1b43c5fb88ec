/*
 * Serves three triangulation settings read from Config.ApplicationSettings on each access.
 * Background tasks count as possible when either of two hang-detection-avoidance flags is set.
 */
using DentalConfig;
using DentalData;
using DentalProcessors.Models.Interface.Services;

namespace DentalProcessors.Models.Services
{
    internal class PointCloudTriangulationConfigurationService : IPointCloudTriangulationConfigurationService
    {                
        public bool BackgroundTaskCreationPossible => Config.ApplicationSettings.ProcessorAvoidWindowsHangDetection || Config.ApplicationSettings.PointCloudProcessorAvoidWindowsHangDetection;  

        public string DefaultSaveExtension => Config.ApplicationSettings.DefaultSaveExtension;

        public double PointCloudReduction => Config.ApplicationSettings.PointCloudReduction;
    }
}
