// Stand-in for the CAD host's DentalData.ToothPart: a part of one or more teeth (scan, restoration, library part ...).
// No geometry kernel: mesh operations keep the part's placement, axes and meta data only.
using DentalBaseDotNet;
using DentalConfig;

namespace DentalData;

public class ToothPart : ViewerTooth
{
    private readonly HashSet<string> processorsUsed = new();

    public ToothPart() { }
    public ToothPart(Scene scene) : base(scene) { Scene = scene; }

    // Re-reads the ortho step positions the host keeps in the part's mesh data; the stand-in keeps none.
    public void RefreshPositions() { }

    // The best-fit registration of the part onto the target (error, move); the registration kernel is the host's, so no
    // move (the part's own placement) with an unknown error.
    public KeyValuePair<double, Matrix4> PossibleRegisterMoveTargetMatrix(ViewerObject target) => new(double.NaN, MatrixToWorld);
    // The stand-in holds no triangles, so there are no normals to flip.
    public void FlipNormals() { }
    public ToothPart(ToothPartType partType) => PartType = partType;
    public ToothPart(ToothPartType partType, Scene scene) : base(scene) { PartType = partType; Scene = scene; }

    public ToothPartType PartType { get; set; }

    // The object whose display properties this one shares (null: its own).
    public ViewerObject SharedPropertyReferenceObject { get; set; }

    // Raised for the part's own context menu entries.
    public event GetContextMenuStripContentEvent GetContextMenuStripContent;
    // The part type as shown to the user.
    public string PartTypeForDisplay => PartType.ToString();
    // Whether the part lies in the jaw of the given tooth.
    public bool IsInSameJaw(Tooth tooth) => tooth != null && Jaw == tooth.Jaw;
    // The numbers of the part's teeth as shown to the user.
    public string ToothNumberStringForDisplay => string.Join(", ", Teeth.Select(t => t.ToothNumberForDisplay));

    // The stand-in keeps no backups, so there is nothing to store or synchronize.
    public static void Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(List<ToothPart> toothParts) { }
    // The parts for the session log, e.g. "11:Waxup,12:Waxup".
    // The parts' tooth numbers and types for the user, one part after the other.
    public static string GenerateUserConsolidatedReadableStringForListOfToothParts(List<ToothPart> parts, string separator, string prefix, bool withPartType, bool sorted)
        => string.Join(separator, parts.Select(part => prefix + part.ToothNumberStringForDisplay + (withPartType ? " " + part.PartType : "")));
    public static string GenerateSessionInfoConsolidatedStringForListOfToothParts(List<ToothPart> parts)
        => string.Join(",", parts.Select(part => $"{part.Tooth?.ToothNumber}:{part.PartType}"));
    public List<Tooth> Teeth { get; set; } = new();

    public List<Tooth> TeethSortedAlongJaw => ToothSorter.GetSortedTeethAlongJaw(Teeth);
    /// <summary>The (first) tooth of the part; setting it makes the part belong to that tooth alone.</summary>
    public Tooth Tooth
    {
        get => Teeth.FirstOrDefault();
        set
        {
            Teeth.Clear();
            if (value != null) Teeth.Add(value);
        }
    }
    public bool IsConfidentialByFileNameCheckOnly { get; set; }
    public bool IsConfidential { get; set; }
    public bool FlatShadingOnly { get; set; }
    // The host's change time stamp of the part.
    public long LastChangedTIMEVALUE { get; set; }
    public bool Visible_InDrawArea => Visible;
    public bool OutputAsForgedMeshOnly { get; set; }
    public bool IsMeshForbiddenToBeUsedForLibraryPurposesBecauseOfLicenseIssues { get; set; }
    public Scene Scene { get; set; }
    public Jaw Jaw => Scene?.Jaw ?? Tooth?.Jaw;
    public bool? IsUpper { get; set; }
    public bool? IsLower => IsUpper.HasValue ? !IsUpper.Value : null;
    public bool IsUpperElseLower => IsUpper ?? false;
    public JawType JawType { get; set; }
    // Shown highlighted as chosen by the user.
    public bool IsSelected { get; set; }

