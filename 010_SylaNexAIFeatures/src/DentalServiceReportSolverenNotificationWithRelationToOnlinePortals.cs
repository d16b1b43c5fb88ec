using System;

namespace SylaNex.AIFeatures
{
    /// <summary>
    /// Exception regarded only as direct notification to the user, but with the aim of being sent via the service
    /// in order to be recognized and received by the online portal.
    /// </summary>
    public class DentalServiceReportSolverenNotificationWithRelationToOnlinePortals : Exception
    {
        /// <summary>
        /// Carries only a message and an optional inner exception; the type itself is what marks
        /// it.
        /// </summary>
        public DentalServiceReportSolverenNotificationWithRelationToOnlinePortals(string msg) : base(msg) { }
        public DentalServiceReportSolverenNotificationWithRelationToOnlinePortals(string msg, Exception innerException) : base(msg, innerException) { }
    }
}
