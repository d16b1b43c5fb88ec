// Stand-in for the CAD host's project file reader (SylaNex.DentalObjects.DentalCAD.Model.DentalProjectFileReader): finds a project's jaw scans by file name, "<project id>-upperjaw.<ext>" and "<project id>-lowerjaw.<ext>" ("upperjaw.<ext>" and "lowerjaw.<ext>" too with short standard file names).
using System.IO;
using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.DentalObjects.DentalCAD.Model
{
    public static class DentalProjectFileReader
    {
        public record ImportJawResult(Jaw Jaw, List<string> ErrorFiles);

        private static readonly string[] MeshExtensions = [".stl", ".ply", ".obj", ".dcm"];

        public static ImportJawResult ImportJaw(string projectFolder, string projectId, IList<ToothWorkReduced> teeth, bool detectShortStandardFileNames)
        {
            var jaw = new Jaw();
            foreach (var file in Directory.EnumerateFiles(projectFolder).Where(f => MeshExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (name.StartsWith(projectId + "-", StringComparison.OrdinalIgnoreCase))
                    name = name[(projectId.Length + 1)..];
                else if (!detectShortStandardFileNames)
                    continue;
                JawType? jawType = name.ToLowerInvariant() switch { "upperjaw" => JawType.Upper, "lowerjaw" => JawType.Lower, _ => null };
                if (jawType != null)
                    jaw.Parts.Add(new Tooth { PartType = ToothPartType.JawScan, Jaw = jawType.Value, FileName = file });
            }
            return new ImportJawResult(jaw, []);
        }
    }
}
