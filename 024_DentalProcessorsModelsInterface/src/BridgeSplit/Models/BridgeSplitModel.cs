/*
 * Holds settable state for splitting a bridge: the teeth involved, the current bridge, its two
 * parts, the splitter part, insertion axes and split flags.
 */
using DentalBaseDotNet;
using DentalData;
using System.Collections.Generic;

namespace DentalProcessors.Models.Interface.BridgeSplit.Models;

public class BridgeSplitModel
{
	public Tooth AssignedTooth { get; set; }
	public Vec3 BridgeAxisInsertion { get; set; }
	public Vec3 BridgeAxisInsertionDefault { get; set; }
	public ToothPart BridgePart1 { get; set; }
	public ToothPart BridgePart2 { get; set; }
	public ToothPart BridgeSplitter { get; set; }
	public ToothPart CurrentBridge { get; set; }
	public Tooth CurrentTooth { get; set; }
	public bool SplitterWasRotatedFreely { get; set; }
	public bool ReappliedSplits { get; set; }
	public bool IsSplitThroughPreparation { get; set; }
	/// <summary>
	/// The assigned sequence is stored as given, so a deferred query re-runs each time it is
	/// enumerated.
	/// </summary>
	public IEnumerable<Tooth> ApplicableTeeth { get; set; }
}
