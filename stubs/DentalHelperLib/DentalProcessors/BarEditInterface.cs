// Stand-in for the CAD host's DentalProcessors.BarEditInterface: the editable bar of a jaw. It holds the bar's settings,
// axes and attachments; building the bar mesh, generating elements and fitting them to the gingiva are the host's
// geometry kernel, so nothing is built (CreateBar and the generators give null, nothing is adapted).
using System.Runtime.CompilerServices;
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class BarEditInterface : ToothPart
    {
        public delegate void EditInterfaceControlChangedHandler(ToothPart editInterface);
        public delegate void BarEditInterfaceAttachmentChangedHandler(ToothPart editInterface, ToothPart attachment, bool? added_if_true_removed_if_false);

        public event EditInterfaceControlChangedHandler OnEditInterfaceControlChanged;
        public event BarEditInterfaceAttachmentChangedHandler OnBarEditInterfaceAttachmentChanged;

        private static readonly ConditionalWeakTable<ToothPart, StrongBox<Vec3>> dockPoints = new();
        private double distanceToGingiva = double.NaN;
        private bool? snapToGingiva = false;

        public BarProfile LastBarProfileInGUI { get; set; }
        public bool UseCrownBorderSafety { get; set; }
        public int InsertionAxisModificatorFlags { get; set; }
        public Vec3 AxisInsertion { get; set; } = Vec3.NaN;
        public List<ToothPart> Attachments { get; } = new();
        public DefinePlaneInSpaceInformation m_DefinePlaneInSpaceInformationOcclusal;
        public bool IsEditEnabled { get; set; }
        public int DesignMode { get; set; }
        public int VisualizeOcclusalPlane { get; set; }
        public int VisualizeForces { get; set; }
        public bool IgnoreGingiva { get; set; }
        public bool ForceInsertionAxisToOcclusalPlane { get; set; }
        // 0 rotates attachments freely; other values bind the rotation (to the axis, to the view).
        public int AttachmentRotationMode { get; set; }
        public ToothPart CurrentAttachmentInsertCopyObject { get; set; }

        public double GetDistanceToGingiva(int index) => distanceToGingiva;
        public void SetDistanceToGingiva(double distance, int index) => distanceToGingiva = distance;

        public bool? GetSnapToGingivaFlag() => snapToGingiva;
        public void SetSnapToGingivaFlag(bool? snap) => snapToGingiva = snap;

        // The shape, the occlusal plane and the profile change the bar's geometry, which is the host's kernel; the plane
        // is taken as given.
        public void SetStraightShapeFlag(bool straight) { }
        public bool SetOcclusalPlane(Vec3 normal, Vec3 center) => true;
        public void ApplyBarProfile(BarProfile profile, int whereFlag) { }

        // The attachment axes are measured on the meshes.
        public void GetAttachmentAxes(ToothPart attachment, out Vec3 position, out Vec3 tangent, out Vec3 insertionAxis)
        {
            position = Vec3.NaN;
            tangent = Vec3.NaN;
            insertionAxis = Vec3.NaN;
        }

        public static void SetAttachmentDockPoint(ToothPart attachment, Vec3 dockPoint)
            => dockPoints.AddOrUpdate(attachment, new StrongBox<Vec3>(dockPoint));

        public static Vec3 GetAttachmentDockPoint(ToothPart attachment)
            => attachment != null && dockPoints.TryGetValue(attachment, out var box) ? box.Value : Vec3.NaN;

        public ToothPart CreateBar(bool final, bool snapToGingiva) => null;
        public static ToothPart GenerateBolt(Scene scene, BarProfile profile) => null;
        public static ToothPart GenerateAttachment(Scene scene, BarProfile profile, double saveToSTLExtensionDistance) => null;
        public bool AdaptAttachmentToGingiva(ToothPart attachment, double distance, bool checkOnly) => false;
        public void AdaptAttachmentsToGingiva(double distance) { }

        // Interaction handles, visualizations and legacy parts are the host's renderer and kernel.
        public void ClearActiveUI(bool all) { }
        public void SetOPlaneByActiveControlPointAndEndPoints(bool apply) { }
        public void ClearOldLegacyAttachments() { }
        public void DestroyCurrentAttachmentInsertVisualization() { }
        public void ApplyAxisOcclusalPlane() { }
        public void UpdateGUI() { }
        public void CurrentAttachmentInsertCopyObject_UpdateLastAttachment() { }
        public void UpdateCurrentAttachmentInsertVisualization(bool enforceDraw) { }
        // The control points are the kernel's bar curve.
        public void ResetControlPointPositions(int whatFlag, int whereFlag) { }
    }
}
