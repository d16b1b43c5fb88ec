/*
 * Wraps one printable part, taken from either a ConstructionFile or a PartialFile, as a bindable
 * view model for choosing its material and shade. Each Create overload fills it from the
 * ZendeNoSettings mapping. It lists the compatible materials, picks the mapped material or a
 * fallback, and then picks a shade. It sets HideByDefault when no material is found, or, for
 * construction files, when the material matches the not-suitable regex. Material, Shade and
 * IsSelected notify through MvvmLight's Set, and a refused selection is reported with a
 * PrintPartIncompleteDefinitionMessage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DentalConfig;
using SylaNex.DentalObjects.InterOp.SolverenFormats;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using ZendeNo.InterOp._FENDELOR.Model;

namespace ZendeNo.InterOp._FENDELOR.ViewModel
{
    public class PrintPartViewModel : ViewModelBase
    {
        private ConstructionFile _source;
        private PartialFile      _sourcePartial;
        private ZendeNoSettings  _mappingConfig;

        private List<MaterialViewModel> _materials;
        private MaterialViewModel       _material;

        private bool _isSelected;

        private MaterialShadeViewModel _shade;

        public PrintPartViewModel()
        {
        }

        /// <summary>
        /// Returns a new list on every read, ordered by what TOOTH_NUMBER_TO_EXTENDED returns for
        /// each tooth number. It is empty rather than null when Source is null.
        /// </summary>
        public List<Tooth> Teeth => Source?.Teeth.OrderBy(t => dorlaNia.ToothServices.TOOTH_NUMBER_TO_EXTENDED(t.Number)).ToList() ?? new List<Tooth>();

        public bool ShowToothColorInfo { get; set; }

        public bool HideByDefault { get; set; }

        public bool PartMaterialNotSuitableForPrinting { get; set; }

        public ConstructionFile Source => _source;

        public PartialFile SourcePartial => _sourcePartial;

        /// <summary>
        /// The construction file takes precedence over the partial file. The result is an empty
        /// string when neither is set, as with a parameterless construction.
        /// </summary>
        public string FileName
        {
            get
            {
                if (_source != null)
                {
                    return _source.Filename;
                }
                else if (_sourcePartial != null)
                {
                    return _sourcePartial.FileName;
                }

                return "";
            }
        }

        public string Info1 { get; set; }

        public string Info2 { get; set; }

        /// <summary>
        /// HasMaterials is derived from this list, so its change is raised too.
        /// </summary>
        public List<MaterialViewModel> Materials
        {
            get
            {
                return _materials;
            }
            set
            {
                Set(() => Materials, ref _materials, value);
                RaisePropertyChanged(() => HasMaterials);
            }
        }

        /// <summary>
        /// False when the list is null or empty.
        /// </summary>
        public bool HasMaterials => _materials?.Count > 0;

        public MaterialViewModel Material
        {
            get
            {
                return _material;
            }
            // Shades and ShowShades are computed from Material, so they must be re-raised here. A
            // single shade, or the first-shade setting, makes Shade the first shade of the new
            // material. Otherwise Shade keeps whatever it held before.
            set
            {
                Set(() => Material, ref _material, value);
                RaisePropertyChanged(() => ShowShades);
                RaisePropertyChanged(() => Shades);
                if (Shades?.Count > 0)
                {
                    {
                        if (Shades.Count == 1 || Config.ApplicationSettings.UseFirstAvailableMaterialShadeWhenMaterialChanged)
                        {
                            Shade = Shades[0];
                            RaisePropertyChanged(() => Shade);
                        }
                    }
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            // Only a change to true is checked; deselecting always goes through. When the warning
            // setting is on and there is no material, or shades are shown but none is chosen, the
            // message is sent. The method then returns without changing _isSelected or raising a
            // notification.
            set
            {
                var material = Material;
                if (value)
                {
                    if (Config.ApplicationSettings.WarnUserAndForbidSelectionIfPartDataAreIncomplete)
                    {
                        if (material == null || (ShowShades && Shade == null))
                        {
                            Messenger.Default.Send(new PrintPartIncompleteDefinitionMessage());
                            return;
                        }
                    }
                }

                Set(() => IsSelected, ref _isSelected, value);
            }
        }

        public List<MaterialShadeViewModel> Shades => Material?.Shades;

        public MaterialShadeViewModel Shade
        {
            get
            {
                return _shade;
            }
            set
            {
                Set(() => Shade, ref _shade, value);
            }
        }

        /// <summary>
        /// True only when a material is chosen and its shade list has at least one entry.
        /// </summary>
        public bool ShowShades => Material != null && Shades != null && Shades.Count > 0;

        public string SourceMaterial
        {
            get
            {
                if (_source != null)
                {
                    return _source.Material;
                }
                else if (_sourcePartial != null)
                {
                    return _sourcePartial.Material;
                }

                return "";
            }
        }

        public string SourceMaterialName
        {
            get
            {
                if (_source != null)
                {
                    return _source.MaterialName;
                }
                else if (_sourcePartial != null)
                {
                    return _sourcePartial.MaterialName;
                }

                return "";
            }
        }

        public string PartIntendedForPrinting => ConfigBase.Translation[PartMaterialNotSuitableForPrinting ? "printable_not_suitable_for_printing" : "printable_suitable_for_printing"];

        public string SourceToothColor { get; set; }

        /// <summary>
        /// A partial file always reports the literal "Partial", not a name taken from the file.
        /// </summary>
        public string SourcePartName
        {
            get
            {
                if (_source != null)
                {
                    return _source.PartName;
                }
                else if (_sourcePartial != null)
                {
                    return "Partial";
                }

                return "";
            }
        }

        /// <summary>
        /// Falls back to Crown when neither source file is set.
        /// </summary>
        public PartType PartType
        {
            get
            {
                if (_source != null)
                {
                    return _source.PartType;
                }
                else if (_sourcePartial != null)
                {
                    return PartType.Partial;
                }

                return PartType.Crown;
            }
        }

        /// <summary>
        /// For a construction file the result is null when there are no tooth numbers. Otherwise it
        /// is true if any number is below 30, so {36, 21} gives true and {36, 45} gives false. A
        /// partial file is upper exactly when its name contains "upper" in any casing.
        /// </summary>
        public bool? IsUpper
        {
            get
            {
                if (_source != null)
                {
                    return _source.ToothNumbers?.Count > 0 ? _source.ToothNumbers.Any(t => t < 30) : null;
                }
                else if (_sourcePartial != null)
                {
                    return _sourcePartial.FileName.ToLowerInvariant().Contains("upper");
                }

                return null;
            }
        }

        public string GroupId { get; private set; }

        /// <summary>
        /// Builds the view model for a construction file. The compatible materials become
        /// Materials, and the material mapped from cf.Material is then selected, with tooth colour
        /// and fallback rules choosing the shade.
        /// </summary>
        public static PrintPartViewModel Create(ConstructionFile cf, PartSource source, ZendeNoSettings container)
        {
            var result = new PrintPartViewModel();

            result._source                 = cf;
            // Tooth colour details are shown only for parts whose source is CAD.
            result.ShowToothColorInfo      = source == PartSource.CAD;
            result._mappingConfig          = container;
            result.Info1                   = ConfigBase.Translation[container.GetGroupIdForPart(cf.PartType) + "_part_type_name"];
            result.Info2                   = ConstructionParseInfo.GenerateTeethInfo(cf.ToothNumbers);
            result.GroupId                 = container.GetGroupIdForPart(cf.PartType) + "_selection_group";
            var materials = container.GetMaterialsCompatibleWithPart(cf.PartType);
            result.Materials = materials.Select(m => new MaterialViewModel(m, m.Shades.Select(ms => new MaterialShadeViewModel(ms)).ToList())).ToList();

            // No mapping leads to one of two outcomes. Either the first compatible material is
            // used, or the part stays without a material and starts hidden.
            var material = container.FindByExternalMaterialAndPartType(cf.Material, cf.PartType);
            if (material == null)
            {
                if (Config.ApplicationSettings.UseFirstAvailableMaterialIfMappingIsMissing)
                {
                    material = materials.FirstOrDefault();
                }
                else
                {
                    result.HideByDefault = true;
                }
            }

            if (material != null)
            {
                // The mapped material may be missing from the compatible list. It is appended so
                // the lookup below can still find and select it.
                if (!result.ContainsMaterial(material.Id))
                {
                    result.Materials.Add(new MaterialViewModel(material, material.Shades.Select(ms => new MaterialShadeViewModel(ms)).ToList()));
                }

                // Setting Material through its property may already set Shade to the first shade,
                // by way of the Material setter.
                result.Material = result.Materials.FirstOrDefault(mvm => mvm.Name == material.Id);
                if (result.Shades != null)
                {
                    {
                        // A single tooth colour from a CAD source selects the shade whose Name
                        // equals that colour. It overwrites any shade set by the Material setter,
                        // and leaves null when nothing matches. Two or more colours skip this
                        // matching.
                        var colors = cf.GetToothColors();
                        if (colors.Count == 1)
                        {
                            if (source == PartSource.CAD)
                            {
                                result.Shade = result.Shades.FirstOrDefault(s => s.Name == colors[0]);
                            }
                        }

                        // If colour matching left no shade, the first shade is used when the
                        // setting allows it or when only one shade exists.
                        if (result.Shade == null)
                        {
                            if (Config.ApplicationSettings.UseFirstAvailableMaterialShadeIfMappingIsMissing ||
                                result.Shades.Count == 1)
                            {
                                result.Shade = result.Shades.FirstOrDefault();
                            }
                        }
                    }
                }
            }

            string regex           = null;
            // Reads the not-suitable pattern from the settings into regex and checks it is not
            // blank. A blank or missing pattern skips the whole check.
            var    regexIsNotNull  = !string.IsNullOrWhiteSpace(regex                                                    = Config.ApplicationSettings.MaterialNotSuitableForPrintingByDefaultRegex);
            if (regexIsNotNull)
            {
                var ignore_dependsOn_PartType = Config.ApplicationSettings.PartTypeIgnoreMaterialNotSuitableForPrintingByDefaultRegex;
                var ignore_dependsOn_Source = Config.ApplicationSettings.PartSourceIgnoreMaterialNotSuitableForPrintingByDefaultRegex;

                if (cf.Material != null)
                {
                    // The pattern is matched against the external material string from the file,
                    // not the mapped material's Id, ignoring case.
                    var materialNameMatchedNotSuitableRegex = Regex.IsMatch(cf.Material, regex, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                    if (materialNameMatchedNotSuitableRegex)
                    {
                        // A null ignore list excludes nothing. A part is flagged only if neither
                        // its part type nor its source is in an ignore list. Flagging hides it by
                        // default and switches PartIntendedForPrinting to the not-suitable text.
                        if (ignore_dependsOn_PartType == null || !ignore_dependsOn_PartType.Contains(cf.PartType))
                        {
                            if (ignore_dependsOn_Source == null || !ignore_dependsOn_Source.Contains(source))
                            {
                                result.HideByDefault = true;
                                result.PartMaterialNotSuitableForPrinting = true;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the view model for a partial file using PartType.Partial throughout. Unlike the
        /// construction-file overload, it does no tooth colour matching and no not-suitable regex
        /// check. ShowToothColorInfo stays false.
        /// </summary>
        public static PrintPartViewModel Create(PartialFile pf, ZendeNoSettings container)
        {
            var result = new PrintPartViewModel();

            result._sourcePartial        = pf;
            result._mappingConfig        = container;
            // The enum name of PartType.Partial forms the translation and group keys, matching the
            // keys built from GetGroupIdForPart in the other overload.
            result.GroupId               = PartType.Partial + "_selection_group";
            result.Info1                 = ConfigBase.Translation[PartType.Partial + "_part_type_name"];
            // The arch text is chosen from the file name, in the same way as IsUpper: it is
            // "upper_arc" if the name contains "upper", otherwise "lower_arc".
            result.Info2                 = ConfigBase.Translation[pf.FileName.ToLowerInvariant().Contains("upper") ? "upper_arc" : "lower_arc"];
            var materials = container.GetMaterialsCompatibleWithPart(PartType.Partial);
            result.Materials = materials.Select(m => new MaterialViewModel(m, m.Shades.Select(ms => new MaterialShadeViewModel(ms)).ToList())).ToList();

            var material = container.FindByExternalMaterialAndPartType(pf.Material, PartType.Partial);
            if (material == null)
            {
                if (Config.ApplicationSettings.UseFirstAvailableMaterialIfMappingIsMissing)
                {
                    material = materials.FirstOrDefault();
                }
                else
                {
                    result.HideByDefault = true;
                }
            }

            if (material != null)
            {
                if (!result.ContainsMaterial(material.Id))
                {
                    result.Materials.Add(new MaterialViewModel(material, material.Shades.Select(ms => new MaterialShadeViewModel(ms)).ToList()));
                }

                result.Material = result.Materials.FirstOrDefault(mvm => mvm.Name == material.Id);
                if (result.Shades != null)
                {
                    {
                        // Shade may already be set by the Material setter, in which case the
                        // fallback is skipped.
                        if (result.Shade == null)
                        {
                            if (Config.ApplicationSettings.UseFirstAvailableMaterialShadeIfMappingIsMissing ||
                                result.Shades.Count == 1)
                            {
                                result.Shade = result.Shades.FirstOrDefault();
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Compares against Name, which holds the material model's Id. Returns false when Materials
        /// is null.
        /// </summary>
        public bool ContainsMaterial(string id)
        {
            return Materials?.Any(m => m.Name == id) == true;
        }

        /// <summary>
        /// The same condition that IsSelected requires before it accepts selection when the warning
        /// setting is on.
        /// </summary>
        public bool IsPrintInfoValid => Material != null && (!ShowShades || Shade != null);

        /// <summary>
        /// Returns an empty string when no mapping configuration was supplied. Otherwise the
        /// mapping is asked for the build style of the chosen material model and shade model,
        /// passing null for the shade when none is selected.
        /// </summary>
        public string BuildStyle => _mappingConfig == null ? "" : _mappingConfig.GetBuildStyle(Material.MaterialModel, Shade?.ShadeModel);
    }
}
