using DentalConfig;
using Solveren.Rpc.Ai.Smilephoto.V1;

namespace DentalProcessorControls.SmileDesign.Models
{
    public static class QualityIssueExtensions
    {
        /// <summary>
        /// The user text of one picture-check finding, looked up by its issue code.
        /// </summary>
        public static string Translate(this QualityIssue issue) => ConfigBase.Translation["SmileDesign.CheckPicture.Issue." + issue.IssueCode];
    }
}
