using DentalData;
using DentalData.Config;
using DentalNesting;
using System;
using System.Collections.Generic;

namespace DentalProcessorControls.NestingControls
{
    // Screw-hole feature the user picks in the dialog; not every combination with a reconstruction type is allowed,
    // e.g. AnatomicInlay doesn't have screw holes, so the combination should be not allowed.
    public enum ReconstructionFeatureSelection
    {
        /// <summary>
        /// Member names must match the ComboBoxItem Tags in the dialog XAML, which are parsed by
        /// name. Default is the zero value.
        /// </summary>
        Default,
        WithScrewChannelStraight,
        WithScrewChannelAngulated,
        CementedNoScrewHole
    }

    /// <summary>
    /// Describes one tile. Several tiles may share the same Result and differ only in
    /// IsPremillAbutment.
    /// </summary>
    public sealed class ReconstructionSelectionItem
    {
        public string CaptionKey { get; init; }            // key into ConfigBase.Translation; resolved when the item view model is built
        public string IconKey { get; init; }               // icon resource key of the tile
        public bool IsDisabled { get; init; }              // tile is shown but not clickable
        public ReconstructionType Result { get; init; }    // which v2.0 type to apply when the user clicks this tile
        /// <summary>True for the dedicated premill-abutment tile. Committed alongside the result type.</summary>
        public bool IsPremillAbutment { get; init; }
    }

    public sealed class ReconstructionSelectionGroup
    {
        public string HeaderKey { get; init; }             // localized group header
        public IReadOnlyList<ReconstructionSelectionItem> Items { get; init; }
        /// <summary>
        /// Localized hint shown next to the group header when the dialog's dropdown is on
        /// "Default" AND this group is one where the Default derivation falls back to a risky
        /// assumption. Null = no hint. E.g. "AnatomicCrowns: Assuming cemented" — the user
        /// otherwise can't tell what the default-derived screw-hole type will be.
        /// </summary>
        public string DefaultAssumptionHintKey { get; init; }
    }

    /// <summary>
    /// Type is the default value when the Undefined button was used.
    /// </summary>
    public sealed class ReconstructionSelectionResult
    {
        public ReconstructionType Type { get; init; }
        public EditReconstructionControl.ReconstructionSelectionScrewHoleType ScrewHole { get; init; }
        public bool IsPremillAbutment { get; init; }
    }

