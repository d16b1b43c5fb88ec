/*
 * Enumerates four ways notes are assigned, from once per project to each tooth.
 */
namespace SylaNex.DSCore.FormatConversion
{
	public enum NoteAssignmentMode
    {
        OncePerProject,
        EachToothIndividually,
        ProjectGroup,
        TreatmentInfoGroup
    }
}
