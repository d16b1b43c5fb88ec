/*
 * Loads a prosthetic plane registration device model from an XML file and turns its mesh parts
 * into objects on a jaw. It then keeps their world poses in step with the device's two rotation
 * angles, its occlusal plane height and its base transformation. LoadModel deserializes the model
 * and trims it to the requested mode, setting each part's visibility flag. AddModelToViewer
 * removes old objects, creates new tooth part objects, poses them and copies those flags onto
 * them. Every Adjust and SetGlobalCoordinateSystem call writes one value into the model and then
 * reposes all created objects through UpdateProstheticPlaneRegistrationDeviceViewerObjects. The
 * model is the shared state: parts hold their created objects and the occlusal plane holds its own
 * disk and pivot objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Extensions;
using DentalConfig.Services;
using DentalConfig.Services.FileSystem;
using DentalConfig.Services.UI;
using DentalData;
using DentalData.Services;
using DentalHelperLib;
using EnumerableExtensions;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services
{
	public class ProstheticPlaneRegistrationDeviceService : IProstheticPlaneRegistrationDeviceService
	{
		/// <summary>
		/// Dependencies are set once in the constructor and never reassigned, so every method works
		/// against the same services.
		/// </summary>
		internal IProstheticPlaneRegistrationDeviceConfigService ProstheticPlaneRegistrationDeviceConfigService { get; }
		internal IFileSystemService FileService { get; }
		internal IXmlSerializerService SerializerService { get; }
		internal IUIMessagingService UIService { get; }
		internal ITranslationProvider TranslationProvider { get; }
		internal IErrorReportingService ErrorReportingService { get; }
		internal IViewerObjectFactoryService ViewerObjectFactoryService { get; }
		internal IToothPartFactoryService ToothPartFactoryService { get; }

		/// <summary>
		/// Every dependency is optional; a null argument falls back to a default implementation,
		/// and translations fall back to ConfigBase.Translation.
		/// </summary>
		public ProstheticPlaneRegistrationDeviceService(
			IProstheticPlaneRegistrationDeviceConfigService prostheticPlaneRegistrationDeviceConfigService = default,
			IFileSystemService fileService = default,
			IXmlSerializerService serializerService = default,
			IUIMessagingService uIService = default,
			ITranslationProvider translationProvider = default,
			IErrorReportingService errorReportingService = default,
			IToothPartFactoryService toothPartFactoryService = default,
			IViewerObjectFactoryService viewerObjectFactoryService = default)
		{
			ProstheticPlaneRegistrationDeviceConfigService = prostheticPlaneRegistrationDeviceConfigService ?? new ProstheticPlaneRegistrationDeviceConfigService(default);
			FileService = fileService ?? new FileSystemService();
			SerializerService = serializerService ?? new XmlSerializerService();
			UIService = uIService ?? new UIWindowsMessagingService();
			TranslationProvider = translationProvider ?? ConfigBase.Translation;
			ErrorReportingService = errorReportingService ?? new ErrorReportingService();
			ToothPartFactoryService = toothPartFactoryService ?? new ToothPartFactoryService();
			ViewerObjectFactoryService = viewerObjectFactoryService ?? new ViewerObjectFactoryService();
		}

		#region Interface

		/// <summary>
		/// A missing model file throws ArgumentException before any parsing. A failure while
		/// deserializing or applying the mode is shown to the user and reported, and the method
		/// then returns null, so callers must check the result.
		/// </summary>
		public ProstheticPlaneRegistrationDeviceModel LoadModel(IJaw jaw, IProstheticPlaneRegistrationDeviceService.ProstheticPlaneRegistrationDeviceMode mode)
		{
			string modelFilePath = ProstheticPlaneRegistrationDeviceConfigService.GetProstheticPlaneRegistrationDeviceModelFilePath(jaw);
			if (!FileService.Exists(FileService.ToFile(modelFilePath)))
			{
				throw new ArgumentException("ProstheticPlaneRegistrationDeviceConfigService_LoadModelFailed_BecauseFilePathNotExists: " + modelFilePath);
			}

			try
			{
				ProstheticPlaneRegistrationDeviceModel projectModel = SerializerService.Deserialize<ProstheticPlaneRegistrationDeviceModel>(modelFilePath);

				// Applying the mode here means the returned model already lacks the parts that do
				// not belong to that mode, before any objects are created.
				InitProstheticPlaneRegistrationDeviceMode(projectModel, mode);
				return projectModel;
			}
			catch (Exception ex)
			{
				UIService.SolverenNotificationShow(TranslationProvider["DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDeviceService.LoadingFailed.Caption"],
											  TranslationProvider.StringFormat("DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDeviceService.LoadingFailed.Description", modelFilePath), PromptImage.Error);
				ErrorReportingService.HandleException(new Exception($"Deserializing {modelFilePath} failed", ex));
			}
			// Reached only after the catch block has notified the user and reported the error.
			return default;
		}

		public void UnloadModel(ProstheticPlaneRegistrationDeviceModel model)
		{
			model?.Dispose();
		}

		/// <summary>
		/// Order matters: old objects are removed first so that adding again does not leave
		/// duplicates. New objects start at the base transformation and are then reposed with the
		/// current angles and height. Visibility comes last because creation leaves every object
		/// hidden. Removal throws when the model has no parts.
		/// </summary>
		public void AddModelToViewer(ProstheticPlaneRegistrationDeviceModel model, IScene scene, IJaw jaw)
		{
			if (model == default || scene == default) throw new ArgumentNullException("Model or viewer is null in ProstheticPlaneRegistrationDeviceService");
			RemoveAllViewerObjectsFromViewer(model, scene, jaw);
			CreateModelPartsViewerObjects(model, scene, jaw);
			UpdateProstheticPlaneRegistrationDeviceViewerObjects(model);
			InitVisibility(model);
		}

		/// <summary>
		/// For example, BiteForkRegistration removes the prosthetic plane register part and moves
		/// the occlusal plane's pivot and position to the bite fork z value. It then flags every
		/// remaining part hidden. ProstheticPlaneRegisterOcclusalPlaneCorrection removes the bite
		/// fork part and then hides only parts of type None or BiteFork.
		/// </summary>
		void InitProstheticPlaneRegistrationDeviceMode(ProstheticPlaneRegistrationDeviceModel model, IProstheticPlaneRegistrationDeviceService.ProstheticPlaneRegistrationDeviceMode mode)
		{
			if (model == default)
				return;

			ProstheticPlaneRegistrationDeviceModelPart prosthesisPart = model.GetProstheticPlaneRegistrationDeviceModelPartOfType(ModelPartType.ProstheticPlaneRegister);
			ProstheticPlaneRegistrationDeviceModelPart biteForkPart = model.GetProstheticPlaneRegistrationDeviceModelPartOfType(ModelPartType.BiteFork);

			// remove unnecessary parts for each mode
			// remove bite fork
			if (mode == IProstheticPlaneRegistrationDeviceService.ProstheticPlaneRegistrationDeviceMode.ProstheticPlaneRegisterRegistration ||
				mode == IProstheticPlaneRegistrationDeviceService.ProstheticPlaneRegistrationDeviceMode.ProstheticPlaneRegisterOcclusalPlaneCorrection)
			{
				model.ProstheticPlaneRegistrationDeviceModelParts?.Remove(biteForkPart);
			}
			// remove prosthetic plane register
			if (mode == IProstheticPlaneRegistrationDeviceService.ProstheticPlaneRegistrationDeviceMode.BiteForkRegistration ||
				mode == IProstheticPlaneRegistrationDeviceService.ProstheticPlaneRegistrationDeviceMode.BiteForkOcclusalPlaneCorrection)
			{
				model.ProstheticPlaneRegistrationDeviceModelParts?.Remove(prosthesisPart);
				// The z shift is skipped when the plane is missing or either point holds NaN or
				// infinity, so invalid coordinates are left as loaded.
				if (model.OcclusalPlane != default && !model.OcclusalPlane.PivotPoint.isNaN_Or_Infinity && !model.OcclusalPlane.Position.isNaN_Or_Infinity)
				{
					// The z value is written into local copies, which are then assigned back to
					// the properties.
					Vec3 pivot = model.OcclusalPlane.PivotPoint;
					pivot.z = model.OcclusalPlane.BiteForkZValue;
					Vec3 pos = model.OcclusalPlane.Position;
					pos.z = model.OcclusalPlane.BiteForkZValue;
					model.OcclusalPlane.PivotPoint = pivot;
					model.OcclusalPlane.Position = pos;
				}
			}

			// special setup for some modes
			if (mode == IProstheticPlaneRegistrationDeviceService.ProstheticPlaneRegistrationDeviceMode.ProstheticPlaneRegisterRegistration ||
				mode == IProstheticPlaneRegistrationDeviceService.ProstheticPlaneRegistrationDeviceMode.BiteForkRegistration)
			{
				// In ProstheticPlaneRegisterRegistration and BiteForkRegistration every remaining part is flagged hidden.
				// InitVisibility later copies these flags onto the created objects.
				model.ProstheticPlaneRegistrationDeviceModelParts?.ForEach(m => m.Visible = false);
				return;
			}

			// Modes that reach this point keep static and rotating parts at their loaded
			// visibility and hide only the plate and bite fork parts.
			model.ProstheticPlaneRegistrationDeviceModelParts?.Where(p => p.ModelPartType == ModelPartType.None || p.ModelPartType == ModelPartType.BiteFork)
				.ForEach(m => m.Visible = false);
		}

		/// <summary>
		/// Creates the disk and pivot sphere for the occlusal plane; both throw on a null model or
		/// viewer before anything is created.
		/// </summary>
		void AddOcclusalPlaneToViewer(ProstheticPlaneRegistrationDeviceModel model, Viewer viewer)
		{
			if (model == default || viewer == default) throw new ArgumentNullException("Model  or viewer is null in ProstheticPlaneRegistrationDeviceService");
			CreateOcclusalPlaneViewerObjects(model, viewer);
		}

		public void SetGlobalCoordinateSystem(ProstheticPlaneRegistrationDeviceModel model, Matrix4 transformation)
		{
			if (model == default) throw new ArgumentNullException("Model is null in ProstheticPlaneRegistrationDeviceService");
			// Only the base transformation changes; the angles and height already stored are
			// applied on top of it during the update.
			model.MatrixToWorld = transformation;
			UpdateProstheticPlaneRegistrationDeviceViewerObjects(model);
		}

		public void SetGlobalCoordinateSystemByDefiningThreePoints(ProstheticPlaneRegistrationDeviceModel model, Vec3 incisal, Vec3 left, Vec3 right)
		{
			if (model == default) throw new ArgumentNullException("Model is null in ProstheticPlaneRegistrationDeviceService");
		}

		/// <summary>
		/// The normal goes through GetDirMatrix while the position and pivot go through the full
		/// matrix, so the normal is turned into world coordinates without picking up a position
		/// offset. Neither the current angles nor the height enter this result.
		/// </summary>
		public (Vec3 OcclusalPlaneNormal, Vec3 OcclusalPlanePosition, Vec3 OcclusalPlanePivot) GetInitialOcclusalPlane(ProstheticPlaneRegistrationDeviceModel model)
		{
			if (model == default || model.OcclusalPlane == default) throw new ArgumentNullException("Model or Model.OcclusalPlane is null in ProstheticPlaneRegistrationDeviceService");
			Vec3 occlusalPlaneNormal = model.MatrixToWorld.GetDirMatrix() * model.OcclusalPlane.Normal;
			Vec3 occlusalPlanePosition = model.MatrixToWorld * model.OcclusalPlane.Position;
			Vec3 occlusalPlanePivot = model.MatrixToWorld * model.OcclusalPlane.PivotPoint;
			return (occlusalPlaneNormal, occlusalPlanePosition, occlusalPlanePivot);
		}

		public Vec3 GetRotationAxisDirectionCE(ProstheticPlaneRegistrationDeviceModel model)
		{
			if (model == default) throw new ArgumentNullException("Model is null in ProstheticPlaneRegistrationDeviceService");
			// Reads the axis as stored in the model, mapped to world directions; the current
			// angles do not change it.
			return model.MatrixToWorld.GetDirMatrix() * model.RotationAxisCE.DirectionVector;
		}

		public Vec3 GetRotationAxisDirectionBP(ProstheticPlaneRegistrationDeviceModel model)
		{
			if (model == default) throw new ArgumentNullException("Model is null in ProstheticPlaneRegistrationDeviceService");
			return model.MatrixToWorld.GetDirMatrix() * model.RotationAxisBP.DirectionVector;
		}

		public void AdjustAngleBP(ProstheticPlaneRegistrationDeviceModel model, double angle)
		{
			if (model == default) throw new ArgumentNullException("Model is null in ProstheticPlaneRegistrationDeviceService");
			// The value is stored as degrees; the pose update reads the model's radian property.
			model.CurrentAngleBPInDeg = angle;
			UpdateProstheticPlaneRegistrationDeviceViewerObjects(model);
		}

		public void AdjustAngleCE(ProstheticPlaneRegistrationDeviceModel model, double angle)
		{
			if (model == default) throw new ArgumentNullException("Model is null in ProstheticPlaneRegistrationDeviceService");
			model.CurrentAngleCEInDeg = angle;
			UpdateProstheticPlaneRegistrationDeviceViewerObjects(model);
		}

		public void AdjustOcclusalPlaneHeight(ProstheticPlaneRegistrationDeviceModel model, double height)
		{
			if (model == default) throw new ArgumentNullException("Model is null in ProstheticPlaneRegistrationDeviceService");
			// Only the plane objects move with the height; part poses do not use it.
			model.OcclusalPlane.CurrentHeight = height;

			UpdateProstheticPlaneRegistrationDeviceViewerObjects(model);
		}

		/// <summary>
		/// Parts are reposed before the plane objects; both steps read the same model values and
		/// the same base matrix.
		/// </summary>
		public void UpdateProstheticPlaneRegistrationDeviceViewerObjects(ProstheticPlaneRegistrationDeviceModel model)
		{
			if (model == default) throw new ArgumentNullException("Model is null in ProstheticPlaneRegistrationDeviceService");
			UpdateProstheticPlaneRegistrationDeviceModelPartsViewerObjects(model);
			UpdateProstheticPlaneRegistrationDeviceOcclusalPlaneViewerObjects(model);
		}

		#endregion Interface

		/// <summary>
		/// Called before objects are created again. Each part's tooth part object is removed from
		/// the jaw, and the plane objects are removed from the scene when a scene is given. Throws
		/// ArgumentException when the part list is null or empty.
		/// </summary>
		void RemoveAllViewerObjectsFromViewer(ProstheticPlaneRegistrationDeviceModel model, IScene scene, IJaw jaw)
		{
			if (model == default) throw new ArgumentNullException("Model is null in ProstheticPlaneRegistrationDeviceService");
			if (model.ProstheticPlaneRegistrationDeviceModelParts.IsNullOrEmpty()) throw new ArgumentException("ProstheticPlaneRegistrationDeviceModelParts must not be emtpy in ProstheticPlaneRegistrationDeviceService");

			foreach (ProstheticPlaneRegistrationDeviceModelPart modelPart in model.ProstheticPlaneRegistrationDeviceModelParts)
				jaw.RemovePart(modelPart.ToothPartObject);

			scene?.RemoveObject(model.OcclusalPlane?.ViewerObjectOcclusalPlane);
			scene?.RemoveObject(model.OcclusalPlane?.ViewerObjectPivotPoint);
		}

		/// <summary>
		/// Each rotation is built about its own axis pivot from the stored angle. Parts without a
		/// created object are skipped, such as those whose mesh file was missing.
		/// </summary>
		void UpdateProstheticPlaneRegistrationDeviceModelPartsViewerObjects(ProstheticPlaneRegistrationDeviceModel model)
		{
			if (model == default) throw new ArgumentNullException("Model is null in ProstheticPlaneRegistrationDeviceService");

			// calculate rotation
			Matrix4 rotationCE = Matrix4.Rotation(model.RotationAxisCE.DirectionVector, model.CurrentAngleCEInRad, model.RotationAxisCE.PivotPoint);
			// BP parts are given rotationBP combined with rotationCE, so they follow the CE
			// rotation as well as their own. CE parts receive only rotationCE.
			Matrix4 rotationBP = Matrix4.Rotation(model.RotationAxisBP.DirectionVector, model.CurrentAngleBPInRad, model.RotationAxisBP.PivotPoint);

			// update dynamic CE rotation
			model.ProstheticPlaneRegistrationDeviceModelParts
					.Where(m => m.ModelPartType == ModelPartType.DynamicRotationAxisCE && m.ToothPartObject != default)
					.ForEach(m => m.ToothPartObject.MatrixToWorld = rotationCE * model.MatrixToWorld);

			// update dynamic BP rotation
			model.ProstheticPlaneRegistrationDeviceModelParts
					.Where(m => m.ModelPartType == ModelPartType.DynamicRotationAxisBP && m.ToothPartObject != default)
					.ForEach(m => m.ToothPartObject.MatrixToWorld = rotationBP * rotationCE * model.MatrixToWorld);

			// update static parts
			model.ProstheticPlaneRegistrationDeviceModelParts
					.Where(m => (m.ModelPartType == ModelPartType.None || m.ModelPartType == ModelPartType.BiteFork || m.ModelPartType == ModelPartType.Static) && m.ToothPartObject != default)
					.ForEach(m => m.ToothPartObject.MatrixToWorld = model.MatrixToWorld);
		}

		// this is only teh target pose
		public Matrix4 GetOcclusalPlaneToGlobalCoordinatesMatrix(ProstheticPlaneRegistrationDeviceModel model)
		{
			// The plane is moved to its position and rotated by both angles about the occlusal
			// plane's own pivot rather than about the axis pivots. It is then lifted by the
			// current height and placed by the base matrix.
			return Matrix4.Translation(model.OcclusalPlane.Position)
				* Matrix4.Rotation(model.RotationAxisBP.DirectionVector, model.CurrentAngleBPInRad, model.OcclusalPlane.PivotPoint)
				* Matrix4.Rotation(model.RotationAxisCE.DirectionVector, model.CurrentAngleCEInRad, model.OcclusalPlane.PivotPoint)
				* Matrix4.Translation(model.OcclusalPlane.CurrentHeightAsVec3)
				* model.MatrixToWorld;
		}

		/// <summary>
		/// Each plane object is reposed only if it exists, so this does nothing until the disk and
		/// sphere have been created.
		/// </summary>
		void UpdateProstheticPlaneRegistrationDeviceOcclusalPlaneViewerObjects(ProstheticPlaneRegistrationDeviceModel model)
		{
			if (model.OcclusalPlane?.ViewerObjectOcclusalPlane != default)
				model.OcclusalPlane.ViewerObjectOcclusalPlane.MatrixToWorld = GetOcclusalPlaneToGlobalCoordinatesMatrix(model);

			// The pivot sphere gets the height offset and the pivot translation but no rotation.
			if (model.OcclusalPlane?.ViewerObjectPivotPoint != default)
				model.OcclusalPlane.ViewerObjectPivotPoint.MatrixToWorld =
					Matrix4.Translation(model.OcclusalPlane.CurrentHeightAsVec3) * Matrix4.Translation(model.OcclusalPlane.PivotPoint) * model.MatrixToWorld;
		}

		/// <summary>
		/// Returns without changes if the part has no object, no effect file name, or the resolved
		/// file does not exist. In those cases the object keeps its default material.
		/// </summary>
		void SetRenderMaterial(IJaw jaw, ProstheticPlaneRegistrationDeviceModelPart modelPart)
		{
			if (modelPart?.ToothPartObject == default || modelPart.RenderEffectFile.IsNullOrEmpty()) return;

			string renderEffectFilePath = ProstheticPlaneRegistrationDeviceConfigService.GetRenderEffectFilePath(jaw, modelPart.RenderEffectFile);
			if (!FileService.Exists(FileService.ToFile(renderEffectFilePath))) return;

			// The settings are applied only when loading returns a value.
			RenderEffectSettings.RenderEffectSettings settings = RenderEffectSettings.RenderEffectSettings.Load(renderEffectFilePath);

			if (settings != default)
				RenderEffectSettingsHelper.SetRenderEffectSettings(modelPart.ToothPartObject, settings, true);
		}

		/// <summary>
		/// The group name comes from a translated pattern filled with the model name. The subgroup
		/// name is looked up by the part's own group key.
		/// </summary>
		void AddVisibilityGroup(ProstheticPlaneRegistrationDeviceModelPart modelPart, string modelName)
		{
			if (modelPart?.ToothPartObject == default || modelPart.Filename == default) return;

			string visibilityGroup = string.Format(TranslationProvider["DentalProcessorControls.ProstheticPlaneRegistrationDeviceService.VisibilityGroupName"], modelName);
			string visibilitySubGroup = TranslationProvider["DentalProcessorControls.ProstheticPlaneRegistrationDeviceService.VisibilitySubGroupName." + modelPart.VisibilityGroupName];
			// Only a translation that is exactly "{0}" is filled with the model name; any other
			// text is used as it is.
			if (visibilitySubGroup.Equals("{0}"))
				visibilitySubGroup = string.Format(visibilitySubGroup, modelName);
			modelPart.ToothPartObject.SerializationDisabled = true;
			// The final name joins the group, a backslash, the subgroup and a trailing dollar
			// sign.
			modelPart.ToothPartObject.VisibilityGroupName = visibilityGroup + "\\" + visibilitySubGroup + "$";
			// The short name is the mesh file name without its extension, for example "fork.stl"
			// gives "fork".
			modelPart.ToothPartObject.NameShort = FileService.ToFile(modelPart.Filename).FileNameWithoutExtension;
		}

		/// <summary>
		/// A part whose mesh file is missing triggers a user notification and is skipped, so its
		/// ToothPartObject is not replaced. Later steps skip parts without an object.
		/// </summary>
		void CreateModelPartsViewerObjects(ProstheticPlaneRegistrationDeviceModel model, IScene scene, IJaw jaw)
		{
			if (model == default || model.ProstheticPlaneRegistrationDeviceModelParts.IsNullOrEmpty()) return;

			foreach (ProstheticPlaneRegistrationDeviceModelPart modelPart in model.ProstheticPlaneRegistrationDeviceModelParts)
			{
				string modelFilePath = ProstheticPlaneRegistrationDeviceConfigService.GetMeshFilePath(jaw, modelPart.Filename);
				if (!FileService.Exists(FileService.ToFile(modelFilePath)))
				{
					UIService.SolverenNotificationShow(TranslationProvider["DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDeviceService.LoadingFileFailed.Caption"],
												  TranslationProvider.StringFormat("DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDeviceService.LoadingFileFailed.Description", modelFilePath), PromptImage.Error);
					continue;
				}

				// Parts of type None become plate meshes; every other type becomes a part mesh.
				ToothPartType toothPartType = modelPart.ModelPartType == ModelPartType.None ? ToothPartType.ProstheticPlaneRegistrationDevicePlateMesh : ToothPartType.ProstheticPlaneRegistrationDevicePartMesh;
				modelPart.ToothPartObject = ToothPartFactoryService.CreateToothPart(toothPartType, scene, modelFilePath);
				modelPart.ToothPartObject.IsAddedToViewer = true;
				modelPart.ToothPartObject.MatrixToWorld = model.MatrixToWorld;
				// Objects start hidden and stay at the base transformation until the update and
				// InitVisibility run.
				modelPart.ToothPartObject.Visible = false;
				SetRenderMaterial(jaw, modelPart);
				AddVisibilityGroup(modelPart, model.Name);
			}
		}
		/// <summary>
		/// Both objects are stored on model.OcclusalPlane, which is where the update and removal
		/// methods look for them. They start hidden and are excluded from serialization.
		/// </summary>
		void CreateOcclusalPlaneViewerObjects(ProstheticPlaneRegistrationDeviceModel model, Viewer viewer)
		{
			// Unlike the parts, the group pattern is not filled with the model name here; the
			// fixed subgroup is appended instead.
			string visibilityGroup = TranslationProvider["DentalProcessorControls.ProstheticPlaneRegistrationDeviceService.VisibilityGroupName"] + "\\Occlusal Plane$";

			ViewerObject occlusalPlaneMesh = MeshFactoryDotNet.CreateDisk(viewer, 50, 100, 1);
			occlusalPlaneMesh.RenderMaterial = new RenderMaterial { ColorAmbient = System.Drawing.Color.Gray, ColorDiffuse = System.Drawing.Color.Gray, ColorEmissive = System.Drawing.Color.Gray, ColorSpecular = System.Drawing.Color.Gray, ColorShininess = 0.6 };
			occlusalPlaneMesh.SerializationDisabled = true;
			occlusalPlaneMesh.Visible = false;
			occlusalPlaneMesh.VisibilityGroupName = visibilityGroup;
			occlusalPlaneMesh.NameShort = "Occlusal Plane";
			model.OcclusalPlane.ViewerObjectOcclusalPlane = occlusalPlaneMesh;

			ViewerObject occlusalPlanePivotPointMesh = MeshFactoryDotNet.CreateSphere(viewer, 1, 10);
			occlusalPlanePivotPointMesh.RenderMaterial = new RenderMaterial { ColorAmbient = System.Drawing.Color.DarkGray, ColorDiffuse = System.Drawing.Color.DarkGray, ColorEmissive = System.Drawing.Color.DarkGray, ColorSpecular = System.Drawing.Color.DarkGray, ColorShininess = 0.6 };
			occlusalPlanePivotPointMesh.SerializationDisabled = true;
			occlusalPlanePivotPointMesh.Visible = false;
			occlusalPlanePivotPointMesh.VisibilityGroupName = visibilityGroup;
			occlusalPlanePivotPointMesh.NameShort = "Occlusal Plane Pivot Point";
			model.OcclusalPlane.ViewerObjectPivotPoint = occlusalPlanePivotPointMesh;
		}

		/// <summary>
		/// Copies each part's visibility flag, set by InitProstheticPlaneRegistrationDeviceMode,
		/// onto its created object, undoing the hidden state set at creation. Parts without an
		/// object are skipped.
		/// </summary>
		void InitVisibility(ProstheticPlaneRegistrationDeviceModel model)
		{
			if (model == default || model.ProstheticPlaneRegistrationDeviceModelParts.IsNullOrEmpty()) return;

			foreach (ProstheticPlaneRegistrationDeviceModelPart modelPart in model.ProstheticPlaneRegistrationDeviceModelParts)
				if (modelPart.ToothPartObject != default)
					modelPart.ToothPartObject.Visible = modelPart.Visible;
		}
	}
}