    /// <summary>
    /// Builds the visibility-gated group list shown by ReconstructionSelectionDialog.
    /// </summary>
    public static class ReconstructionSelectionGroupsBuilder
    {
        /// <param name="isWaxupBottomMode">True when the user is adding/movable-ing a wax-up bottom structure (gates out most reconstruction types).</param>
        /// <param name="isBiteSplintMode">True when the user is adding/movable-ing a bite splint (gates out the same groups as wax-up bottom).</param>
        /// <param name="premillAbutmentsSupported">Whether the active STL importer supports the premill-abutment preprocessing step. When false, the Premill Abutment tile is shown disabled.</param>
        /// <param name="allowAdditionalDrillHole">Gates the AdditionalDrillHole tile.</param>
        public static List<ReconstructionSelectionGroup> BuildGroups(
            bool isWaxupBottomMode,
            bool isBiteSplintMode,
            bool premillAbutmentsSupported,
            bool allowAdditionalDrillHole)
        {
            // Groups are added in a fixed order. That order is the input to column packing, so
            // reordering here moves groups between columns.
            List<ReconstructionSelectionGroup> groups = new();

            if (!isWaxupBottomMode && !isBiteSplintMode)
            {
                List<ReconstructionSelectionItem> items = new()
                {
                    new ReconstructionSelectionItem { CaptionKey = "AnatomicCrown.ReconstructionType", IconKey="anatomicCrownImage", Result = ReconstructionType.AnatomicCrown },
                    new ReconstructionSelectionItem { CaptionKey = "Coping", IconKey="offsetCopingImage", Result = ReconstructionType.Coping },
                    new ReconstructionSelectionItem { CaptionKey = "OverpressCrown.ReconstructionType", IconKey="overpressImage", Result = ReconstructionType.OverpressCrown },
                    new ReconstructionSelectionItem { CaptionKey = "AnatomicInlay", IconKey="anatomicInlayImage", Result = ReconstructionType.AnatomicInlay },
                    new ReconstructionSelectionItem { CaptionKey = "Veneer", IconKey="veneerImage", Result = ReconstructionType.Veneer },
                };
                groups.Add(new ReconstructionSelectionGroup { HeaderKey = "Nesting.ReconstructionSelectionDialog.Group.Crowns", Items = items, DefaultAssumptionHintKey = "Nesting.ReconstructionSelectionDialog.Default.AssumingCemented" });
            }

            if (!isWaxupBottomMode && !isBiteSplintMode)
            {
                List<ReconstructionSelectionItem> items = new()
                {
                    new ReconstructionSelectionItem { CaptionKey = "PrimaryTelescope.ReconstructionType", IconKey="primaryTelescope", Result = ReconstructionType.PrimaryTelescope }
                };
                // Secondary telescopes appear only when the setting allows them. Otherwise the
                // group holds the primary telescope alone.
                if (ApplicationSettings.NestingSTLImportAllowSelectSecondaryTelescope)
                {
                    items.Add(new ReconstructionSelectionItem { CaptionKey = "SecondaryTelescope.ReconstructionType", IconKey="secondaryTelescope", Result = ReconstructionType.SecondaryTelescope });
                }
                groups.Add(new ReconstructionSelectionGroup { HeaderKey = "Nesting.ReconstructionSelectionDialog.Group.Telescopes", Items = items, DefaultAssumptionHintKey = "Nesting.ReconstructionSelectionDialog.Default.AssumingCemented" });
            }

            // In wax-up bottom mode this group can hold only the drill-hole tile. In bite-splint
            // mode it stays empty and is omitted.
            List<ReconstructionSelectionItem> abutmentItems = new();
            if (!isWaxupBottomMode && !isBiteSplintMode)
            {
                abutmentItems.Add(new ReconstructionSelectionItem { CaptionKey = "ReconstructionType.Abutment", IconKey="abutmentImage", Result = ReconstructionType.Abutment });
                // The premill-abutment tile is always listed; when the active STL importer doesn't
                // support it, it is shown disabled so the user knows the option exists.
                abutmentItems.Add(new ReconstructionSelectionItem { CaptionKey = "PremillAbutment.ReconstructionType", IconKey="premillImage", Result = ReconstructionType.Abutment, IsPremillAbutment = true, IsDisabled = !premillAbutmentsSupported });
            }
            // Unlike the tiles above, the drill-hole tile is also offered in wax-up bottom mode.
            if (!isBiteSplintMode && allowAdditionalDrillHole)
            {
                abutmentItems.Add(new ReconstructionSelectionItem { CaptionKey = "Nesting.DataImport.AdditionalDrillHole", IconKey= "Nesting.DataImport.AdditionalDrillHole", Result = DataImport.AdditionalDrillHoleReconstructionType });
            }
            if (abutmentItems.Count > 0)
            {
                groups.Add(new ReconstructionSelectionGroup { HeaderKey = "Nesting.ReconstructionSelectionDialog.Group.Abutments", Items = abutmentItems });
            }

            if (!isWaxupBottomMode && !isBiteSplintMode && ApplicationSettings.NestingSTLImportAllowBar)
            {
                List<ReconstructionSelectionItem> items = new()
                {
                    new ReconstructionSelectionItem { CaptionKey = "Nesting.DataImport.Bar", IconKey="Nesting.DataImport.Bar", Result = ReconstructionType.Bar }
                };
                // Bar group has a hint because the Default derivation assumes an implant-supported bar.
                groups.Add(new ReconstructionSelectionGroup { HeaderKey = "Nesting.ReconstructionSelectionDialog.Group.Bar", Items = items, DefaultAssumptionHintKey = "Nesting.ReconstructionSelectionDialog.Default.AssumingOnImplant" });
            }

            // Also shown in wax-up bottom mode when the setting allows it.
            if (!isBiteSplintMode && ApplicationSettings.NestingSTLImportAllowWaxupSecondary)
            {
                List<ReconstructionSelectionItem> items = new()
                {
                    new ReconstructionSelectionItem { CaptionKey = "Nesting.WaxupSecondary.ReconstructionType", IconKey="Nesting.WaxupSecondary", Result = ReconstructionType.WaxupSecondary }
                };
                groups.Add(new ReconstructionSelectionGroup { HeaderKey = "Nesting.ReconstructionSelectionDialog.Group.SecondaryStructures", Items = items });
            }

            List<ReconstructionSelectionItem> applianceItems = new();
            // The bite-splint tile also appears in bite-splint mode, where it is the only tile in
            // the whole dialog.
            if (!isWaxupBottomMode)
            {
                applianceItems.Add(new ReconstructionSelectionItem { CaptionKey = "BiteSplint.ReconstructionType", IconKey="biteSplintImage", Result = ReconstructionType.BiteSplint });
            }
            if (!isWaxupBottomMode && !isBiteSplintMode)
            {
                if (ApplicationSettings.NestingPartialInfoImportAllowed)
                {
                    applianceItems.Add(new ReconstructionSelectionItem { CaptionKey = "PartialFramework.ReconstructionType", IconKey="partialframeworkImage", Result = ReconstructionType.PartialFramework });
                }
                if (ApplicationSettings.NestingMockupToothAllowed)
                {
                    applianceItems.Add(new ReconstructionSelectionItem { CaptionKey = "NestingMockupToothPart", IconKey="NestingMockupToothPartImage", Result = ReconstructionType.MockupTooth });
                }
            }
            if (applianceItems.Count > 0)
            {
                groups.Add(new ReconstructionSelectionGroup { HeaderKey = "Nesting.ReconstructionSelectionDialog.Group.AppliancesOther", Items = applianceItems });
            }

            return groups;
        }

