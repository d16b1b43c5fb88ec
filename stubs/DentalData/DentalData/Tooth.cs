// Stand-in for the CAD host's DentalData.Tooth: one tooth of a jaw, its parts, axes and planning data.
using DentalBaseDotNet;

namespace DentalData;

public class Tooth
{
    public Tooth() { }
    public Tooth(int toothNumber) => ToothNumber = toothNumber;

    public int ToothNumber { get; set; }
    // Premolars and molars are positions 4 to 8 of a quadrant (FDI numbering).
    public bool ToothNumberIsMolarOrPremolar => ToothNumber % 10 >= 4;

    // Crown generation options of the tooth, sent with its next crown generation job.
    public double CrownGenDistanceToAntagonist { get; set; }
    public double CrownGenDistanceToNeighbor { get; set; }
    public double CrownGenStyleTransferStrength { get; set; }
    public double CrownGenDoArealInterproximalContacts { get; set; }
    public double CrownGenStyleRequestedSurfaceDetails { get; set; }
    public bool CrownGenDoMaxDepth { get; set; }
    public bool CrownGenDoTransferHighResStyle { get; set; }
    public bool CrownGenEnforceInterproximalContacts { get; set; }

    public CrownGenActivationMode GetCrownGenActivationMode()
        => GetConstructionParamAsEnum(ConstructionParam.CrownGenerationActivationMode, CrownGenActivationMode.NotSet);

    // Whether the tooth carries the named shape marker; no tooth carries shape markers here.
    public bool IsShapesSpellingWrapped(string shapeName) => false;
    public string ToothNumberForDisplay => DentalConfig.I18nProvider.GetToothNumberForDisplay(ToothNumber);
    public string Name => ToothNumberForDisplay;
    public bool HasValidToothNumber => ToothNumber / 10 is >= 1 and <= 4 && ToothNumber % 10 is >= 1 and <= 8;
    public int Quadrant => ToothNumber / 10;
    public bool? IsLower => HasValidToothNumber ? Quadrant is 3 or 4 : null;
    public bool? IsUpper => IsLower.HasValue ? !IsLower.Value : null;
    public bool Upper => IsUpper == true;

    // The tooth's antagonist in the lower and in the upper jaw.
    public Antagonist Antagonist { get; } = new();
    public Antagonist UpperAntagonist { get; } = new();
    public bool IsMultidie { get; set; }
    public bool? IsArticulated { get; set; }
    public Jaw Jaw { get; set; }

    /// <summary>The tooth of the same position in the mirrored quadrant of the jaw (1 and 2, 3 and 4), null when the jaw has none.</summary>
    public Tooth ToothInOpposedQuadrant => HasValidToothNumber ? Jaw?[(Quadrant % 2 == 1 ? Quadrant + 1 : Quadrant - 1) * 10 + ToothNumber % 10] : null;

    /// <summary>The buccal axis of the tooth from its mesial and occlusal axes: their cross product, turned outwards on the quadrants 2 and 4.</summary>
    public Vec3 CalculateAxisBuccal(Vec3 axisMesial, Vec3 axisOcclusal)
    {
        Vec3 buccal = axisMesial.Cross(axisOcclusal).GetNormalized();
        return Quadrant == 2 || Quadrant == 4 ? buccal * -1 : buccal;
    }
    public List<ToothPart> Parts { get; } = new();
    public IEnumerable<ToothPartType> ToothPartTypes => Parts.Select(p => p.PartType);
    public Vec3? Center { get; set; }
    public Vec3 AxisMesial { get; set; }
    public Vec3 AxisBuccal { get; set; }
    public Vec3 AxisOcclusal { get; set; }
    public Vec3 AxisOcclusalForSegmentation { get; set; }
    public Vec3 AxisImplant { get; set; }
    public Vec3 AxisInsertion { get; set; }
    public bool AxisInsertionDefined { get; set; }
    public Tooth MesialNeighbor { get; set; }

