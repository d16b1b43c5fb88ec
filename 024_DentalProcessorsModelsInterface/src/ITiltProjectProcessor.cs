using DentalBaseDotNet;
using DentalData;
using EnumerableExtensions;
using System.Linq;

namespace DentalProcessors.Models.Interface;

/// <summary>
/// Interface for processors that move the whole jaw depending on a predetermined occlusal axis.
/// </summary>
public interface ITiltProjectProcessor : IIProcessor
{
	public Matrix4 JawTiltProjectMatrixBeforeProcessorStart { get; set; }
	public bool? TiltProjectDidStartOnUpperJaw { get; set; }
	/// <summary>
	/// Indicates whether the tilt project is edit-mode specific, processor type specific, or processor-mode-free. Depends on the processor's given properties.<br/>
	/// If <see langword="null"/>, unknown. If <see langword="true"/>, the properties of the processor mode are relevant and need to be copied from at start and reset at end. If <see langword="false"/>, copy from/reset to the default.
	/// </summary>
	public bool? TiltProjectRequiredBeforeStart { get; set; }
	/// <summary>
	/// Indicates whether the processor is only present inside a model alignment procedure. If <see langword="true"/> then do not interfere with normal tilt projects.
	/// </summary>
	public bool TiltProjectInsideModelAlignment { get; set; }
	/// <summary>
	/// Used to allow normal tilt project processor uses inside a processor where <see cref="TiltProjectInsideModelAlignment"/> is set to <see langword="true"/>.<br/>
	/// Currently non-implemented and not intended to be used.
	/// </summary>
	public bool AllowTiltProjectWithOrtho { get; set; }
	/// <summary>
	/// Moves jaws to necessary positions for tilt project to take effect. Does not trigger mesh data to update.
	/// </summary>
	public void TriangulateRequiredParts();

	/// <summary>
	/// Gives NaN when the jaw has no scan-data parts on the requested side. Otherwise it reads the
	/// stored occlusal axis from the mesh metadata of those parts.
	/// </summary>
	public static Vec3 GetOcclusalAxisFromTiltProjectProcessorFromMeshMetaData(Jaw jaw, bool upperElseLower, bool firstPartOnly)
	{
		var tps = jaw.AllPartsOfTypes(ToothPartTypeCollection.ScanData).Where(tp => tp.IsUpperElseLower == upperElseLower);
		if (tps.IsNullOrEmpty())
		{
			return Vec3.NaN;
		}
		if (firstPartOnly)
		{
			// Only the first matching part is read. If that part has no stored direction, the
			// result is NaN.
			return tps.First().GetMeshData_Direction("OcclusalAxisFromTiltProjectProcessor", true) ?? Vec3.NaN;
		}
		// A part without a stored direction adds the default vector, so it adds nothing to the sum
		// below.
		var axes = tps.Select(tp => tp.GetMeshData_Direction("OcclusalAxisFromTiltProjectProcessor", true) ?? default);
		if (axes.Count() <= 1)
		{
			// A single axis comes back as stored, without normalizing.
			return axes.FirstOrDefault();
		}
		else
		{
			// The axes are summed and then normalized, which averages their directions. For
			// example, (0,0,1) and (0,1,0) give about (0,0.707,0.707).
			return axes.Aggregate((axisA, axisB) => axisA + axisB).GetNormalized();
		}
	}
}