        /// <summary>
        /// Per-tile interactive check used by the dialog ViewModel and by the click handler:
        /// - WithScrewChannel* is refused for inlays, veneers, bite splints, partial frameworks,
        ///   mockup teeth, secondary wax-ups and additional drill holes
        /// - Cemented is refused for abutments and additional drill holes
        /// </summary>
        public static bool IsCombinationAllowed(ReconstructionType type, ReconstructionFeatureSelection feature)
        {
            // Default allows every type, so with Default only IsDisabled greys tiles.
            switch (feature)
            {
                case ReconstructionFeatureSelection.Default:
                    return true;
                case ReconstructionFeatureSelection.WithScrewChannelStraight:
                case ReconstructionFeatureSelection.WithScrewChannelAngulated:
                    // Disabled for targets that cannot carry a screw channel.
                    if (type == ReconstructionType.AnatomicInlay)
                        return false;
                    if (type == ReconstructionType.Veneer)
                        return false;
                    if (type == ReconstructionType.BiteSplint)
                        return false;
                    if (type == ReconstructionType.PartialFramework)
                        return false;
                    if (type == ReconstructionType.MockupTooth)
                        return false;
                    if (type == ReconstructionType.WaxupSecondary)
                        return false;
                    // The drill-hole type is a value defined in DataImport and is compared by
                    // equality.
                    if (type == DataImport.AdditionalDrillHoleReconstructionType)
                        return false;
                    return true;
                case ReconstructionFeatureSelection.CementedNoScrewHole:
                    // Disabled when the target IS abutment-shaped (would be contradictory).
                    if (type == ReconstructionType.Abutment)
                        return false;
                    if (type == DataImport.AdditionalDrillHoleReconstructionType)
                        return false;
                    return true;
                // Any other feature value allows every type.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns the default ReconstructionSelectionScrewHoleType for a given reconstruction type
        /// when the user is on "Default" — WithScrewHole for abutment-shaped targets, NoScrewHole
        /// for everything else.
        /// </summary>
        public static EditReconstructionControl.ReconstructionSelectionScrewHoleType GetDefaultScrewHoleTypeForReconstructionType(ReconstructionType type)
        {
            // Example: Abutment, Bar and the drill-hole type give WithScrewHole. AnatomicCrown or
            // Veneer give NoScrewHole. This matches the crowns hint (cemented) and the bar hint
            // (on implant).
            return type switch
            {
                ReconstructionType.Abutment => EditReconstructionControl.ReconstructionSelectionScrewHoleType.WithScrewHole,
                ReconstructionType.Bar => EditReconstructionControl.ReconstructionSelectionScrewHoleType.WithScrewHole,
                _ when type == DataImport.AdditionalDrillHoleReconstructionType => EditReconstructionControl.ReconstructionSelectionScrewHoleType.WithScrewHole,
                _ => EditReconstructionControl.ReconstructionSelectionScrewHoleType.NoScrewHole
            };
        }
    }
}
