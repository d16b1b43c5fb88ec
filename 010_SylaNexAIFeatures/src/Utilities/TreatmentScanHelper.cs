/*
 * Takes the two jaws' scan paths and the teeth as FDI and reconstruction-type pairs. It decides
 * which jaws need scans and keeps only the paths whose mesh format MeshFormat.Deduce recognizes.
 * It also lists the unrecognized paths and lazily hashes the content of all paths. A static helper
 * looks up a mesh's texture files and logs failures instead of throwing them.
 */
using SylaNex.DentalObjects.DentalCAD.Model;
using dorlaNia;
using System.Collections.Generic;
using DentalConfig.Utils;
using DentalConfig;
using DentalConfig.Utils.FileUtils;
using SylaNex.AIFeatures.CloudOperations.Meshes;


namespace SylaNex.AIFeatures.Utilities;

internal class TreatmentScanHelper
{
	/// <summary>
	/// Bridge, bridge abutment and zirconia teeth make their jaw need no scans of its own. Matching
	/// ignores case.
	/// </summary>
	private static readonly Lazy<IReadOnlySet<string>> _antagonistOnlyInJawRecos = new(() => new HashSet<string>(StringComparer.OrdinalIgnoreCase)
	{
		ReconstructionType.Bridge.ToString(),
		ReconstructionType.BridgeAbutment.ToString(),
		ReconstructionType.Zirconia.ToString()
	});

	private readonly IReadOnlyCollection<string> lowerScanPaths;
	private readonly IReadOnlyCollection<string> upperScanPaths;

	/// <summary>
	/// Filled on first read of OriginalFilesHash and then reused, so later changes to the files are
	/// not reflected.
	/// </summary>
	private string? _lowerJawScanHash;
	private string? _upperJawScanHash;

	private readonly bool _lowerJawScansRequired;
	private readonly bool _upperJawScansRequired;

	public TreatmentScanHelper(
		IReadOnlyCollection<string> lowerJawScans,
		IReadOnlyCollection<string> upperJawScans,
		IEnumerable<(string teethFdi, string reconstructionType)> teeth)
	{
		lowerScanPaths = lowerJawScans;
		upperScanPaths = upperJawScans;

		// For example, if the only lower tooth is a Bridge, the lower jaw is not required and
		// HasRequiredScanData can be true with no lower scans.
		_lowerJawScansRequired = teeth.Any(tooth => ToothServices.GetJawForTooth(tooth.teethFdi) == Jaws.Lower && !_antagonistOnlyInJawRecos.Value.Contains(tooth.reconstructionType));
		_upperJawScansRequired = teeth.Any(tooth => ToothServices.GetJawForTooth(tooth.teethFdi) == Jaws.Upper && !_antagonistOnlyInJawRecos.Value.Contains(tooth.reconstructionType));

		LowerJawScans = lowerJawScans.Where(IsValidScan).Select(path => new JawScan(path)).ToList();
		UpperJawScans = upperJawScans.Where(IsValidScan).Select(path => new JawScan(path)).ToList();
	}

	public IReadOnlyCollection<JawScan> LowerJawScans { get; }

	public IReadOnlyCollection<JawScan> UpperJawScans { get; }

	public bool HasRequiredScanData => (!_lowerJawScansRequired || LowerJawScans.Count > 0) && (!_upperJawScansRequired || UpperJawScans.Count > 0);

	/// <summary>
	/// Upper hash first, then lower. This covers every path given, including ones in formats that
	/// were filtered out.
	/// </summary>
	public string OriginalFilesHash =>
		(_upperJawScanHash ??= HashFiles(upperScanPaths)) +
		(_lowerJawScanHash ??= HashFiles(lowerScanPaths));

	public IReadOnlyCollection<string> UnsupportedScanFormatScans => lowerScanPaths.Where(path => !IsValidScan(path)).Concat(upperScanPaths.Where(path => !IsValidScan(path))).ToList();

	private string HashFiles(IReadOnlyCollection<string> paths)
	{
		if (paths.Count <= 0)
		{
			return "";
		}

		return string.Join("", paths.Select(TreatmentExtensions.ComputeFileContentHash));
	}

	private static bool IsValidScan(string path) => MeshFormat.Deduce(path) is not null;

	public static IReadOnlyList<string> GetMeshTextures(string meshPath)
	{
		if (String.IsNullOrWhiteSpace(meshPath))
		{
			return Array.Empty<string>();
		}

		try
		{
			// A null result is turned into an empty list.
			return MeshFileUtils.GetTextureFileNamesOfMeshFileName(meshPath) ?? Array.Empty<string>();
		}
		catch (Exception ex)
		{
			// The exception is recorded as a session event and not rethrown, so the caller gets an
			// empty list.
			ErrorReporting.AddSessionEvent($"TreatmentScanHelper.GetMeshTexturesException(MeshFile={meshPath}, Exception={ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)})");
		}

		return Array.Empty<string>();
	}
}