    // The part's name for lists: its file name, or its type when it has none.
    public string GetPartDescription(bool withFileName = false) => withFileName && !string.IsNullOrEmpty(FileName) ? System.IO.Path.GetFileName(FileName) : PartType.ToString();
    public bool? IsUnregistered { get; set; }
    public string SaveFileName { get; set; }
    public bool SaveFileForProductionDisabledForThisPart { get; set; }
    public Vec3 Location { get; set; }
    public Vec3 AxisMesial { get; set; }
    public Vec3 AxisOcclusal { get; set; }
    // The parts a merged part was made from.
    public List<ToothPart> MergedPartSourceToothParts { get; } = new();
    // The source parts of the given types; with recursive, also the sources of merged source parts.
    public List<ToothPart> MergedPartSourceToothPartsGetByType(IEnumerable<ToothPartType> types, bool recursive)
    {
        var found = new List<ToothPart>();
        foreach (var source in MergedPartSourceToothParts)
        {
            if (types.Contains(source.PartType))
                found.Add(source);
            if (recursive)
                found.AddRange(source.MergedPartSourceToothPartsGetByType(types, true));
        }
        return found;
    }
    public List<Vec3> Vertices { get; } = new();
    private bool _useVertexColoring;
    public bool UseVertexColoring
    {
        get => _useVertexColoring;
        set
        {
            if (_useVertexColoring == value) return;
            _useVertexColoring = value;
            OnUseVertexColoringChanged?.Invoke(this);
        }
    }
    public event Action<ViewerObject> OnUseVertexColoringChanged;
    // Raised by the host's texture handling when a texture channel is switched (object, channel, dimension, valid, on).
    public event Action<ViewerObject, int, int, bool, bool> OnTextureChannelConfigurationChanged;
    // The name of the render effect that shows the tooth colour; the colour selection as stored in the project.
    public string ToothColorRenderEffectName { get; set; }
    public string ToothColorSelection { get; set; }
    // The kind of guide layer a surgical guide model base is made for.
    public SurgicalGuideData.Layer LayerType { get; set; }
    public void SetLayerType(SurgicalGuideData.Layer layerType) => LayerType = layerType;
    public string GetToothColorSelectionOrPredefinition() => ToothColorSelection;

    public event Action<ViewerObject> OnRenderEffectChanged;
    public event ViewerMouseEventHandler OnMouseDownObject;
    public event MeshChangedHandler OnMeshChanged;

    // The freeform state belongs to the host's geometry kernel.
    public void FreeformDestroyPassiveDeformationInformation(bool keepUndo) { }
    public void FreeformDestroyPassiveDeformationInformation() { }

    // The host prepares (or, with reset, drops) the cached data of the part's mesh; nothing is cached here.
    public void DataCacheOrPrepare(bool reset = false) { }

    /// <summary>Whether the processor (by type or full type name) has worked on this part.</summary>
    public bool GetProcessorsUsed(Type processorType) => processorType != null && GetProcessorsUsed(processorType.FullName);
    public bool GetProcessorsUsed(string processorTypeName) => processorsUsed.Contains(processorTypeName);
    public void SetProcessorsUsed(Type processorType) => SetProcessorsUsed(processorType.FullName);
    public void SetProcessorsUsed(string processorTypeName) => processorsUsed.Add(processorTypeName);
    public void ClearProcessorsUsed(Type processorType) => processorsUsed.Remove(processorType.FullName);

    // Whether the part's mesh may only be written encrypted.
    public bool SaveMeshToFileAllowCryptoOnly { get; set; }

    public Vec3 GetCenterOfTriangleGravity(bool findDeep) => GetCenter();
    public Vertex GetVertexAt(int index) => new Vertex(index, Vertices[index]);
    /// <summary>No mesh: the part's occlusal axis stands for the surface normal.</summary>
    public Vec3 CalculateSmoothedNormal(Vec3 vertex) => AxisOcclusal;
    public Vec3 CalculateSmoothedNormal(Vec3 vertex, int neighbourhood, double weight) => AxisOcclusal;

