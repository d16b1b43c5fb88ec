// Stand-in for the CAD host's DentalBaseDotNet.ViewerObject: a mesh object of a viewer with its key/value mesh meta data.
// No geometry kernel: the mesh itself is not modelled, only its placement, display flags and meta data.
namespace DentalBaseDotNet;

public class ViewerObject : IDisposable
{
    // Whether a freeform drag may move the object.
    public bool FreeformingAllowed { get; set; }
    public bool Pickable { get; set; } = true;

    private readonly Dictionary<string, object> meshData = new();

    public ViewerObject() { }
    public ViewerObject(object viewerOrScene) => Viewer = viewerOrScene as Viewer;
    // An object with the mesh of the given file; there is no mesh kernel, so only the viewer is kept.
    public ViewerObject(Viewer viewer, string meshFileName, bool a, bool b) : this(viewer) { }
    // An object with the mesh of the given file; there is no mesh kernel, so only the viewer and the file name are kept.
    public ViewerObject(Viewer viewer, string meshFileName) : this(viewer) => FileName = meshFileName;

    // The mesh file the object was loaded from.
    public string FileName { get; set; }

    public string Name { get; set; }
    public string NameShort { get; set; }
    // Any value a caller keeps with the object.
    public object Tag { get; set; }
    public int ViewerObjectID { get; set; }
    // No renderer: there is no camera to move.
    public void ZoomToObject() { }
    public void ZoomToObject(bool smooth) { }
    public System.Drawing.Color ColorDiffuse { get; set; }
    public System.Drawing.Color ColorSpecular { get; set; }
    public System.Drawing.Color ColorAmbient { get; set; }
    // How far towards the camera the object is drawn.
    public double RenderDepthOffsetInWorldUnits { get; set; }
    public int RenderDepthOffset { get; set; }
    public System.Drawing.Color ColorEmissive { get; set; }
    public void SetColorDiffuseAndSpecular(System.Drawing.Color color) => ColorDiffuse = ColorSpecular = color;
    public double ColorShininess { get; set; }
    // The host renderer queues mesh changes and raises their events here; the stand-in queues none.
    public void ProcessMeshChangedEvents(bool processChildren, bool force = false) { }
    public void ProcessMeshChangedEvents() { }
    public event ViewerMouseEventHandler OnMouseUpObject;
    public event ViewerMouseEventHandler OnMouseDownObject;
    // The plane that cuts the object when drawn; null draws it whole.
    public CPlane? ClipPlane { get; set; }
    private readonly Dictionary<Type, int> processorsUsedCount = new();
    public void SetProcessorsUsedCount(Type processorType, int count) => processorsUsedCount[processorType] = count;
    public MouseColliderState IsMouseCollider { get; set; }

    public DrawStyle3D DrawStyle3D { get; set; }
    // How far in front of the object mouse hits are taken.
    public double MouseColliderDepthOffset { get; set; }
    public RenderMaterial RenderMaterial { get; set; }
    // Vertex colours that were made from a 2D texture (e.g. a coloured scan).
    public bool HasVertexColoringLike2DTexture { get; set; }
    public System.Drawing.Color VisibilityGroupColor { get; set; }
    public string VisibilityGroupName { get; set; }
    public Viewer Viewer { get; set; }
    public ViewerObject ChildObjectParent { get; set; }
    public Matrix4 MatrixToWorld { get; set; } = Matrix4.Identity;
    public Matrix4 MatrixFromWorld { get => MatrixToWorld.Inverse(); set => MatrixToWorld = value.Inverse(); }
    private double opacity = 1;
    public double Opacity
    {
        get => opacity;
        set { if (opacity == value) return; opacity = value; OnOpacityChanged?.Invoke(this); }
    }
    // Sets the opacity, with includeChildren of the child objects too.
    public void SetOpacity(double opacity, bool includeChildren = false)
    {
        Opacity = opacity;
        if (includeChildren)
            ChildObjects.ForEach(c => c.SetOpacity(opacity, true));
    }

