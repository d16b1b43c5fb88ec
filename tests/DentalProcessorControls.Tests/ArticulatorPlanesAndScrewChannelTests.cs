/*
 * Tests two tools. The articulator planes tool writes articulation triangles, extra-plane
 * parameters, a type string and an optional alignment matrix into the mesh data of a jaw's parts.
 * A fresh tool built on the same jaw reads them back, and clearing removes them again. The
 * angulated screw channel editor locks a dragged angle edit to the plane spanned by the implant
 * axes and removes only its own edits when a session finishes. The articulator tests overwrite the
 * static ArticulatorParameters.Settings, so they share that global state.
 */
using DentalBaseDotNet;
using DentalData;
using DentalData.Config;
using DentalProcessorControls;
using DentalProcessorControls.Utility;
using DentalProcessors;

namespace DentalProcessorControls.Tests
{
    public class ArticulatorPlanesAndScrewChannelTests
    {
        /// <summary>
        /// Builds a jaw with tooth 11 holding two parts that both point back to the tooth. It
        /// returns the jaw's AllParts, so saving writes to the same parts the tool later reads from
        /// the jaw.
        /// </summary>
        private static Jaw JawWithParts(out List<ToothPart> parts)
        {
            var jaw = new Jaw();
            var tooth = new Tooth { ToothNumber = 11 };
            tooth.Parts.Add(new ToothPart { Tooth = tooth });
            tooth.Parts.Add(new ToothPart { Tooth = tooth });
            jaw.Teeth.Add(tooth);
            parts = jaw.AllParts;
            return jaw;
        }

        /// <summary>
        /// The global settings are set before the tool is built. The numbers line up as follows:
        /// the expected needle (0, 60, 5) is the configured needle (0, 50, 0) plus the
        /// anterior-posterior distance 10 in y and the needle height 5 in z. The legs come back
        /// exactly as configured.
        /// </summary>
        private static ArticulatorPlanesTool ToolFromArticulation(Matrix4? alignment)
        {
            ArticulatorParameters.Settings = new ArticulatorSettings
            {
                ArticulationPlaneIncisalNeedle = new Vec3(0, 50, 0),
                ArticulationPlaneLegLeft = new Vec3(-40, 0, 0),
                ArticulationPlaneLegRight = new Vec3(40, 0, 0),
                AnteriorPosteriorDistance = 10,
                HeightIncisalNeedle = 5,
            };
            // The arguments, in order, are the left and right condyles, the extra-plane angle 12
            // and height 3, the 2D image based alignment values sagittal 4, frontal 5 and height
            // 6, the optional alignment matrix, the type string and a null last argument. The
            // tests read each of these back.
            return new ArticulatorPlanesTool(new Vec3(-50, -40, 20), new Vec3(50, -40, 20), 12, 3, 4, 5, 6, alignment, "Artex", null);
        }

        [Fact]
        public void SavedArticulationIsReadBackFromTheJawsMeshData()
        {
            var jaw = JawWithParts(out var parts);
            ToolFromArticulation(Matrix4.Translation(new Vec3(1, 2, 3))).SavePlanesData(parts);

            // The new tool shares no state with the one that saved, so every assertion below
            // reflects what was stored in the parts' mesh data.
            var tool = new ArticulatorPlanesTool(jaw, null);
            Assert.True(tool.AreMeshDataExist());
            Assert.True(tool.GetBonwillTriangleVertices(out var needle, out var legLeft, out var legRight));
            Assert.Equal(new Vec3(0, 60, 5), needle);
            Assert.Equal(new Vec3(-40, 0, 0), legLeft);
            Assert.Equal(new Vec3(40, 0, 0), legRight);
            Assert.True(tool.GetCondylarTriangleVertices(out var cp1, out var leftCondyle, out _));
            // The condylar triangle starts at the same incisal needle point as the Bonwill
            // triangle.
            Assert.Equal(needle, cp1);
            Assert.Equal(new Vec3(-50, -40, 20), leftCondyle);
            Assert.True(tool.GeLastArticulationExtraPlaneParams(out double angle, out double height));
            Assert.Equal((12d, 3d), (angle, height));
            Assert.True(tool.GetArtiType(out string artiType));
            Assert.Equal("Artex", artiType);
            // The alignment matrix is read relative to the part's matrix at saving time.
            Assert.True(tool.GeLastArticulationExtraPlaneFor2DImageBasedAlignmentParams(out double sagittal, out double frontal, out double alignHeight, out Matrix4? alignment));
            Assert.Equal((4d, 5d, 6d), (sagittal, frontal, alignHeight));
            Assert.Equal(new Vec3(1, 2, 3), alignment.Value * Vec3.Zero);
        }

