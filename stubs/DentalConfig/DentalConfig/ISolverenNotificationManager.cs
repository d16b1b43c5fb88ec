// Stand-in for the CAD host's DentalConfig.ISolverenNotificationManager: here only its names of the online operations a
// notification relates to.
namespace DentalConfig;

public interface ISolverenNotificationManager
{
    public static class RelationToSolverenPortals
    {
        public static class DentalServiceOperation
        {
            public static class SmileVid
            {
                public const string UploadToothSetupForVideo = nameof(SmileVid) + "." + nameof(UploadToothSetupForVideo);
            }
        }
    }
}
