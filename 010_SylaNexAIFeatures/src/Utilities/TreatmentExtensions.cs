/*
 * Finds the scan mesh files of a treatment's imported jaw and hashes their contents. It also
 * builds a job file path, counts teeth by work type, derives a hashed identifier, and wraps
 * Treatment or TreatmentDescription as IAITreatment. The scan helpers share GetImportedJaw, which
 * returns null when the project folder is missing or the import is incomplete. ScanPathsOf then
 * yields an empty list, so callers get empty path lists or an empty hash instead of an exception.
 */
using SylaNex.DataAccess.Model.Treatment;
using SylaNex.DentalObjects.DentalCAD.Model;
using SylaNex.DentalObjects.DentalCAD.ToothPartServices;
using DentalConfig.Utils.FileUtils;
using DentalConfig;
using System.Security.Cryptography;
using System.Text;

namespace SylaNex.AIFeatures.Utilities
{
    internal static class TreatmentExtensions
    {
        /// <summary>
        /// Imports the jaw once and reads both jaws' paths from it. If the import fails, both
        /// collections are empty.
        /// </summary>
        public static (IReadOnlyCollection<string> lowerJawScanPaths, IReadOnlyCollection<string> upperJawScanPaths) GetBothJawScanPaths(
            this IAITreatment treatment)
        {
            var jaw = GetImportedJaw(treatment);
            var preppedScanPartTypes = ToothPartTypeCollection.ScanDataOfJawWithPreps;

            return
            (
                lowerJawScanPaths: ScanPathsOf(jaw, preppedScanPartTypes, JawType.Lower),
                upperJawScanPaths: ScanPathsOf(jaw, preppedScanPartTypes, JawType.Upper)
            );
        }

        public static string GetCloudOperationJobPath(
            this IAITreatment treatment,
            string operationId)
        {
            // For ProjectId 42 and operationId "seg", the file name is "42-seg.json" inside the
            // project folder.
            return Path.Join(treatment.GetProjectAbsolutePath(), $"{treatment.ProjectId}-{operationId}.json");
        }

        public static int GetToothCountHavingWorkType(this Treatment treatment, IReadOnlySet<string> workTypeList)
        {
            // Matching follows the comparer of the set the caller passes in. This count and
            // GetToothCountWithoutWorkTypes together add up to the number of teeth in ToothList.
            return treatment.ToothList.Count(toothWork => workTypeList.Contains(toothWork.WorkTypeString));
        }

        public static int GetToothCountWithoutWorkTypes(this Treatment treatment, IReadOnlySet<string> workTypeList)
        {
            return treatment.ToothList.Count(toothWork => !workTypeList.Contains(toothWork.WorkTypeString));
        }

        /// <summary>
        /// Generates an ACS IID value based on the treatment's identity:
        /// a SHA-256 hash of the full project name, the project GUID and the patient GUID, without a timestamp.
        /// </summary>
        public static string GenerateAcsIid(this Treatment treatment, string prefix)
        {
            // Absent or empty parts are skipped, not added as blanks, so the joined text has no
            // empty segments between separators.
            var scrambleDataList = new List<string?>();

            var fullProjectName = treatment.GetProjectFullName();
            if (fullProjectName != null && fullProjectName.Length > 0)
            {
                scrambleDataList.Add(fullProjectName);
            }

            if (treatment.ProjectGUID != null)
            {
                scrambleDataList.Add(treatment.ProjectGUID.Value.ToString());
            }

            if (treatment.Patient != null)
            {
                if (treatment.Patient.PatientGuid != null)
                {
                    scrambleDataList.Add(treatment.Patient.PatientGuid.Value.ToString());
                }
            }

            var scrambledData = string.Join('_', scrambleDataList);

            // Hashes the UTF-8 bytes of the joined parts, for example
            // "name_projectGuid_patientGuid", so the same identity always gives the same value.
            var hashBytes = SHA256.HashData(Encoding.UTF8.GetBytes(scrambledData));
            var hashStringBuilder = new StringBuilder();
            foreach (var hashByte in hashBytes)
            {
                // Each byte becomes two lowercase hex digits, so the 32-byte hash gives 64
                // characters after "prefix:".
                hashStringBuilder.Append(hashByte.ToString("x2"));
            }
            var hashValue = hashStringBuilder.ToString();

            var acsIID = $"{prefix}:{hashValue}";
            return acsIID;
        }

