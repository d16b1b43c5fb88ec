// Stand-in for the CAD host's DentalData.ImplantConfig: the library entry selected for an implant position.
using DentalBaseDotNet;

namespace DentalData;

public class ImplantConfig
{
    public ImplantLibraryEntry SelectedLibraryEntry { get; set; }
    public ImplantTypeConfig SelectedType { get; set; }
    public ImplantSubtypeConfig SelectedSubtype { get; set; }
    public string DisplayInformationDescriptorForSelected { get; set; }
    public string DisplayInformationDescriptorForSelectedWithoutKeywords { get; set; }
    public string DisplayInformationDescriptorForSelectedWithoutKeywordsWithLineBreak { get; set; }
    public string SelectedSupplierV4IconFilename { get; set; }
    public string SelectedPreviewV4IconFilename { get; set; }
    public double SelectedReferenceHeightOffset { get; set; }
    // The bone height offset of the selection; null when the library gives none.
    public double? SelectedBoneHeightOffset { get; set; }
    public double SelectedReferenceRotationOffset { get; set; }
    public string CAMDescriptorForSelected { get; set; }
    public List<string> SelectedImplantConnectionIDs { get; set; } = new();
    public List<string> InfoSignatures { get; set; } = new();
    public string SelectedRegulatoryClearance { get; set; }
    public string SelectedRegulatoryUnavailability { get; set; }
    public bool UseAnyWay { get; set; }
    public bool IsSigned { get; set; }
    // The matrix to the secondary connection of an angulated implant; null for a straight one.
    public Matrix4? SelectedMatrixToSecondaryConnection { get; set; }
    // The official length and diameters of the selection as the library states them; null when it states none.
    public double? SelectedImplantLengthOfficialForDisplay { get; set; }
    public double? SelectedImplantPlatformDiameterOfficialForDisplay { get; set; }
    public double? SelectedImplantBodyDiameterOfficialForDisplay { get; set; }
    // The reference colour of the most specific selection (subtype, type, library entry); Color.Empty when none has one.
    public System.Drawing.Color SelectedReferenceColor
        => SelectedSubtype?.ReferenceColor ?? SelectedType?.ReferenceColor ?? SelectedLibraryEntry?.ReferenceColor ?? System.Drawing.Color.Empty;
    // The most specific selection (subtype, type, library entry).
    public IImplantLibraryEntry SelectedSubTypeOrTypeOrLibraryEntry
        => (IImplantLibraryEntry)SelectedSubtype ?? (IImplantLibraryEntry)SelectedType ?? SelectedLibraryEntry;
    public bool SelectedIsWithRotationLock { get; set; }
    public Vec3 SelectedAxisOcclusal { get; set; }
    public Vec3 SelectedAxisAsymmetric { get; set; }
    public ToothPartType? PreviewToothPartType { get; set; }
    /// <summary>The tooth numbers the entry may be used for; empty allows every tooth.</summary>
    public List<int> AllowedToothNumbers { get; set; } = new();
    public Dictionary<ToothPartType, string> MeshFileNames { get; } = new();
    /// <summary>The catalogue data of the entry's parts, as its library states them.</summary>
    public Dictionary<ToothPartType, DentalData.LibraryPartInfoNS.PartInfo> PartInfos { get; } = new();

    public string GetFilenameOfTheMeshUsedFor(ToothPartType type) => MeshFileNames.TryGetValue(type, out var f) ? f : null;
    public bool IsSelectedAllowedForTooth(int toothNumber) => AllowedToothNumbers.Count == 0 || AllowedToothNumbers.Contains(toothNumber);

    public bool ConfigurationEquals(ImplantConfig other, bool validateVersion = true)
        => other != null && SelectedLibraryEntry?.Keyword == other.SelectedLibraryEntry?.Keyword
           && (!validateVersion || SelectedLibraryEntry?.Version == other.SelectedLibraryEntry?.Version);

    /// <summary>Creates the library part of the given type (no mesh is read), or null when the entry has no mesh for it.</summary>
    public ToothPart LoadImplantPart(Scene scene, ToothPartType type, Matrix4? transformation = null, bool addToViewer = true)
    {
        if (GetFilenameOfTheMeshUsedFor(type) is not string file) return null;
        var part = new ToothPart(type) { Scene = scene, FileName = file, MatrixToWorld = transformation ?? Matrix4.Identity, IsAddedToViewer = addToViewer };
        scene?.AddObject(part);
        return part;
    }

    /// <summary>The host asks the user about unsigned libraries: null keeps the part, true uses it anyway, false does not.
    /// No dialog here: a signed entry needs no question (null), an unsigned one is used only when UseAnyWay is set.</summary>
    public bool? AskUserToLoadSelectedUnsignedImplantLibraryOrLibraryWithUnimplementedProperties(ToothPartTypeCollection toothPartTypes, bool showDialog)
        => IsSigned ? null : UseAnyWay;

    /// <summary>The host hides loaded parts the library marks as hidden by default; the stand-in keeps no such marks,
    /// so the part stays as it is.</summary>
    // The library, type and subtype names of the selection, joined by the separator.
    public string DisplayInformationDescriptorForSelectedWithoutKeywordsWithCustomSeparator(string separator)
        => string.Join(separator, new[] { SelectedLibraryEntry?.DisplayInformation, SelectedType?.DisplayInformation, SelectedSubtype?.DisplayInformation }
            .Where(name => !string.IsNullOrEmpty(name)));

    public void AdjustLoadedPartDefaultVisibilityIfNeccessary(ToothPart toothPart, bool forceVisible)
    {
    }

    // The point of the implant the abutment limits are measured from; the host's implant kernel computes it, so none here (NaN).
    public DentalBaseDotNet.Vec3 CalculateReferencePointForAbutmentLimits(ToothPart implant) => DentalBaseDotNet.Vec3.NaN;

    // The signature information the library entry requires, as cached from its last check; null while unknown.
    public string RequiredInfoSignatureCached { get; set; }

    // The ID drill protocols and sleeves name the implant by: its compatibility ID, else its CAM descriptor.
    public string CompatibilityID { get; set; }

    public string GetCompatibilityIDOrImplantID() => CompatibilityID ?? CAMDescriptorForSelected;

    // A copy with the same selection (the lists and dictionaries are shared).
    public ImplantConfig Clone() => (ImplantConfig)MemberwiseClone();
}