    // The opacity, negative while the object is hidden.
    public double OpacitySignedWithVisibility
    {
        get => Visible ? Opacity : -Opacity;
        set
        {
            Visible = value >= 0;
            Opacity = Math.Abs(value);
        }
    }
    private bool visible = true;
    public bool Visible
    {
        get => visible;
        set { if (visible == value) return; visible = value; OnVisibilityChanged?.Invoke(this); }
    }
    // Where the object sits in the world: the origin of its own frame.
    // Setting it moves the object so that its origin lands there.
    // Moves the object by the translation (world coordinates).
    public void Move(Vec3 translation, bool redraw) => MatrixToWorld = Matrix4.Translation(translation) * MatrixToWorld;

    public virtual Vec3 Location
    {
        get => MatrixToWorld * Vec3.Zero;
        set => MatrixToWorld = Matrix4.Translation(value - Location) * MatrixToWorld;
    }
    public bool IsAddedToViewer { get; set; }
    public bool IsDisposedViewerObject { get; set; }
    public bool SerializationDisabled { get; set; }
    public int TriangleCount { get; set; }
    // The mesh's volume as the host's kernel measured it (the stand-in keeps no triangles).
    public double Volume { get; set; }
    public double CalculateVolume(bool useSTLVolumeSigned) => Volume;

    // Holds other threads off the mesh until disposed; the stand-in's mesh is not shared, so nothing is held.
    public IDisposable GetMultiThreadModificationLock() => new NoModificationLock();

    private sealed class NoModificationLock : IDisposable
    {
        public void Dispose() { }
    }

    // The connected components of the mesh as objects of their own; splitting meshes is the host's geometry kernel, so none.
    public List<ViewerObject> GetMeshComponents(bool includeFeatureLabels) => null;
    // Whether the object (a range image) holds a mesh.
    public bool HasImage => TriangleCount > 0;
    public int VertexCount { get; set; }
    // The number of vertices the user has marked (the editor's selection).
    public int MarkedVertexCount { get; set; }
    // The number of points (vertices in use) of the mesh.
    public int PointCount { get; set; }

    // The vertex with the given id; its position is mesh data of the host's kernel.
    public MeshPointInfo GetVertexAt(int vertexID) => new MeshPointInfo { VertexID = vertexID };

    // Where the ray meets the mesh: the mesh is the host kernel's, so there is no hit here.
    public ObjectPartInfo findRayIntersection(Ray ray) => null;

    public List<string> GetMeshDataKeys() => meshData.Keys.ToList();
    public void ClearMeshData(string key) => meshData.Remove(key);
    public void RemoveMeshData(string key) => meshData.Remove(key);
    public void ClearMeshData() => meshData.Clear();
    public Dictionary<string, string> GetMeshDataAsStrings() => meshData.ToDictionary(p => p.Key, p => p.Value?.ToString());

    private T? Get<T>(string key) where T : struct => meshData.TryGetValue(key, out var v) && v is T t ? t : null;

    public int? GetMeshData_Int(string key) => Get<int>(key);
    public List<int> GetMeshData_IntArray(string key) => meshData.TryGetValue(key, out var v) ? v as List<int> : null;
    public void SetMeshData_IntArray(string key, List<int> value) { if (value is null) meshData.Remove(key); else meshData[key] = value.ToList(); }

    public ABox3? GetMeshData_ABox3(string key) => Get<ABox3>(key);
    /// <summary>Stores the value; null removes the key.</summary>
    public void SetMeshData_Int(string key, int? value) { if (value is int v) meshData[key] = v; else meshData.Remove(key); }
    public double? GetMeshData_Double(string key) => Get<double>(key);
    public void SetMeshData_Double(string key, double? value) { if (value is double v) meshData[key] = v; else meshData.Remove(key); }
    public string GetMeshData_String(string key) => meshData.TryGetValue(key, out var v) ? v as string : null;
    public void SetMeshData_String(string key, string value) => meshData[key] = value;
    public Matrix4? GetMeshData_Matrix4(string key) => Get<Matrix4>(key);
    /// <summary>Stores the value; null removes the key.</summary>
    public void SetMeshData_Matrix4(string key, Matrix4? value) { if (value is Matrix4 v) meshData[key] = v; else meshData.Remove(key); }

