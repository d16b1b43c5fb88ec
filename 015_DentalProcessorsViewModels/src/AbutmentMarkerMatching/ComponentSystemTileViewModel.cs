/*
 * Supplies a product tile with the supplier name, logo, preview image, product name and favorite
 * flag of a component system. All of these are read from the library entry selected on the model's
 * first child config. Icon file names are joined to that entry's directory through the injected
 * file system service, and the product name drops everything up to and including the first " - "
 * separator. The favorite flag is written into the model, and the model's IsFavorite changes are
 * relayed as notifications while the model is loaded.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DentalConfig.ComponentModel;
using DentalConfig.Services.FileSystem;
using DentalConfig.ViewModels;
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;
using DentalHelperLib;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
    public class ComponentSystemTileViewModel : ViewModelWithModel<ComponentSystemModel>, IComponentSystemTileViewModel, IProductTileViewModel, IViewModel, INotifyPropertyChanged, IFavoriteViewModel, IViewModelWithModel
    {
        IFileSystemService _fileSystemService;

        public ComponentSystemTileViewModel(IFileSystemService FileSystemService)
        {
            _fileSystemService = FileSystemService;
        }

        #region Properties


        /// <summary>
        /// Null rather than empty when the icon name or the entry directory is missing; see
        /// GetFullPath.
        /// </summary>
        public string SupplierLogoPath => GetFullPath(ImplantConfig?.SelectedSupplierV4IconFilename);

        public string SupplierDisplayName => ImplantLibraryEntry?.Supplier ?? string.Empty;

        public string ProductPreviewPath => GetFullPath(ImplantConfig?.SelectedPreviewV4IconFilename);

        public bool IsFavorite 
        { 
            get => ModelInternal.IsFavorite;
            // There is no local backing field, so the value lives only on the model. The UI is
            // notified through the subscription registered in OnModelLoaded.
            set => ModelInternal.Set(m => m.IsFavorite, value);
        }

        public string ProductDisplayName => GetComponentSystemName(ProductFullDisplayName);

        public string ProductFullDisplayName => ImplantLibraryEntry?.DisplayInformation ?? string.Empty;




        #endregion

        #region Private properties

        /// <summary>
        /// Only the first child config is consulted. With none, every derived property falls back
        /// to empty or null.
        /// </summary>
        private ImplantConfig? ImplantConfig => ModelInternal.ChildConfigs.FirstOrDefault();

        private ImplantLibraryEntry? ImplantLibraryEntry => ImplantConfig?.SelectedLibraryEntry;


        #endregion

        #region Initializers

        protected override void OnModelLoaded()
        {
            ModelInternal.RegisterOnPropertyChanged(this, (o, args) =>
            {
                RaisePropertyChanged(nameof(IsFavorite));
            },
                nameof(IsFavorite)
            );
        }

        protected override void OnModelUnloaded(ComponentSystemModel oldModel)
        {
            oldModel.UnRegisterPropertyChanged(this);
        }

        #endregion

        #region Methods

        private string? GetFullPath(string? fileName)
        {
            // The pattern both null-checks and binds the directory, so a missing config, entry or
            // directory returns null instead of a joined path.
            if (fileName is null || ModelInternal.ChildConfigs.FirstOrDefault()?.SelectedLibraryEntry?.FullDirectoryName is not string fullPathToSystemSubTypeConfig)
            {
                return null;
            }

            return _fileSystemService.JoinPaths(fullPathToSystemSubTypeConfig, fileName);

        }

        internal const string ManufacturerSystemNameSeparator = " - ";
        private string GetComponentSystemName(string libraryDisplayName)
        {
            // For "Maker - LineX" the separator is at index 5, so Substring(3 + 5) yields "LineX".
            // Only the first occurrence counts, so "A - B - C" gives "B - C", and "Maker - " gives
            // an empty string.
            int suffixIndex = libraryDisplayName.IndexOf(ManufacturerSystemNameSeparator);

            string componentSystemName;

            // Any found separator leads to the cut. A name without it, including the empty
            // fallback, is returned unchanged.
            if (suffixIndex >= 0 && (suffixIndex != 0 || libraryDisplayName.Length != 0))
            {
                //Cut the manufacturer in front
                componentSystemName = libraryDisplayName.Substring(ManufacturerSystemNameSeparator.Length + suffixIndex);
            } else
            {
                componentSystemName = libraryDisplayName;
            }

            return componentSystemName;
        }

        #endregion
    }
}