    // The Universal number of the tooth (1 to 16 upper, right to left; 17 to 32 lower, left to right); 0 for no valid FDI number.
    public int UniversalId => !HasValidToothNumber ? 0 : Quadrant switch
    {
        1 => 9 - ToothNumber % 10,
        2 => 8 + ToothNumber % 10,
        3 => 25 - ToothNumber % 10,
        _ => 24 + ToothNumber % 10,
    };

    // The preparation line the user edited and the one detected automatically; null when there is none.
    public DentalBaseDotNet.ViewerObject EditedPreparationLine { get; set; }
    public DentalBaseDotNet.ViewerObject DetectedPreparationLine { get; set; }

    // The manual construction actions (e.g. brush strokes) recorded on this tooth.
    public List<object> ManualConstructionActions { get; } = new();
    public List<object> GetConstructionActionOfThisToothManual() => ManualConstructionActions;
    public Tooth DistalNeighbor { get; set; }
    public ImplantConfig ImplantConfig { get; set; }
    public ImplantConfigs ImplantConfigs { get; set; }
    public ImplantType ImplantType { get; set; }
    public ImplantType? RemovedImplantType { get; set; }
    public bool ImplantTypeHasAbutment { get; set; }
    public bool ImplantTypeForManualScrewChannelDefinition { get; set; }
    public string ImplantLibraryRestrictionRegex { get; set; }
    public string GothicArchTracerID { get; set; }
    public string OcclusalPlaneRegistrationDeviceID { get; set; }
    public string ImplantLibraryRestrictionRegexAbutment { get; set; }
    public ReconstructionType ReconstructionType { get; set; }
    public Dictionary<ConstructionParam, double> ConstructionParams { get; } = new();

    // The abutment design chosen for the tooth.
    public AbutmentDesign AbutmentDesign { get; set; }
    // Which axes of the tooth are shown.
    public AxisVisualizationType AxisVisualization { get; set; }

    public ToothPart this[ToothPartType type] => GetPartByType(type);
    public bool IsPart(ToothPart part) => Parts.Contains(part);

    // Raised when a part is added to or removed from the tooth.
    public event EventHandler<ChangedEventArgs> OnChanged;

    // The part of the highest level the tooth has (the last added here); null without parts.
    public ToothPart PartOfHighestLevel => Parts.Count > 0 ? Parts[Parts.Count - 1] : null;

    // The occlusal axis of the tooth's scan data of the jaw.
    public void SetAxisOcclusalOfJawScanData(Vec3 axis, bool alsoForSegmentation)
    {
        AxisOcclusal = axis;
        if (alsoForSegmentation)
            AxisOcclusalForSegmentation = axis;
    }

    public void AddPart(ToothPart part)
    {
        Parts.Add(part);
        if (!part.Teeth.Contains(this)) part.Teeth.Add(this);
        OnChanged?.Invoke(this, new ChangedEventArgs(part) { WasAdded = true });
    }

    public void RemovePart(ToothPart part)
    {
        Parts.Remove(part);
        part.Teeth.Remove(this);
        OnChanged?.Invoke(this, new ChangedEventArgs(part) { WasAdded = false });
    }

    public void RemovePartByType(ToothPartType type) => GetAllPartsByType(new[] { type }).ToList().ForEach(RemovePart);

