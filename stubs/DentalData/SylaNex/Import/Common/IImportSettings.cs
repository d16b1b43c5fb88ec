// Stand-in for the host's per-importer settings contract (SylaNex.Import.Common.IImportSettings).
namespace SylaNex.Import.Common
{
    public interface IImportSettings
    {
        static abstract string ImportId { get; }
        static abstract bool ForceUseDefaultMaterialFilter { get; }
        static abstract bool IsAbutmentMaterialImport { get; }
    }
}
