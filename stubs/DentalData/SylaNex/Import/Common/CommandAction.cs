// Stand-in for the host's actions of an import notification (SylaNex.Import.Common.CommandAction).
namespace SylaNex.Import.Common
{
    public enum CommandAction
    {
        OpenProject,
        OpenProjectInExplorer,
        OpenOriginProjectInExplorer,
        RemoveProject,
        OverrideProject,
        KeepProject,
        ResolveConflict,
        ShowChanges,
        ShowErrors,
        DeleteProjectImportTriggerFile
    }
}