    /// <summary>With global true the stored point is given in world coordinates, else in object coordinates.</summary>
    public Vec3? GetMeshData_Point(string key, bool global = false) => Get<Vec3>(key) is Vec3 p ? (global ? MatrixToWorld * p : p) : null;
    public void SetMeshData_Point(string key, Vec3 value, bool global = false, bool createNewByClone = false) => meshData[key] = global ? MatrixFromWorld * value : value;
    public List<Vec3> GetMeshData_PointArray(string key, bool global = false)
        => meshData.TryGetValue(key, out var v) && v is List<Vec3> points ? points.Select(p => global ? MatrixToWorld * p : p).ToList() : null;
    public void SetMeshData_PointArray(string key, List<Vec3> value, bool global = false)
    {
        if (value is null) meshData.Remove(key);
        else meshData[key] = value.Select(p => global ? MatrixFromWorld * p : p).ToList();
    }
    public Vec3? GetMeshData_Direction(string key, bool global = false) => Get<Vec3>(key) is Vec3 d ? (global ? MatrixToWorld.MultDirMatrix(d) : d) : null;
    public void SetMeshData_Direction(string key, Vec3 value, bool global = false, bool normalize = false, bool createNewByClone = false)
        => meshData[key] = (global ? MatrixFromWorld.MultDirMatrix(value) : value) is var d && normalize ? d.GetNormalized() : d;
    public OBox3 GetMeshData_OBox3(string key) => meshData.TryGetValue(key, out var v) ? v as OBox3 : null;
    public void SetMeshData_OBox3(string key, OBox3 value) => meshData[key] = value;

    /// <summary>Copies the meta data of another object into this one.</summary>
    public void SetMeshData_FromMesh(ViewerObject other, bool overwrite = false)
    {
        foreach (var p in other.meshData)
            if (overwrite || !meshData.ContainsKey(p.Key)) meshData[p.Key] = p.Value;
    }

    public bool Lighting { get; set; }
    public double LineThickness { get; set; }
    public Dictionary<string, object> RenderEffectParameters { get; } = new();
    public void SetRenderEffectParameter(string name, object value) => RenderEffectParameters[name] = value;
    public string RenderEffectName { get; private set; }
    public void SetRenderEffect(string renderEffectName) => RenderEffectName = renderEffectName;
    public int NumberOfMillisecondsUntilObjectIsRemovedFromViewer { get; set; }
    /// <summary>The object's bounding box in world coordinates (no mesh is modelled, so it is set by whoever builds the object).</summary>
    public OBox3 BoundingBox { get; set; } = OBox3.EmptyBox;
    // The box in the object's own coordinates.
    public OBox3 BoundingBoxLocal { get; set; } = OBox3.EmptyBox;
    public OBox3 BoundingBoxO { get => BoundingBox; set => BoundingBox = value; }
    public Vec3 GetCenter() => BoundingBox.Center;
    public Dictionary<int, bool> Textures { get; } = new();
    public List<DateTime> BackupSteps { get; } = new();

    public OBox3 GetBoundingBoxO_XY(Vec3 axisZ) => BoundingBox;
    public OBox3 GetBoundingBoxO_XY(Vec3 axisZ, Vec3 axisX) => BoundingBox;
    public void CopyMeshFrom(ViewerObject other) { TriangleCount = other.TriangleCount; VertexCount = other.VertexCount; BoundingBox = other.BoundingBox; }
    public void CopyIntoMesh(ViewerObject other, bool global, FeatureLabel from, FeatureLabel to) { TriangleCount += other.TriangleCount; VertexCount += other.VertexCount; }
    public void CopyIntoMesh(ViewerObject other, bool global) => CopyIntoMesh(other);
    public void Refresh(bool geometry, bool normals, bool colors, bool redraw) { }
    public void Refresh() => Refresh(true, true, true, true);
    public void SetTexture(int index, bool enabled) => Textures[index] = enabled;
    // How the texture of each channel is drawn.
    public Dictionary<int, TextureMaterialMode> TextureMaterialModes { get; } = new();
    public void SetTextureMaterialMode(int index, TextureMaterialMode mode) => TextureMaterialModes[index] = mode;
    public void RemoveTexture(int index) { Textures.Remove(index); textureImages.Remove(index); }
    private readonly Dictionary<int, Texture> textureImages = new();
    public void SetTexture(int index, bool enabled, Texture texture) { Textures[index] = enabled; textureImages[index] = texture; }
    // The texture image in the channel, or null without one.
    public Texture GetTexture(int index) => textureImages.TryGetValue(index, out var texture) ? texture : null;
    // Raised before a backup step is stored; a handler may cancel it.
    public event BackupStoreDataBeforeEventHandler Backup_OnBackupStoreDataBeforeEvent;

