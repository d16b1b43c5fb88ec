#nullable enable
using System.Linq;
using System.Text.RegularExpressions;

namespace DentalProcessorControls.Ortho.Utils
{
    internal class AlfFileNameProvider
    {
        public const string FileApprovedMarker = "approved";

        public string PatientIdForFileName(string patientId)
        {
            // Colons are not allowed in Windows file names; e.g. "A:1" becomes "A_1".
            string patientIdForFileName = patientId.Replace(':', '_');
            return patientIdForFileName;
        }

        /// <summary>
        /// This is a case-insensitive substring test, and "forApproval" names do not contain
        /// "approved".
        /// </summary>
        public bool IsNameForAutomaticImport(string fileName) => fileName.IndexOf(FileApprovedMarker, System.StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Creates the next file name for the alf file.
        /// It will increment the counter in the file name.
        /// </summary>
        /// <param name="existingAlfPath">The path to the current alf file.</param>
        /// <returns>The next file name for the alf file.</returns>
        public string GetNextFileName(string existingAlfPath)
        {
            // The greedy .* takes the last _digits before alf and matching is case-sensitive; e.g.
            // "P_2.alf" becomes "P_3.alf", and "P.alf" becomes "P_1.alf".
            Regex counterFinder = new Regex(@"^.*_(?<counter>\d+).alf$");
            var matches = counterFinder.Matches(existingAlfPath);
            if (matches.Any())
            {
                int counter = int.Parse(matches.First().Groups["counter"].Value);
                int nextCounter = counter + 1;
                return existingAlfPath.Replace($"_{counter}.alf", $"_{nextCounter}.alf");
            }

            return existingAlfPath.Replace(".alf", "_1.alf");
        }

        public string CreateDefault(string patientId, OrthoVirtualSetupViewModel.AlfFileType alfFileType)
        {
            // The enum member name follows the dash.
            string result = $"{PatientIdForFileName(patientId)}-{alfFileType}.alf";
            return result;
        }

        public string CreateDefaultForApproval(string patientId, OrthoVirtualSetupViewModel.AlfFileType alfFileType)
        {
            string result = CreateDefault(patientId, alfFileType).Replace(".alf", ".forApproval.alf");
            return result;
        }
    }
}
