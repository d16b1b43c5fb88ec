/*
 * Declares read-only settings for abutment marker matching: file name and path, marker colour and
 * radius, opacities, feature switches, a regex, part types, a timing value and a clip ratio. The
 * interface also carries a string constant for a tooth meta key; as a const it is implicitly
 * static, so code reads it as
 * IAbutmentMarkerMatchingConfigService.ImplantReferenceWasImportedForToothMetaKey without an
 * implementation.
 */
using System.Text.RegularExpressions;
using System.Drawing;

using DentalData;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services
{
    public interface IAbutmentMarkerMatchingConfigService
    {
        /// <summary>
        /// Indicates that <see cref="ImplantReference"/> was imported for a
        /// <see cref="DentalData.Tooth">tooth</see>. The meta value must be set by
        /// the <see cref="IProcessor">processor</see> that performs the importing.
        /// </summary>
        public const string ImplantReferenceWasImportedForToothMetaKey = "AbutmentMarker_ImplantReferenceWasImportedForTooth";

        string ConnectionDisplayInfoFileName { get; }
        /// <summary>
        /// File name and absolute path are separate values; nothing in this contract ties one to
        /// the other.
        /// </summary>
        string ConnectionDisplayInfoPathAbsolute { get; }

        /// <summary>
        /// Color is System.Drawing.Color, from the using at the top of the file.
        /// </summary>
        Color RegistrationClickMarkerColor { get; }
        double RegistrationClickMarkerRadius { get; }

        /// <summary>Whether the matching is used within a context of implant planning.</summary>
        bool ImplantPlanningMode { get; }
        bool AbutmentMatchingAllowedWithExistingPlanningImplant { get; }

        bool AbutmentMarkerProcessorUseNewProcessor { get; }

        double DistanceVisualizationMaxDistance { get; }
        bool AbutmentMatchingAlwaysShowDistances { get; }

        /// <summary>
        /// An int whose unit this contract does not state.
        /// </summary>
        int TimeLagBetweenMarkerCutRatioChangeAndAutomaticMatching { get; }
        bool AllowConnectionSelection { get; }
        bool SupportImplantReferenceFiles { get; }

        /// <summary>
        /// The opacity values are doubles and the contract fixes no range for any of them.
        /// </summary>
        double SupportOpacityDuringMatching { get; }
        double MarkerOpacityDuringMatching { get; }

        double MarkerScanOpacityWhenTransparent { get; }
        double MarkerScanOpacity { get; }

        double SupportOpacityAfterMatching { get; }

        bool EnableLibraryDownload { get; }
        /// <summary>
        /// A plain string rather than a Uri, so its form is not checked by the type.
        /// </summary>
        string LibraryDownloadUrl { get; }

        bool StartProstheticSelectionAutomaticallyWhenSwitchingToToothWithUnfinishedSelection { get; }

        /// <summary>
        /// Exposed as a compiled Regex instance, so callers match with it directly instead of
        /// building one from a pattern.
        /// </summary>
        Regex LibraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry { get; }

        /// <summary>
        /// A ToothPartTypeCollection, the same type the articulator config uses for its alignment
        /// part types.
        /// </summary>
        ToothPartTypeCollection ToothPartTypesInterestingForPartNumberMatch { get; }

        bool EnablePartAngulationFilter { get; }

        /// <summary>
        /// Whether the library restriction regex of the dental project should be ignored.
        /// </summary>
        bool IgnoreLibraryRestrictionRegexFromDentalProject { get; }

        bool SortLibrariesAlphabeticallyByRootKeywordOrdinalIgnoreCaseOrDisplayInformation { get; }
        /// <summary>
        /// A double whose range this contract does not fix.
        /// </summary>
        double MaximalMarkerClipRatio { get; }
        bool AllowWithExistingAbutmentBottom { get; }
        bool IsModelCreatorMode { get; }

        bool CheckForModelAnalogCompatibility { get; }

        bool ReuseSupportTransformationInsteadOfAutomaticallyRematchingIfAbutmentBottomExists { get; }
        bool CanLibraryRestrictionRegexFilterBeDisabled { get; }
        bool AlsoVerifyAsymmetricAxisWhenReusingSupportTransformation { get; }
    }
}
