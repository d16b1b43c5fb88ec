/*
 * Supplies a supplier tile with a logo path and a display name, both read on each access from the
 * first entry of the supplier model's ChildConfigs. The logo path joins the selected library
 * entry's directory with the icon file name through the injected file system service. It is null
 * when either part is missing. The name falls back to an empty string.
 */
using DentalConfig.Services.FileSystem;
using DentalHelperLib;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;
using DentalData;
using System.Linq;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalConfig.ComponentModel;
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
  public class ProstheticSupplierTileViewModel : ViewModelWithModel<SupplierModel>, IProstheticSupplierTileViewModel
  {

    internal IFileSystemService FileSystemService { get; }
    public ProstheticSupplierTileViewModel(IFileSystemService fileSystemService)
    {
      FileSystemService = fileSystemService;
    }

    public string? SupplierLogoPath {
      get {
        // Only the first child config is used, so an empty ChildConfigs gives null here and an
        // empty SupplierDisplayName below.
        var selectedSupplierV4IconFileName = this.ModelInternal.ChildConfigs.FirstOrDefault()?.SelectedSupplierV4IconFilename;
        if (selectedSupplierV4IconFileName is null) return null;
        var selectedLibraryEntryDirectory = this.ModelInternal.ChildConfigs.FirstOrDefault()?.SelectedLibraryEntry?.FullDirectoryName;
        if (selectedLibraryEntryDirectory is null) return null;
        return FileSystemService.JoinPaths(selectedLibraryEntryDirectory, selectedSupplierV4IconFileName);
      }
    }

    public string SupplierDisplayName => this.ModelInternal.ChildConfigs.FirstOrDefault()?.SelectedLibraryEntry?.Supplier ?? string.Empty;
  }
}