    public void RemovePartByType(ToothPartTypeCollection types) => GetAllPartsByType(types).ToList().ForEach(RemovePart);
    // Whether the tooth has a part of every given type.
    public bool ContainsPartType(ToothPartType type) => ToothPartTypes.Contains(type);
    public bool ContainsPartTypes(IEnumerable<ToothPartType> types) => types.All(t => ToothPartTypes.Contains(t));
    public ToothPart GetPartByType(ToothPartType type) => Parts.FirstOrDefault(p => p.PartType == type);
    public ToothPart GetPartByType(IEnumerable<ToothPartType> types) => Parts.FirstOrDefault(p => types.Contains(p.PartType));
    public List<ToothPart> GetAllPartsByType(IEnumerable<ToothPartType> types) => Parts.Where(p => types.Contains(p.PartType)).ToList();
    public List<ToothPart> GetAllPartsByType(ToothPartType type) => GetAllPartsByType(new[] { type });
    public List<ToothPart> GetPartsOfTypes(IEnumerable<ToothPartType> types) => GetAllPartsByType(types);
    public List<ToothPart> GetPartsOfTypes(params ToothPartType[] types) => GetAllPartsByType(types);
    public List<ToothPart> GetPartsOfTypesAnyOrder(IEnumerable<ToothPartType> types) => GetPartsOfTypes(types);
    public List<ToothPart> GetAllPartsByTypeOrderedByTypeList(IEnumerable<ToothPartType> types)
        => types.SelectMany(t => Parts.Where(p => p.PartType == t)).ToList();

    // The parameter's value on this tooth, or null when it is not set here.
    public double? GetConstructionParamIfSet(ConstructionParam param) => ConstructionParams.TryGetValue(param, out var v) ? v : null;

    // Whether the other tooth is the mesial or distal neighbour of this one.
    public bool IsNeighbor(Tooth other, bool sameJawOnly) => other != null && (other == MesialNeighbor || other == DistalNeighbor);

    public double GetConstructionParam(ConstructionParam param, bool useDefault = true) => ConstructionParams.TryGetValue(param, out var v) ? v : double.NaN;

    // A null value leaves the stored value as it is.
    public Dictionary<ConstructionParam, double> ConstructionParameters => ConstructionParams;
    public Dictionary<ConstructionParam, double> ConstructionParamMinimums { get; } = new();
    public Dictionary<ConstructionParam, double> ConstructionParamMaximums { get; } = new();
    public void SetConstructionParamMinimum(ConstructionParam param, double value) => ConstructionParamMinimums[param] = value;
    // A null minimum removes it.
    public void SetConstructionParamMinimum(ConstructionParam param, double? value)
    {
        if (value.HasValue)
            ConstructionParamMinimums[param] = value.Value;
        else
            ConstructionParamMinimums.Remove(param);
    }
    public void SetConstructionParamMaximum(ConstructionParam param, double value) => ConstructionParamMaximums[param] = value;
    public double GetConstructionParamMinimum(ConstructionParam param) => ConstructionParamMinimums.TryGetValue(param, out var v) ? v : double.NaN;
    public double GetConstructionParamMaximum(ConstructionParam param) => ConstructionParamMaximums.TryGetValue(param, out var v) ? v : double.NaN;

    // Counts the backups of construction parameters for debugging; the count is the host's.
    public void Debug_UpdateConstructionParamBackupCount(ConstructionParam param, bool increase) { }

    public static string ConvertToothNumberForDisplay(int toothNumber) => DentalConfig.I18nProvider.GetToothNumberForDisplay(toothNumber);
    public static List<int> AllToothNumbers => ToothSorter.AllToothNumbers;
    public static int TOOTH_NUMBER_TO_EXTENDED(int toothNumber) => ToothExtensions.TOOTH_NUMBER_TO_EXTENDED(toothNumber);
    public static int TOOTH_NUMBER_FROM_EXTENDED(int extended) => ToothSorter.AllToothNumbers[extended];
    // The next tooth number along the jaw order.
    public static int TOOTH_NUMBER_NEXT(int toothNumber) => ToothSorter.AllToothNumbers[TOOTH_NUMBER_TO_EXTENDED(toothNumber) + 1];
    // Whether the two teeth stand next to each other in the same jaw.
    public static bool TOOTH_NUMBERS_ARE_NEIGHBORS(int a, int b) =>
        IsUpperNumber(a) == IsUpperNumber(b) && Math.Abs(TOOTH_NUMBER_TO_EXTENDED(a) - TOOTH_NUMBER_TO_EXTENDED(b)) == 1;
    public static int GetPositionInQuadrant(int toothNumber) => toothNumber % 10;