    /// <summary>The stored vertex nearest to a point, null when the part has none.</summary>
    public MeshPointInfo findNearestPoint(Vec3 point)
    {
        if (Vertices.Count == 0) return null;
        int best = Enumerable.Range(0, Vertices.Count).MinBy(i => (MatrixToWorld * Vertices[i]).distanceTo(point));
        return new MeshPointInfo { VertexID = best, LocationGlobal = MatrixToWorld * Vertices[best] };
    }

    public ObjectPartInfo findRayIntersection(Ray ray, double minDistance, double maxDistance) => null;
    // All hits of the ray, nearest first; no geometry kernel, so none.
    public List<ObjectPartInfo> findRayIntersections(Ray ray, double minDistance, double maxDistance) => new();

    // Takes over the other part's texture switches.
    public void SetTextureConfigurationFrom(ToothPart other)
    {
        foreach (var texture in other.Textures) Textures[texture.Key] = texture.Value;
    }

    // The render offset by part type is the host renderer's; nothing is rendered here.
    public void SetRenderOffsetByType() { }

    /// <summary>Keeps the mesial and occlusal axes in the part's meta data (object coordinates).</summary>
    public void StoreMesialAndOcclusalAxisToMetaData()
    {
        SetMeshData_Direction("AxisMesial", AxisMesial, true);
        SetMeshData_Direction("AxisOcclusal", AxisOcclusal, true);
    }

    /// <summary>Sets the mesial and occlusal axes from the part's meta data, where stored.</summary>
    public void UpdateMesialAndOcclusalAxisFromMetaData()
    {
        AxisMesial = GetMeshData_Direction("AxisMesial", true) ?? AxisMesial;
        AxisOcclusal = GetMeshData_Direction("AxisOcclusal", true) ?? AxisOcclusal;
    }

    public void UpdateMesialAndOcclusalAxisFromMetaData(Tooth tooth) => UpdateMesialAndOcclusalAxisFromMetaData();

    /// <summary>Whether the file of the part still has the hash stored when it was loaded.</summary>
    public bool HashFromFileOnLoad_IsStillEqualForLibraryFileName
    {
        get
        {
            string stored = GetMeshData_String("LoadToothPartFileHash");
            if (string.IsNullOrEmpty(stored) || string.IsNullOrEmpty(FileName) || !System.IO.File.Exists(FileName))
                return false;
            return stored == FileHash(FileName);
        }
    }

    public void HashFromFileOnLoad_StoreNow(string fileName) => SetMeshData_HashSHAFromFile_LoadToothPartFileHash(fileName);

    /// <summary>Stores the SHA-256 hash of the file in the meta data key "LoadToothPartFileHash".</summary>
    public bool SetMeshData_HashSHAFromFile_LoadToothPartFileHash(string fileName)
    {
        SetMeshData_String("LoadToothPartFileHash", FileHash(fileName));
        return true;
    }

