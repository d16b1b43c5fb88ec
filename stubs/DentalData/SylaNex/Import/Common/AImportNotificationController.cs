// Stand-in for the host's base of an importer's notification list (SylaNex.Import.Common.AImportNotificationController): the listed imports, the active one, and the shell actions on it.
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;

namespace SylaNex.Import.Common
{
    public abstract class AImportNotificationController
    {
        protected ObservableCollection<ImportInfo> Projects { get; } = new ObservableCollection<ImportInfo>();

        public ImportInfo ActiveProject { get; set; }

        public abstract string ScanImportName { get; }

        protected abstract ICommand this[CommandAction action] { get; }

        protected abstract string GetImporterId();

        protected abstract bool CleanupPreviousInfoWhenNewArrives(ImportInfo newProject);

        protected virtual void PostLoadActiveProject(ImportInfo importInfo)
        {
        }

        public void AddProject(ImportInfo importInfo)
        {
            if (CleanupPreviousInfoWhenNewArrives(importInfo))
                Projects.Add(importInfo);
        }

        protected void LoadActiveProject()
        {
            if (ActiveProject != null)
                PostLoadActiveProject(ActiveProject);
        }

        protected void ResolveConflictActiveProject() => ActiveProject?.ConflictResolveAction?.Invoke();

        protected void OpenDentalProjectInExporer() => OpenInShell(ActiveProject?.ProjectPath);

        protected void OpenSourceProjectInExporer() => OpenInShell(ActiveProject?.OriginProjectPath);

        protected void OpenFolderInExplorerAndSelectItems() => OpenInShell(ActiveProject?.ProjectPath);

        protected bool DeleteImportProjectTriggerFile()
        {
            File.Delete(ActiveProject.ImportProjectOriginalFullTriggerFileName);
            return true;
        }

        private static void OpenInShell(string path)
        {
            if (!string.IsNullOrEmpty(path))
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