    // Quadrants 1 and 2 are upper, 3 and 4 lower; other numbers have no side.
    public static bool? IsUpperNumber(int toothNumber) => (toothNumber / 10) switch { 1 or 2 => true, 3 or 4 => false, _ => null };
    public static bool? IsLowerNumber(int toothNumber) => !IsUpperNumber(toothNumber);

    // The nearest tooth of the same jaw on that side in the order of ToothSorter; null when there is none.
    public Tooth GetNeighbor(bool toTheLeft)
    {
        var row = Jaw?.Teeth.Where(t => IsUpperNumber(t.ToothNumber) == IsUpperNumber(ToothNumber) && t != this)
            .Select(t => (Tooth: t, Position: ToothSorter.AllToothNumbers.IndexOf(t.ToothNumber))) ?? Enumerable.Empty<(Tooth, int)>();
        int position = ToothSorter.AllToothNumbers.IndexOf(ToothNumber);
        return toTheLeft
            ? row.Where(e => e.Position < position).OrderByDescending(e => e.Position).Select(e => e.Tooth).FirstOrDefault()
            : row.Where(e => e.Position > position).OrderBy(e => e.Position).Select(e => e.Tooth).FirstOrDefault();
    }

    public void SetConstructionParam(ConstructionParam param, double? value)
    {
        if (value.HasValue)
            ConstructionParams[param] = value.Value;
    }

    public void SetConstructionParamAsEnum<T>(ConstructionParam param, T value) where T : struct, Enum => ConstructionParams[param] = Convert.ToInt32(value);

    public T GetConstructionParamAsEnum<T>(ConstructionParam param, T defaultValue) where T : struct, Enum
        => ConstructionParams.TryGetValue(param, out var v) && !double.IsNaN(v) ? (T)Enum.ToObject(typeof(T), (int)v) : defaultValue;

    // Copies the source value into target while the target is not set (NaN); with onlyIfSourceSet a missing source leaves it unset.
    public void CopyConstructionParamIfNaN(ConstructionParam target, ConstructionParam source, bool onlyIfSourceSet)
    {
        if (!double.IsNaN(GetConstructionParam(target, false)))
            return;
        double value = GetConstructionParam(source, false);
        if (!onlyIfSourceSet || !double.IsNaN(value))
            ConstructionParams[target] = value;
    }

    /// <summary>The insertion axis: the tooth's own when defined, else the occlusal axis of its preparation part, else
    /// (with useDefault) the tooth's occlusal axis. partWithAxis is the preparation part, if any.</summary>
    public Vec3 GetInsertionDirection(out ToothPart partWithAxis, bool useDefault)
    {
        partWithAxis = GetPartByType(ToothPartTypeCollection.Preparations);
        if (AxisInsertionDefined) return AxisInsertion;
        return partWithAxis?.MatrixToWorld.MultDirMatrix(partWithAxis.AxisOcclusal) ?? (useDefault ? AxisOcclusal : Vec3.NaN);
    }

    public Vec3 GetPrimaryInsertionDirection(out ToothPart singlePart) => GetInsertionDirection(out singlePart, true);

    /// <summary>The common insertion axis of the teeth of a bridge: the normalized sum of their axes.</summary>
    // The common insertion axis of the teeth of the part.
    public static Vec3 AxisInsertionForBridge(ToothPart part) => AxisInsertionForBridge(part.Teeth);