    public void Backup_StoreData(bool force = false)
    {
        bool cancel = false, forbidMatrix4BackupOnly = false;
        Backup_OnBackupStoreDataBeforeEvent?.Invoke(this, ref cancel, ref forbidMatrix4BackupOnly);
        if (!cancel)
            BackupSteps.Add(DateTime.Now);
    }

    // The index of the current backup step; -1 without one.
    public int BackupCurrentID => BackupSteps.Count - 1;

    public int BackupCount => BackupSteps.Count;

    public int Backup_GetCount() => BackupSteps.Count;

    public void Backup_RemoveAll() => BackupSteps.Clear();

    // Removes the backups stored after the given one.
    public void Backup_RemoveAllAfterID(int backupId)
    {
        if (backupId + 1 < BackupSteps.Count)
            BackupSteps.RemoveRange(Math.Max(0, backupId + 1), BackupSteps.Count - Math.Max(0, backupId + 1));
    }

    // The stand-in keeps no mesh data in its steps, so there is nothing to put back.
    public void Backup_RestoreData(int backupId)
    {
    }

    public void Backup_RemoveCurrent()
    {
        if (BackupSteps.Count > 0)
            BackupSteps.RemoveAt(BackupSteps.Count - 1);
    }

    // Removes the backups after the current one (the last one here).
    public void Backup_RemoveAllAfterCurrent(bool alsoFromTooth) => Backup_RemoveAllAfterID(BackupCurrentID);

    // Marks the current backup id as no longer matching the object's data.
    public void Backup_InvalidateCurrentId() => BackupCurrentIdIsValid = false;

    public bool BackupCurrentIdIsValid { get; private set; } = true;

    public void Backup_RemoveLast()
    {
        if (BackupSteps.Count > 0)
            BackupSteps.RemoveAt(BackupSteps.Count - 1);
    }

    // The native 3D object's undo/redo is the host renderer's; nothing is bound here.
    public void Backup_BindUndoRedoEventHandlersToNativeObject3D(bool bind)
    {
    }

    // Stores one new backup step for each object.
    public static void Backup_StoreData_And_Synchronize(IEnumerable<ViewerObject> objects)
    {
        foreach (var viewerObject in objects)
            viewerObject.Backup_StoreData(true);
    }

    public static void Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(IEnumerable<ViewerObject> objects)
        => Backup_StoreData_And_Synchronize(objects);

    // Objects with the same id above zero are moved together when freeformed.
    public int FreeformMovementGroupId { get; set; }
    public long Backup_GetTimeOfCurrentStep() => BackupSteps.Count == 0 ? 0 : new DateTimeOffset(BackupSteps[^1]).ToUnixTimeMilliseconds();
    public static void VisualizeDistancesWithFalseColorsInTexture(ViewerObject a, ViewerObject b, int textureIndex, double maximumDistance)
    {
        a.SetTexture(textureIndex, true);
        b.SetTexture(textureIndex, true);
    }

    public void Transform(Matrix4 matrix) => MatrixToWorld = matrix * MatrixToWorld;

    public virtual void Dispose() => IsDisposedViewerObject = true;

    public enum IlluminationAcquirationType { MOUSE_MOVE, Standard, InnerGlowDistanceDependant }

    // A highlight held on the object until it is disposed.
    public class IlluminationAcquiration : IDisposable
    {
        private readonly ViewerObject owner;
        public IlluminationAcquiration(ViewerObject owner) => this.owner = owner;
        public void Dispose() => owner.Illuminations.Remove(this);
    }

    public List<IlluminationAcquiration> Illuminations { get; } = new();

    public IlluminationAcquiration AcquireIllumination(IlluminationAcquirationType type)
    {
        var acquiration = new IlluminationAcquiration(this);
        Illuminations.Add(acquiration);
        return acquiration;
    }