        [Fact]
        public void WithoutAlignmentMatrixOrAfterClearingTheDataIsMissing()
        {
            var jaw = JawWithParts(out var parts);
            // A zero matrix counts as no alignment. The other planes data are still saved, but
            // reading the 2D image based alignment fails.
            ToolFromArticulation(Matrix4.Zero).SavePlanesData(parts);
            var tool = new ArticulatorPlanesTool(jaw, null);
            Assert.True(tool.AreMeshDataExist());
            Assert.False(tool.GeLastArticulationExtraPlaneFor2DImageBasedAlignmentParams(out _, out _, out _, out _));

            // ClearMeshData is static and works on the parts list, so a new tool must be built to
            // observe the cleared state.
            ArticulatorPlanesTool.ClearMeshData(parts);
            tool = new ArticulatorPlanesTool(jaw, null);
            Assert.False(tool.AreMeshDataExist());
            Assert.False(tool.GetArtiType(out _));
            Assert.False(tool.GeLastArticulationExtraPlaneParams(out double angle, out _));
            // A failed read sets the angle to NaN rather than leaving a usable number.
            Assert.True(double.IsNaN(angle));
        }

        [Fact]
        public void ClearingTheDataAlsoRemovesThe2DImageBasedAlignmentPlane()
        {
            var jaw = JawWithParts(out var parts);
            ToolFromArticulation(Matrix4.Translation(new Vec3(1, 2, 3))).SavePlanesData(parts);

            // Clearing must also remove alignment data that was saved with a real translation
            // matrix, not only the other planes data.
            ArticulatorPlanesTool.ClearMeshData(parts);

            Assert.False(new ArticulatorPlanesTool(jaw, null).GeLastArticulationExtraPlaneFor2DImageBasedAlignmentParams(out _, out _, out _, out _));
        }

        [Fact]
        public void PlaneVisibilityAndOpacityAreStoredAndRestoredButNotFromDisposedPlanes()
        {
            var jaw = JawWithParts(out var parts);
            var tool = new ArticulatorPlanesTool(jaw, null);
            var occlusal = new ViewerObject { Visible = false, Opacity = 0.3 };
            var vertical = new ViewerObject { Visible = true, Opacity = 0.7, IsDisposedViewerObject = true };
            // The vertical plane is flagged as disposed, so its visibility and opacity must not be
            // stored. The three remaining plane arguments are null.
            tool.StorePlaneParameters(occlusal, vertical, null, null, null, parts);

            var restoredOcclusal = new ViewerObject();
            var restoredVertical = new ViewerObject { Opacity = 0.5 };
            tool.InitializeWithSavedPlanesProperties(restoredOcclusal, restoredVertical, null, null, null, parts);
            Assert.False(restoredOcclusal.Visible);
            Assert.Equal(0.3, restoredOcclusal.Opacity);
            // The restored vertical plane keeps its own 0.5 opacity, which shows that nothing was
            // stored for the disposed plane.
            Assert.Equal(0.5, restoredVertical.Opacity);
        }

