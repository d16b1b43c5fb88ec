/*
 * Builds the supplier, connection and platform-size models offered for implant connection
 * selection from an XML display-info file, keeping only entries the given prosthetic configs refer
 * to. CreateSuppliersModel loads the file and recursively validates it. It then maps each supplier
 * through selector-returning helpers nested as supplier, connection and platform size, and filters
 * bottom-up by connection ID. Relative logo and preview file names become paths under the
 * configured display-info directory, and previews fall back between connection and platform size.
 * The service keeps only its three injected dependencies, so calls do not depend on each other.
 */
using DentalConfig.Services;
using DentalConfig.Services.FileSystem;
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services
{
    public class ImplantConnectionSelectionModelFactoryService : IImplantConnectionSelectionModelFactoryService
    {
        public ImplantConnectionSelectionModelFactoryService(
          IAbutmentMarkerMatchingConfigService ConfigService,
          IXmlSerializerService XmlSerializerService,
          IFileSystemService FileSystemService)
        {
            configService = ConfigService;
            xmlSerializerService = XmlSerializerService;
            fileSystemService = FileSystemService;
        }

        public IReadOnlyCollection<ImplantSupplierModel> CreateSuppliersModel(
          IEnumerable<ImplantConfig> prostheticConfigs)
        {
            // The display info is read from the XML file and validated on every call and is never
            // cached, so edits to the file show on the next call, and a missing or invalid file
            // makes every call throw.
            ImplantConnectionDisplayInfo connectionDisplayInfo = LoadImplantConnectionDisplayInfo();
            // Flattens the selected connection IDs of all configs into one set, so duplicates
            // collapse. With no configs, or none selecting any ID, the set is empty, every
            // platform size and so every connection and supplier is dropped, and the result is an
            // empty array.
            HashSet<string> connectionIDsFromProstheticConfigs = (from config in prostheticConfigs
                                                                  from connectionID in config.SelectedImplantConnectionIDs
                                                                  select connectionID).ToHashSet();
            // Filtering cascades upward: platform sizes not in the set are removed, then
            // connections left with no platform sizes, and here suppliers left with no
            // connections.
            return connectionDisplayInfo.Suppliers.Select(CreateImplantSupplierModelRestrictedTo(connectionIDsFromProstheticConfigs)).Where(
                (ImplantSupplierModel supplierModel) => supplierModel.Connections.Count > 0).ToArray();
        }

        private ImplantConnectionDisplayInfo LoadImplantConnectionDisplayInfo()
        {
            ImplantConnectionDisplayInfo connectionDisplayInfo;
            // Any failure, whether from deserializing the file or from validation, is rethrown
            // wrapped in ImplantConnectionSelectionModelFactoryServiceException with the original
            // as inner exception.
            try
            {
                connectionDisplayInfo = xmlSerializerService.Deserialize<ImplantConnectionDisplayInfo>(configService.ConnectionDisplayInfoFileName);
                Validate(connectionDisplayInfo);
            }
            catch (Exception ex)
            {
                throw new ImplantConnectionSelectionModelFactoryServiceException(ex);
            }
            return connectionDisplayInfo;
        }

        /// <summary>
        /// Validates the data annotations of the object and then, depth-first, of every non-null
        /// property value. A collection is not passed to Validate itself, but each of its non-null
        /// elements is. The first broken attribute makes Validator.ValidateObject throw
        /// ValidationException, which ends the walk.
        /// </summary>
        private void Validate(object objectToValidate)
        {
            ValidationContext ValidationContext = new ValidationContext(objectToValidate);
            // Passing true checks every attribute, such as MinLength on a list property, not only
            // Required.
            Validator.ValidateObject(objectToValidate, ValidationContext, true);
            foreach (System.Reflection.PropertyInfo PropertyInfo in objectToValidate.GetType().GetProperties())
            {
                object PropertyValue = PropertyInfo.GetValue(objectToValidate);
                if (PropertyValue != null)
                {
                    if (PropertyValue is IEnumerable IPropertyIEnumerableValue)
                    {
                        foreach (object IPropertySubvalue in IPropertyIEnumerableValue)
                        {
                            if (IPropertySubvalue != null)
                                Validate(IPropertySubvalue);
                        }
                    }
                    else
                        Validate(PropertyValue);
                }
            }
        }

        /// <summary>
        /// Returns a selector rather than a model so that it can be handed to Select with the ID
        /// set captured.
        /// </summary>
        private Func<ImplantSupplier, ImplantSupplierModel> CreateImplantSupplierModelRestrictedTo(
          HashSet<string> connectionIDsFromProstheticConfigs)
        {
            return (ImplantSupplier implantSupplier) =>
            {
                // Connections whose platform sizes were all filtered out are dropped here.
                ImplantConnectionModel[] ConnectionsModels = implantSupplier.Connections.Select(
                    CreateImplantConnectionModelRestrictedTo(connectionIDsFromProstheticConfigs, implantSupplier)).Where(
                    (ImplantConnectionModel connectionModel) => connectionModel.PlatformSizes.Count > 0).ToArray();
                return new ImplantSupplierModel(
                    implantSupplier.DisplayName,
                    GetFullPathOrNull(
                    implantSupplier.LogoFileName),
                    ConnectionsModels);
            };
        }

        private Func<ImplantConnection, ImplantConnectionModel> CreateImplantConnectionModelRestrictedTo(
          HashSet<string> connectionIDsFromProstheticConfigs,
          ImplantSupplier implantSupplier)
        {
            return (ImplantConnection implantConnection) =>
            {
                // Platform sizes are kept only when their ConnectionID is in the set gathered from
                // the prosthetic configs, and they keep their order from the file.
                ImplantConnectionPlatformSizeModel[] platformSizeModels = implantConnection.PlatformSizes.Select(CreateImplantConnectionPlatformSizeModel(implantSupplier, implantConnection)).Where(
                    (ImplantConnectionPlatformSizeModel platformSizeModel) => connectionIDsFromProstheticConfigs.Contains(platformSizeModel.ConnectionID)).ToArray();
                // Connection preview is its own file name if set, otherwise that of the first
                // platform size in file order that has one, otherwise null. This fallback looks at
                // all platform sizes, including those filtered out above.
                string connectionPreviewFileName = implantConnection.PreviewFileName ?? implantConnection.PlatformSizes.FirstOrDefault(
                    (ImplantConnectionPlatformSize platformSize) => platformSize.PreviewFileName != null)?.PreviewFileName;
                return new ImplantConnectionModel(
                    implantSupplier.DisplayName,
                    GetFullPathOrNull(implantSupplier.LogoFileName),
                    implantConnection.DisplayName,
                    GetFullPathOrNull(connectionPreviewFileName),
                    implantSupplier.Keyword + "_" + implantConnection.Keyword,
                    platformSizeModels);
            };
        }

        private Func<ImplantConnectionPlatformSize, ImplantConnectionPlatformSizeModel> CreateImplantConnectionPlatformSizeModel(
          ImplantSupplier implantSupplier,
          ImplantConnection implantConnection)
        {
            return (ImplantConnectionPlatformSize platformSize) =>
            {
                // A platform size without a preview falls back to its connection's own preview,
                // not to a sibling platform size, and both being null gives null.
                string platormSizePreviewFileName = GetFullPathOrNull(platformSize.PreviewFileName) ?? GetFullPathOrNull(implantConnection.PreviewFileName);
                return new ImplantConnectionPlatformSizeModel(
                    implantSupplier.DisplayName,
                    GetFullPathOrNull(implantSupplier.LogoFileName),
                    implantConnection.DisplayName,
                    platormSizePreviewFileName,
                    platformSize.DisplayName,
                    $"{implantSupplier.Keyword}_{implantConnection.Keyword}_{platformSize.Keyword}");
            };
        }

        /// <summary>
        /// File names from the XML are relative to the configured absolute display-info directory.
        /// A null name passes through as null, so callers can chain ?? fallbacks.
        /// </summary>
        private string? GetFullPathOrNull(
          string? fileName)
        {
            if (fileName == null)
                return null;
            return fileSystemService.JoinPaths(configService.ConnectionDisplayInfoPathAbsolute, fileName);
        }

        private IAbutmentMarkerMatchingConfigService configService;
        private IXmlSerializerService xmlSerializerService;
        private IFileSystemService fileSystemService;
    }
}