    private static string FileHash(string fileName)
    {
        using var stream = System.IO.File.OpenRead(fileName);
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(stream));
    }

    /// <summary>Moves the axes along with the part's matrix and makes the matrix the identity.</summary>
    public void ApplyTransformationToMeshAndToothPartAxes()
    {
        Location = MatrixToWorld * Location;
        AxisMesial = MatrixToWorld.MultDirMatrix(AxisMesial);
        AxisOcclusal = MatrixToWorld.MultDirMatrix(AxisOcclusal);
        BoundingBox = BoundingBox.GetTransformed(MatrixToWorld);
        MatrixToWorld = Matrix4.Identity;
    }

    public void ApplyTransformationToMeshUsingJawMatrix() => ApplyTransformationToMeshAndToothPartAxes();
    public void ApplyTransformationToMeshUsingJawMatrix(Matrix4 jawTransformation) => ApplyTransformationToMeshAndToothPartAxes();
    public override void ApplyTransformationToMesh() => ApplyTransformationToMeshAndToothPartAxes();
    public void InitMeshAccelerators() { }
    // The host renders the part again with its render effect; nothing is rendered here.
    public void ReapplyRenderEffect()
    {
    }

    public void SetColorAndOpacityByType()
    {
        RenderMaterial = Config.ColorParams.GetRenderMaterial(PartType.ToString());
        Opacity = 1.0;
    }
    public void RemoveTriangles() => TriangleCount = 0;
    public void ReducePointCloud(double value) { }
    public void SetMeshFrom(ViewerObject mesh, bool keepFileName) => CopyMeshFrom(mesh);

    public void RemovePart()
    {
        foreach (var t in Teeth.ToList()) t.RemovePart(this);
        Scene?.RemoveObject(this);
    }

    /// <summary>Writes the part's file for production; without a mesh kernel only the file name is recorded.</summary>
    public RetVal SaveToFileForProduction(string fileName, AsyncOperationWatchDog watchDog)
    {
        if (watchDog?.CancellationPending == true) return RetVal.UNKNOWN_ERROR;
        SaveFileName = fileName;
        return RetVal.OK;
    }
    /// <summary>Writes the part's mesh in the given format: no mesh writer here, so nothing is written and no result is given.</summary>
    public RetVal SaveToFile(MeshFileFormat format, string fileName) => RetVal.NOT_INITIALIZED;
    /// <summary>Writes the part to its (save) file name if it has one: no mesh writer here, so nothing is written and no result is given.</summary>
    public RetVal SaveFileNameIfNotEmpty(bool useSaveFileName) => RetVal.NOT_INITIALIZED;
    // The freeform deformation weights of the vertices are the kernel's; the stand-in holds none.
    public void ResetMeshDeformationWeights(double weight) { }
    /// <summary>A hash of the mesh (its vertex and triangle counts) and, unless left out, of its placement.</summary>
    public MeshGeometryHashWithMatrix GetMeshGeometryHashWithMatrix(bool ignoreMatrix)
        => new MeshGeometryHashWithMatrix(HashCode.Combine(VertexCount, TriangleCount), ignoreMatrix ? null : MatrixToWorld);
    public string Material { get; set; }
    // The material the part's render effect is chosen for (when it differs from Material), the part's tooth colour and
    // the description of the effect settings applied to it.
    public string RenderEffectMaterial { get; set; }
    public string ToothColor { get; set; }
    public string RenderEffect_ExternalDescription { get; set; }
    public string MaterialName { get; set; }
    public List<string> ScanPlugins { get; } = new();
    public JawMovementFileFormats.MovementRegisterInfo MovementRegisterInfo { get; set; }
    // The opacity with the visibility as its sign: negative while the part is hidden.
    public double OpacitySignedWithVisibility
    {
        get => Visible ? Opacity : -Opacity;
        set { Visible = value >= 0; Opacity = Math.Abs(value); }
    }

    // The name shown for the part instead of its own (e.g. the loaded file's name).
    public string NameOverrideForDisplay { get; set; }

    public ToothPartType Type => PartType;

    // The connected pieces of the mesh as separate objects; the host's mesh kernel splits them, so none here.
    public List<ViewerObject> GetMeshComponents(bool copyMatrix = true) => new List<ViewerObject>();


    // The short name shown for the part, taken from its description.
    public string ShortName { get; private set; }

    public void UpdateShortName() => ShortName = GetPartDescription();
    // The label a new model of the given type gets for a tooth.
    public static string CreateNewModelLabel(int toothId, ToothPartType partType) => partType + "." + toothId;
    // The part takes over the mesh of the given object.
    public void SetObject3D(ViewerObject mesh) => CopyMeshFrom(mesh);

    // The colour the part is multiplied with (1, 1, 1: unchanged).
    public Vec3 Tint { get; set; } = new Vec3(1, 1, 1);

    // The tooth number of the part's tooth as text; empty without a tooth.
    public string ToothNumberString => Tooth?.ToothNumber.ToString() ?? "";

    // Whether the part's tooth is a front tooth (incisors and canines: 1 to 3 in the quadrant).
    public bool IsPartAnterior() => Tooth != null && Tooth.ToothNumber % 10 >= 1 && Tooth.ToothNumber % 10 <= 3;
    // Adds the parts to the merged part's sources, each once.
    public void MergedPartSourceToothPartsAddList(IEnumerable<ToothPart> parts)
    {
        foreach (var part in parts)
            if (!MergedPartSourceToothParts.Contains(part))
                MergedPartSourceToothParts.Add(part);
    }

    // Adds the parts and, of the given types, their sources to the merged part's sources.
    public void MergedPartSourceToothPartsAddListRecursive(IEnumerable<ToothPart> parts, ToothPartTypeCollection types)
    {
        foreach (var part in parts)
        {
            MergedPartSourceToothPartsAddList(new[] { part });
            MergedPartSourceToothPartsAddList(part.MergedPartSourceToothPartsGetByType(types, true));
        }
    }

    // The host writes the part to a debug file; nothing is written here.
    public void __SaveToDebugFile(string fileName)
    {
    }

    // Whether the merged part was made for selective laser melting (null: not a merged part).
    public bool? MergedPartIsSLMOptimized { get; set; }

    // The host counts the mesh's bodies and holes by size; the mesh analysis is absent, so nothing is counted here.
    public void AnalyzeMeshAndFindHoles(ref int bodyCount, ref int holesMedium, ref int holesVeryLarge, ref int holeCount, ref int holesLarge, object progress = null)
    {
    }

    // The host marks the triangles that cut each other; the mesh analysis is absent, so none are found here.
    public RetVal VisualizeSelfIntersectingTriangles(bool visualize) => RetVal.NothingFound;

    // Runs the named context menu command of the part (the host's mesh commands); none runs here.
    public void ContextMenu_OnMethod(ObjectPartInfo info, string method)
    {
    }

    // Renders the part's colors again.
    public void RefreshColors()
    {
    }

    public RetVal SaveToFileForProduction(string fileName) => SaveToFileForProduction(fileName, null);

    // The extent of the part along the axis, taken from its bounding box.
    public double EstimateHeight(Vec3 axis)
    {
        Vec3 a = axis.GetNormalized();
        List<double> d = BoundingBoxO.Corners.Select(c => c.Dot(a)).ToList();
        return d.Max() - d.Min();
    }

    // The part's axes (rotation and element axes) take the transformation; no axes are kept here, so the matrix is only applied to the part's placement.
    public void ApplyTransformationToToothPartAxes(Matrix4 matrix) => MatrixToWorld *= matrix;
    // The host's mesh backups; the stand-in keeps no backup ids (-1: none) and undoes nothing.
    public long Backup_FindBackupID() => -1;

    public void Backup_Undo()
    {
    }

    // Feature labels that freeforming leaves in place.
    public FeatureLabel FreeformStaticFeatureLabels { get; set; }

    // The occlusal axis of the part's teeth (the host's geometry): unknown here.
    public Vec3 GetAxisOcclusalOfTeeth(bool global) => Vec3.NaN;

    public bool MakeFillingOnly { get; set; }

    public bool SaveFileForProductionDisabledForThisPartBecauseOfCryptoOnly { get; set; }

    // Part properties the processors store on a part by key.
    public Dictionary<string, string> PartProperties { get; } = new Dictionary<string, string>();

    public void SavePartProperty(string key, string value) => PartProperties[key] = value;

    // Writing the part's file is the host's; nothing is written here.
    public RetVal SaveU3mi() => RetVal.NOT_INITIALIZED;

    public RetVal SaveU3miWithCarvingOutlineAndFreeform() => RetVal.NOT_INITIALIZED;

    // When the part last changed, in milliseconds (the time value as set).
    public long LastChangedTimeInMs => LastChangedTIMEVALUE;

    // Whether the part was taken out of its tooth (held).
    public bool IsRemoved { get; set; }

    // The part's info for its files: part type, material, and two free texts (held).
    public void SetPartInfo(ToothPartType partType, string materialType, string info, string index)
    {
        PartInfo = new[] { partType.ToString(), materialType, info, index };
    }
    public string[] PartInfo { get; private set; }

    // Vertex colours and feature labels of the mesh are the host's mesh kernel: nothing is changed here.
    public void SetVertexColors(System.Drawing.Color color, bool overwrite) { }
    public void SetVertexColors(System.Drawing.Color color, bool overwrite, FeatureLabel requiredLabel, FeatureLabel forbiddenLabel) { }
    public void SetFeatureLabelsOnBoundaryPoints(FeatureLabel label, FeatureLabel removeLabel) { }
    public void RegionGrowingOfFeatureLabels(FeatureLabel label, int steps, FeatureLabel requiredLabel, FeatureLabel forbiddenLabel, double maxDistance) { }
}