        /// <summary>
        /// An empty creator type, used only as an identity. The finish test gives two teeth edits
        /// made by different instances of it.
        /// </summary>
        private sealed class Creator : IAngleEditToothPartCreator
        {
        }

        // A tooth whose implant axis is z, whose asymmetric implant axis is x (implant matrix of the table geometry
        // given), with an angle edit of the creator turning about +y.
        private static Tooth ToothWithAngleEdit(IAngleEditToothPartCreator creator, Matrix4 implantMatrix, bool dragging, out AngleEditToothPart edit)
        {
            var tooth = new Tooth(36) { AxisImplant = new Vec3(0, 0, 1), ImplantConfig = new ImplantConfig { SelectedAxisAsymmetric = new Vec3(1, 0, 0) } };
            var geo = new ToothPart(ToothPartType.TableGeo);
            geo.SetMeshData_Matrix4("ImplantMatrixOnFileLoad", implantMatrix);
            tooth.AddPart(geo);
            // The rotation axis has length 2, so a normalized result (0, 1, 0) can be told apart
            // from the untouched (0, 2, 0).
            edit = new AngleEditToothPart(creator, null, null, null, false, false) { IsDragging = dragging, RotationAxis = new Vec3(0, 2, 0) };
            tooth.AddPart(edit);
            return tooth;
        }

        [Fact]
        public void WhileDraggingTheScrewChannelTurnsInThePlaneOfTheImplantAxesUntilDeactivated()
        {
            var creator = new Creator();
            var editor = new AngulatedScrewChannelEditor(creator);
            var tooth = ToothWithAngleEdit(creator, Matrix4.Identity, true, out var edit);

            editor.ActivateAxisAsymmetricalAxisImplantConstraint(new List<Tooth> { tooth });
            // x cross z = -y; the axis keeps facing the way the current one did (+y), normalized.
            Assert.True(edit.IsLockedToPlane);
            Assert.Equal(new Vec3(0, 1, 0), edit.RotationAxis);

            editor.DeactivateAxisAsymmetricalAxisImplantConstraint(new List<Tooth> { tooth });
            Assert.False(edit.IsLockedToPlane);
        }

        [Fact]
        public void TheImplantAxisConstraintNeedsADragAndAStoredImplantMatrix()
        {
            var creator = new Creator();
            var editor = new AngulatedScrewChannelEditor(creator);
            // One tooth is not being dragged and the other stored a zero implant matrix. Each of
            // them lacks exactly one of the two conditions for the constraint.
            var notDragged = ToothWithAngleEdit(creator, Matrix4.Identity, false, out var notDraggedEdit);
            var noMatrix = ToothWithAngleEdit(creator, Matrix4.Zero, true, out var noMatrixEdit);

            editor.ActivateAxisAsymmetricalAxisImplantConstraint(new List<Tooth> { notDragged, noMatrix });
            Assert.False(notDraggedEdit.IsLockedToPlane);
            Assert.False(noMatrixEdit.IsLockedToPlane);
            // The axis keeps its unnormalized length 2, so activation left this edit's axis
            // unchanged.
            Assert.Equal(new Vec3(0, 2, 0), noMatrixEdit.RotationAxis);
        }

        [Fact]
        public void FinishingTheSessionRemovesOnlyTheEditorsOwnAngleEdits()
        {
            var creator = new Creator();
            var editor = new AngulatedScrewChannelEditor(creator);
            var own = ToothWithAngleEdit(creator, Matrix4.Identity, false, out var ownEdit);
            var other = ToothWithAngleEdit(new Creator(), Matrix4.Identity, false, out var otherEdit);

            editor.FinishAngleEditSession(new List<Tooth> { own, other });
            // The indexer gives null once the tooth has no part of that type. The other creator's
            // edit remains as the same instance.
            Assert.Null(own[ToothPartType.AngleEdit]);
            Assert.Same(otherEdit, other[ToothPartType.AngleEdit]);
        }
    }
}
