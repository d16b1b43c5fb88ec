/*
 * Wraps one imported order together with its comment text and scan file paths. It tells which jaw
 * scans exist by matching file-name suffixes, and OrderId falls back to an empty string when no
 * order data is set.
 */
using SylaNex.DSCore.Model.Api;

namespace SylaNex.DSCore.Model;

public class DSCoreProject
{
    public DSCoreProject(DSCoreOrder? data)
    {
        OrderData = data;
    }

    public DSCoreOrder? OrderData { get; set; }

    public string CommentText { get; set; } = string.Empty;

    public List<string> Files { get; set; } = [];

    public string ImportSource { get; set; } = "DSCoreConnector";

    public string OrderId => OrderData?.ReadableId ?? string.Empty;

    public string AccountType { get; set; } = "Unknown";

    /// <summary>
    /// Returns true only when one file ends in -lowerjaw and another ends in -upperjaw. The check
    /// ignores case and drops the extension first, so scan-LowerJaw.stl plus scan-upperjaw.ply
    /// gives true, while an empty list gives false. A name such as x-lowerjaw-marker matches
    /// neither suffix.
    /// </summary>
    public bool HasScansForBothJaws()
    {
        bool lowerJawFound = false;
        bool upperJawFound = false;

        foreach (var file in Files)
        {
            string fileName = Path.GetFileNameWithoutExtension(file);

            if (!lowerJawFound && fileName.EndsWith("-lowerjaw", StringComparison.InvariantCultureIgnoreCase))
            {
                lowerJawFound = true;
            }
            else if (!upperJawFound && fileName.EndsWith("-upperjaw", StringComparison.InvariantCultureIgnoreCase))
            {
                upperJawFound = true;
            }
        }

        return lowerJawFound && upperJawFound;
    }

    /// <summary>
    /// Any jaw other than UPPER or LOWER throws ArgumentException before the files are searched.
    /// </summary>
    public bool IsScanBodyScanAvailable(solverenScanManager.Jaws jaw)
    {
        string suffix = jaw switch
        {
            solverenScanManager.Jaws.UPPER => "-upperjaw-marker",
            solverenScanManager.Jaws.LOWER => "-lowerjaw-marker",
            _ => throw new ArgumentException($"Unsupported jaw '{jaw}'."),
        };

        foreach (string file in Files)
        {
            if (Path.GetFileNameWithoutExtension(file).EndsWith(suffix, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
