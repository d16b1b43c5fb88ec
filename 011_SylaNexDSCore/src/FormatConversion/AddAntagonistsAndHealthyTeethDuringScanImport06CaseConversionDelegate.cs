/*
 * Declares a boolean callback type that takes a DSCore project.
 */
using SylaNex.DSCore.Model;

namespace SylaNex.DSCore.FormatConversion
{
	public delegate bool AddAntagonistsAndHealthyTeethDuringScanImport06CaseConversionDelegate(DSCoreProject project);
}