        public static IAITreatment AsAITreatment(
            this Treatment treatment)
        {
            return new TreatmentWrapper(treatment);
        }

        public static IAITreatment AsAITreatment(
            this TreatmentDescription treatment)
        {
            // No tooth list is supplied, so the wrapper gets null teeth.
            return new TreatmentDescriptionWrapper(treatment, null);
        }

        public static IAITreatment AsAITreatment(
            this TreatmentDescription treatment,
            IList<ToothWorkReduced> teeth)
        {
            return new TreatmentDescriptionWrapper(treatment, teeth);
        }

        public static string GetJawScanHash(this IAITreatment treatment, JawType jawType)
        {
            var files = treatment.GetScanPaths(jawType);
            if (files is null or { Count: <= 0 })
            {
                return "";
            }

            // Concatenates each file's hash in path order, so the result changes if the order of
            // the files changes.
            return string.Join("", files.Select(ComputeFileContentHash));
        }

        public static string ComputeFileContentHash(string path)
        {
            var hashOp = HashUtil.CreateSHA256HashFromFileContent(path);

            if (!hashOp.Success)
            {
                // A failed read throws instead of letting an incomplete hash reach the
                // concatenation.
                hashOp.ThrowFirstError();
            }

            return hashOp.Result;
        }

        private static IReadOnlyCollection<string> GetScanPaths(this IAITreatment treatment, JawType jawType)
        {
            var preppedScanPartTypes = ToothPartTypeCollection.ScanDataOfJawWithPreps;

            var jaw = GetImportedJaw(treatment);
            var scanPaths = ScanPathsOf(jaw, preppedScanPartTypes, jawType);
            return scanPaths;
        }

        private static Jaw? GetImportedJaw(this IAITreatment treatment)
        {
            var treatmentPath = treatment.GetProjectAbsolutePath();
            if (treatmentPath == null || !Directory.Exists(treatmentPath))
            {
                return null;
            }

            // InsertPreparation and InsertObject are removed from this set, so if only those
            // meshes are missing the jaw is still accepted. The set is used only for the
            // missing-mesh check below.
            var scanPartTypes = ToothPartTypeCollection.ScanDataOfJawWithPreps.Minus([ToothPartType.InsertPreparation, ToothPartType.InsertObject]);
            var jawOp = DentalProjectFileReader.ImportJaw(
                treatmentPath,
                treatment.ProjectId,
                treatment.Teeth,
                Config.ApplicationSettings.AIDesignProjectDetectShortStandardFileNames);
            // Any error file, or any missing scan-type mesh in either jaw, rejects the whole
            // import, even when the caller asks about one jaw only.
            if (jawOp.ErrorFiles.Any() ||
                jawOp.Jaw.MissingMeshsLowerjaw.ContainsToothPartType(scanPartTypes) ||
                jawOp.Jaw.MissingMeshsUpperjaw.ContainsToothPartType(scanPartTypes))
            {
                return null;
            }

            return jawOp.Jaw;
        }

        private static IReadOnlyCollection<string> ScanPathsOf(Jaw? jaw, ToothPartTypeCollection types, JawType jawType)
        {
            if (jaw is null)
            {
                return Array.Empty<string>();
            }

            return jaw
                .AllPartsOfTypes(types, jawType)
                .Select(tp => tp.FileName)
                .Where(fp => !String.IsNullOrEmpty(fp))
                .ToList();
        }

        private static bool ContainsToothPartType(this Dictionary<ToothPartType, List<Tooth>> dict2Check, ToothPartTypeCollection collectionToCheckAgainst)
        {
            // True when any key matches, even if that key's tooth list is empty.
            return dict2Check.Keys.Any(key => collectionToCheckAgainst.Contains(key));
        }
    }
}
