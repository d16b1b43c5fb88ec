/*
 * Flattens one tooth's abutment data from three kinds of imported restoration into a single
 * immutable record, so that later steps receive only the tooth number, material, shades and
 * retention, and not the API objects. Each factory copies the FDI tooth position and the material
 * name the caller passes in. The custom-abutment factory reads the crown shade, the abutment shade
 * and the abutment's retention type. The two bridge factories take the shade and retention from
 * the parent indication's parameters and leave the abutment material and shade null. All three
 * reduce the retention text to a boolean through one shared parser.
 */
using SylaNex.DSCore.Model.Api;

namespace SylaNex.DSCore.Model;

/// <summary>
/// Represents the parameters to imported API objects to avoid passing unrelated objects between methods.
/// </summary>
internal record AbutmentInfo
{
    public int ToothNumber { get; init; }

    public string? MaterialName { get; init; }

    public string? DSCoreCrownShade { get; init; }

    public string? DSCoreAbutmentMaterial { get; init; }

    public string? DSCoreAbutmentShade { get; init; }

    public bool IsScrewRetained { get; init; }

    public static AbutmentInfo FromAbutmentRestoration(DSCoreCustomAbutmentRestoration restoration, string? materialName)
    {
        return new()
        {
            ToothNumber = restoration.ToothPositionFdi,
            MaterialName = materialName,
            DSCoreCrownShade = restoration.Crown?.Shade,
            DSCoreAbutmentMaterial = restoration.Abutment?.Material,
            DSCoreAbutmentShade = restoration.Abutment?.Shade,
            IsScrewRetained = ParseIsScrewRetained(restoration.Abutment?.RetentionType),
        };
    }

    public static AbutmentInfo FromBridgeAbutmentImplant(DSCoreImplantBridgeAbutmentImplant restoration, DSCoreImplantBridgeAbutmentIndication parentIndication, string? materialName)
    {
        return new()
        {
            ToothNumber = restoration.ToothPositionFdi,
            MaterialName = materialName,
            DSCoreCrownShade = parentIndication.Parameters?.ToothShade,
            IsScrewRetained = ParseIsScrewRetained(parentIndication.Parameters?.BridgeRetention),
        };
    }

    public static AbutmentInfo FromBridgeSuprastructureImplant(DSCoreImplantBridgeSuprastructureImplant restoration, DSCoreImplantBridgeSuprastructureIndication parentIndication, string? materialName)
    {
        return new()
        {
            ToothNumber = restoration.ToothPositionFdi,
            MaterialName = materialName,
            DSCoreCrownShade = parentIndication.Parameters?.ToothShade,
            IsScrewRetained = ParseIsScrewRetained(parentIndication.Parameters?.BridgeRetention),
        };
    }

    /// <summary>
    /// Only the text SCREW_RETAINED, in any letter case, yields true. Null, empty or any other
    /// value gives false, so a missing Abutment or Parameters object also counts as not
    /// screw-retained.
    /// </summary>
    private static bool ParseIsScrewRetained(string? dscoreRetentionType)
    {
        return "SCREW_RETAINED".Equals(dscoreRetentionType, StringComparison.OrdinalIgnoreCase);
    }
}