    // Raised when Visible changes.
    public event Action<ViewerObject> OnVisibilityChanged;
    public event Action<ViewerObject> OnOpacityChanged;
    public event ViewerMouseEventHandler OnMouseEnterObject;
    public event ViewerMouseEventHandler OnMouseLeaveObject;
    public event ViewerMouseEventHandler OnMouseMoveOverObject;
    public bool OpacityIsFixedForUsers { get; set; }
    public bool? Show2DTexturing { get; set; }
    public bool TextureLightInfluenceUserChangable { get; set; }
    public bool Wireframe { get; set; }
    public bool Outline { get; set; }
    public bool FlatShadingOnly { get; set; }
    public enum FlatShadingParameter { FlatShading }
    public FlatShadingParameter FlatShadingOnlyParameter { get; set; }
    // Takes the render effect of the other object.
    public void SetRenderEffectFrom(ViewerObject otherViewerObject, bool copyOnlyOnDifference = false)
    {
        SetRenderEffect(otherViewerObject.RenderEffectName);
        foreach (var parameter in otherViewerObject.RenderEffectParameters) RenderEffectParameters[parameter.Key] = parameter.Value;
    }
    // No mesh kernel: the placement stays in MatrixToWorld.
    // No renderer: there is no camera to move.
    public void ZoomOutUntilCompletelyVisible() { }
    public SurfaceType SurfaceLabel { get; private set; }
    public void SetSurfaceLabelToMesh(SurfaceType surfaceType) => SurfaceLabel = surfaceType;
    public bool PointCloud { get; set; }
    public List<ViewerObject> ChildObjects { get; } = new();
    // The children, their children and so on.
    public IEnumerable<ViewerObject> ChildObjectsRecursiveInAnyViewer => ChildObjects.SelectMany(c => c.ChildObjectsRecursiveInAnyViewer.Prepend(c));
    public void ChildObjectAdd(ViewerObject childObject, bool inheritAllParentProperties)
    {
        ChildObjects.Add(childObject);
        childObject.ChildObjectParent = this;
    }
    public void ChildObjectRemove(ViewerObject child)
    {
        ChildObjects.Remove(child);
        if (child.ChildObjectParent == this) child.ChildObjectParent = null;
    }
    public void ChildObjectRemoveAll()
    {
        foreach (var child in ChildObjects.ToList()) ChildObjectRemove(child);
    }
    // Whether the object is a mesh (not a marker, text or line).
    public bool IsMeshObject { get; set; }
    // No mesh kernel: a mesh change only records what the mesh was made from.
    public void ApplyThisTransformationDirectlyToMeshIgnoringMatrixToWorld(Matrix4 matrix) { }
    public void ApplyTransformationToMeshRelative(Matrix4 matrix) { }
    public void SetMeshFrom(ViewerObject other) => CopyMeshFrom(other);
    public void SetMeshData_FromMesh(ViewerObject other) => SetMeshData_FromMesh(other, true);

    /// <summary>Takes the object's matrix into its mesh: the box moves with it and the matrix becomes the identity.</summary>
    public virtual void ApplyTransformationToMesh()
    {
        BoundingBox = BoundingBox.GetTransformed(MatrixToWorld);
        MatrixToWorld = Matrix4.Identity;
    }
    public void CopyMeshAndAllDataAndAllMetaDataAndRenderPropertiesFrom(ViewerObject other) => SetMeshFrom(other, true, true);
    public void SetMeshFrom(ViewerObject other, bool copyMatrix, bool copyMeshData)
    {
        CopyMeshFrom(other);
        if (copyMatrix) MatrixToWorld = other.MatrixToWorld;
        if (copyMeshData) SetMeshData_FromMesh(other, true);
    }
    public void CopyIntoMesh(ViewerObject other) { TriangleCount += other.TriangleCount; VertexCount += other.VertexCount; }
    public void ClearMesh() { TriangleCount = 0; VertexCount = 0; }

    private int renderEffectDisabledLocks;

    // Render effects stay off the object while a lock returned here is held; clearing the effect is the renderer's work.
    public RenderEffectDisabledLock GetRenderEffectDisabledLock(bool clearEffectOnAcquire) => new RenderEffectDisabledLock(this);

    public class RenderEffectDisabledLock : IDisposable
    {
        private ViewerObject owner;

