// Stand-in for the host's record of one import (SylaNex.Import.Common.ImportInfo).
namespace SylaNex.Import.Common
{
    public class ImportInfo
    {
        public string Id { get; set; }
        public string ProjectId { get; set; }
        public ImportState ImportState { get; set; }
        public string Error { get; set; }
        public string ProjectPath { get; set; }
        public string OriginProjectPath { get; set; }
        public string ImportProjectOriginalFullTriggerFileName { get; set; }
        public Action ConflictResolveAction { get; set; }
    }
}