    public static Vec3 AxisInsertionForBridge(IEnumerable<Tooth> teeth)
        => teeth.Select(t => t.GetInsertionDirection(out _, true)).Aggregate(Vec3.Zero, (a, b) => a + b).GetNormalized();
    public string Material { get; set; }
    public string MaterialName { get; set; }
    public bool Selected { get; set; }
    public string ToothColor { get; set; }
    // Connector data of the tooth: whether it is joined to its mesial neighbour, the connector to it, and where the
    // connector is placed (values in the scene's units).
    public bool ConnectToMesialNeighbor { get; set; }
    public bool ConnectToDistalNeighbor { get; set; }
    public ToothPart MesialConnector => Parts.FirstOrDefault(p => p.PartType == ToothPartType.Connector && MesialNeighbor != null && p.Teeth.Contains(MesialNeighbor));
    public ToothPart ConnectedToMesialNeighborByExistingConstruction { get; set; }
    public ToothPart ConnectedToDistalNeighborByExistingConstruction { get; set; }
    public double ConnectorInterSectionBelowContact { get; set; }
    public double ConnectorInterSectionLingualOfContactAnterior { get; set; }
    public double ConnectorInterSectionPullDownToVirtualGingivaFarBuccal { get; set; }
    public ToothPart GetPart(ToothPartType type) => GetPartByType(type);
    public bool IsAbutmentTooth { get; set; }
    public bool IsSplined { get; set; }
    public bool LastEdge { get; set; }
    public bool VirtualGingiva { get; set; }

    public void RemoveParts(ToothPartType type) => RemovePartByType(type);

    public void RemoveParts(IEnumerable<ToothPartType> types) => GetAllPartsByType(types).ForEach(RemovePart);

    // The FDI number of the tooth at the same place in the other jaw (quadrant 1 faces 4, 2 faces 3), 0 for an invalid number.
    public int ToothNumberInAntagonistJaw => HasValidToothNumber ? (5 - Quadrant) * 10 + ToothNumber % 10 : 0;

    public static bool ValidToothNumber(int toothNumber) => new Tooth(toothNumber).HasValidToothNumber;

    public int ID { get; set; }
    // The transformation of the tooth's jaw at present.
    public Matrix4 CurrentJawTransformation { get; set; } = Matrix4.Identity;

    // Whether the gingiva around the implant was preconditioned (shaped by a temporary).
    public bool PreconditionedGingiva { get; set; }
    public string FilenamePrefix { get; set; }
    public string MaterialProstheticMonoblock { get; set; }
    public string MaterialProstheticGingiva { get; set; }

    // The sleeve, kit and drill protocol of the tooth's surgical guide; null while none is set.
    public DentalData.SurgicalGuide.SurgicalGuideConfiguration SurgicalGuideConfiguration { get; set; }

    // Whether the tooth belongs to a prosthesis set up in the predefined prosthesis editor.
    public bool ContainedInPredefinedProsthesEditor { get; set; }
    public int GetConstructionParamAsInteger(ConstructionParam param, int defaultValue)
    {
        double value = GetConstructionParam(param, false);
        return double.IsNaN(value) ? defaultValue : (int)value;
    }

    // What the total prosthesis abutment candidate search stored for the tooth, by key; null when it did not run.
    public Dictionary<string, object> _WELNODOR_TotalProsthesis_AbutmentCandidateInformation { get; set; }

    // The tooth of the other jaw at this one's place (held), and whether there is one.
    public Tooth OppositeTooth { get; set; }
    public bool HasOppositeTooth => OppositeTooth != null;

    // Whether the tooth is joined to its mesial (distal) neighbour and that neighbour is a reconstruction.
    public bool ConnectToMesialNeighborWhichIsReconstruction => ConnectToMesialNeighbor && MesialNeighbor != null && MesialNeighbor.ReconstructionType != ReconstructionType.None;
    public bool ConnectToDistalNeighborWhichIsReconstruction => ConnectToDistalNeighbor && DistalNeighbor != null && DistalNeighbor.ReconstructionType != ReconstructionType.None;
    // The tooth's first part of one of the types.
    public ToothPart this[ToothPartTypeCollection types] => GetPartByType(types);
}
