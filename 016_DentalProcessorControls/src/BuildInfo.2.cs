/*
 * Holds fixed build identification values as static read-only fields that can be read without an
 * instance.
 */
namespace DentalProcessorControls
{
	public static class BuildInfo
	{
		// Fields
		public static readonly int BuildNumberDay = 7996;
		/// <summary>
		/// Stored as one unparsed text line describing the build.
		/// </summary>
		public static readonly string BuildSystemString = "welnodor GmbH, Dental CAD, Build System, Date: 2021-11-22-17:34:31, BuildDay: 7996, Type: generic-64bit-release3.0, Compiler: VC2013-64bit, Revisions:  buildsystem/release3.0/DentalCADApp/library/articulator@9505 buildsystem/release3.0/exocam/demo@7812 buildsystem/release3.0/exocam/generic@8308 buildsystem/release3.0/exocam-chairside/demo@9254 buildsystem/release3.0/exocam-chairside/generic@9542 dentalbase/release3.0@22979 dentalcad/release3.0@76807 toothselectioncontrol/release3.0/ToothSelectionControlBinaries@843";
	}
}