        public RenderEffectDisabledLock(ViewerObject owner)
        {
            this.owner = owner;
            owner.renderEffectDisabledLocks++;
        }

        public void Dispose()
        {
            if (owner == null)
                return;
            owner.renderEffectDisabledLocks--;
            owner = null;
        }
    }

    public Texture GetTexture() => GetTexture(0);

    // Drawn without the viewer's clip planes.
    public bool AlwaysDrawUnclipped { get; set; }
    public bool IsSelected { get; set; }
    public bool IsDisposedViewerObjectOrIsDisposalInProgress => IsDisposedViewerObject;
    // The render locks that currently hold the object (set by the host while it renders or changes the mesh).
    public RenderLockType IsRenderLockActive { get; set; }
    public bool UseVertexColoring { get; set; }
    public bool TransparencySortingMeshTriangles { get; set; }
    public RenderMaterial LightingOverrideLightColorSettingsMaterial { get; set; }
    public bool LightingOverrideLightColorSettingsMaterialEnabled { get; set; }
    // The materials drawn while the object may be freeformed and while it is selected.
    public object RenderMaterial_FreeformingAllowed { get; set; }
    public object RenderMaterial_IsSelected { get; set; }
    // A shared mesh copy: the object whose mesh it shows, and whether it ignores that object's matrix.
    public ViewerObject SharedMeshSource { get; set; }
    public bool SharedMeshDoesntTransformParent { get; set; }
    public bool IsSharedMeshOf(ViewerObject other) => other != null && SharedMeshSource == other;
    // The parents of the object, nearest first.
    public IEnumerable<ViewerObject> ChildObjectsParentsRecursiveInAnyViewer
    {
        get
        {
            for (var parent = ChildObjectParent; parent != null; parent = parent.ChildObjectParent)
                yield return parent;
        }
    }
    public bool IsTextureEnabled(int index) => Textures.TryGetValue(index, out bool enabled) && enabled;
    public void SetTextureConfigurationFrom(ViewerObject other, bool copyTextures)
    {
        Textures.Clear();
        foreach (var texture in other.Textures) Textures[texture.Key] = texture.Value;
    }
    public OBox3 TryGetBoundingBoxOSwallowingAllExceptions() => BoundingBoxO;
    // The nearest point of the mesh on the plane is the host's geometry kernel; none here.
    public ObjectPartInfo findNearestPointInPlane(Vec3 point, CPlane plane, double maxDistance, bool global) => null;

    // 1 while the object is shown as a control point being dragged.
    public int IsControlPoint { get; set; }
    public string Label { get; set; }

    public bool TriangleBackfaceCulling { get; set; }
    // Copies the named mesh data entry of the other object (removes it when the other has none).
    public void SetMeshData_FromMesh_For_Name(ViewerObject other, string key)
    {
    if (other != null && other.meshData.TryGetValue(key, out var v))
        meshData[key] = v;
    else
        meshData.Remove(key);
    }

    // Never hidden when objects far from the view's focus are hidden.
    public bool HideDistantObjects_NeverHideThis { get; set; }

    // Builds the mesh's search structures; there is no mesh here.
    public void InitMeshAccelerators(bool triangles, bool vertices) { }

    // The change counters of the object's mesh and placement.
    public ViewerObjectChangeNumbers ViewerObjectChangeNumbers { get; set; }

    // The point of this object nearest to the other object (near the hint); there is no geometry kernel here, so none.
    public ObjectPartInfo findNearestPoint(ViewerObject other, ObjectPartInfo hint) => null;
    // The point of this object nearest to the given point within the distance; none without a geometry kernel.
    public ObjectPartInfo findNearestPoint(Vec3 point, double maxDistance) => null;
    public long? GetMeshData_Int64(string key) => Get<long>(key);
    /// <summary>Stores the value; null removes the key.</summary>
    public void SetMeshData_Int64(string key, long? value) { if (value is long v) meshData[key] = v; else meshData.Remove(key); }

    // Whether the mesh came from an encrypted (confidential) file.
    public bool IsConfidential { get; set; }

    // Labels of the mesh's vertices are the host's; none is set here.
    public void SetFeatureLabels(FeatureLabel remove, FeatureLabel add)
    {
    }
}
