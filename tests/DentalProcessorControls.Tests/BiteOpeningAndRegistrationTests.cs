/*
 * Tests several services and models. Bite opening moves and rotates jaw parts. Registration device
 * models round-trip through XML and deep-copy. Device and tracer models load from a library
 * folder. Metadata is saved and loaded on tooth parts. Further tests cover the average occlusal
 * plane height, jaw connectors, abutment flag conversions, ending manual tracer registration,
 * initial tracer registration, occlusal plane viewer objects, and assigning gingiva to the teeth
 * it touches. The library tests point the static ApplicationSettings.LibDir at a new temp folder
 * each time, so they share that global setting.
 */
using DentalBaseDotNet;
using DentalData;
using DentalProcessorControls.BiteOpening.Models;
using DentalProcessorControls.BiteOpening.Services;

namespace DentalProcessorControls.Tests
{
    public class BiteOpeningTests
    {
        /// <summary>
        /// World position of the part's local origin.
        /// </summary>
        static Vec3 Origin(ToothPart p) => p.MatrixToWorld * new Vec3(0, 0, 0);

        [Fact]
        public void BiteOpeningTranslationMovesUpperAndLowerJawOppositeByTheChange()
        {
            var service = new BiteOpeningService();
            var upper = new ToothPart();
            var lower = new ToothPart();
            var normal = new Vec3(0, 0, 1);

            // Returns the requested opening of 5, but the part moves only by the change from the
            // previous value: 5 - 2 = 3. The upper jaw moves along the normal.
            Assert.Equal(5, service.OpenBiteWithTranslation(new List<ToothPart> { upper }, normal, 5, 2, true));
            // The lower jaw moves the opposite way by the same change, to z = -3.
            Assert.Equal(5, service.OpenBiteWithTranslation(new List<ToothPart> { lower }, normal, 5, 2, false));

            Assert.Equal(3, Origin(upper).Z, 9);
            Assert.Equal(-3, Origin(lower).Z, 9);
        }

        [Fact]
        public void BiteOpeningRotationTurnsAroundTheAxisShiftedByTheTranslation()
        {
            var service = new BiteOpeningService();
            var part = new ToothPart();
            // Axis located at (0, 0, 1) with direction x.
            var axis = new RotationAxisModel(new Vec3(0, 0, 1), new Vec3(1, 0, 0));

            // pivot (0,0,1) - (0,0,1)*1 = origin, so the part's origin stays put; 90° about X turns Y into Z
            Assert.Equal(90, service.OpenBiteWithRotation(new List<ToothPart> { part }, new Vec3(0, 0, 1), axis, 90, 0, 1, true));
            // Length 0 means the origin did not move.
            Assert.Equal(0, Origin(part).Length, 9);
            var y = part.MatrixToWorld * new Vec3(0, 1, 0);
            Assert.Equal(1, y.Z, 9);
        }

        [Fact]
        public void BiteOpeningRejectsInvalidValuesButIgnoresEmptyParts()
        {
            var service = new BiteOpeningService();
            var parts = new List<ToothPart> { new ToothPart() };
            // NaN as the opening value is refused with an ArgumentException.
            Assert.Throws<ArgumentException>(() => service.OpenBiteWithTranslation(parts, new Vec3(0, 0, 1), double.NaN, 0, true));
            // A null axis is refused when there are parts to rotate.
            Assert.Throws<ArgumentNullException>(() => service.OpenBiteWithRotation(parts, new Vec3(0, 0, 1), null, 1, 0, 0, true));
            // With no parts, the null axis causes no error and the requested value 4 comes back
            // unchanged.
            Assert.Equal(4, service.OpenBiteWithRotation(new List<ToothPart>(), new Vec3(0, 0, 1), null, 4, 0, 0, true));
        }

        [Fact]
        public void RotationAxisCloneTransformedMovesLocationButNotDirection()
        {
            var axis = new RotationAxisModel(new Vec3(1, 0, 0), new Vec3(0, 1, 0));
            // A translation by 5 in z moves the location (1, 0, 0) to (1, 0, 5). A direction
            // ignores translation, so (0, 1, 0) stays the same.
            var clone = axis.CloneTransformed(Matrix4.Translation(new Vec3(0, 0, 5)));
            Assert.Equal(new Vec3(1, 0, 5), clone.Location);
            Assert.Equal(new Vec3(0, 1, 0), clone.Direction);
        }
    }
}

namespace DentalProcessorControls.Tests
{
    using DentalProcessorControls.ProstheticPlaneRegistrationDevice;
    using DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice;

    /// <summary>
    /// Covers XML serialization and copying of the registration device model.
    /// </summary>
    public class RegistrationDeviceModelTests
    {
        /// <summary>
        /// Every section gets its own distinct values, so a read-back cannot match the wrong field
        /// by chance. Both axes start with min below max: -10..10 for BP and -5..5 for CE.
        /// </summary>
        static ProstheticPlaneRegistrationDeviceModel Device() => new()
        {
            Name = "fork",
            MatrixToWorld = Matrix4.Translation(new Vec3(1, 2, 3)),
            CurrentAngleBPInDeg = 4,
            CurrentAngleCEInDeg = 5,
            RotationAxisBP = new() { DirectionVector = new Vec3(1, 0, 0), PivotPoint = new Vec3(0, 0, 0), AngleMinValue = -10, AngleMaxValue = 10 },
            RotationAxisCE = new() { DirectionVector = new Vec3(0, 1, 0), PivotPoint = new Vec3(0, 0, 1), AngleMinValue = -5, AngleMaxValue = 5 },
            OcclusalPlane = new() { Normal = new Vec3(0, 0, 1), PivotPoint = new Vec3(0, 0, 2), Position = new Vec3(0, 0, 3), CurrentHeight = 7 },
            ProstheticPlaneRegistrationDeviceModelParts = new()
        };

        [Fact]
        public void DeviceModelRoundTripsThroughXml()
        {
            var xml = Device().SerializeObjectToXml();
            // Deserialization reads from a stream, so the XML text is wrapped as UTF-8 bytes in a
            // memory stream.
            var back = ProstheticPlaneRegistrationDeviceModel.DeserializeObjectFromXml(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)));
            Assert.Equal("fork", back.Name);
            Assert.Equal(5, back.CurrentAngleCEInDeg);
            Assert.Equal(new Vec3(0, 1, 0), back.RotationAxisCE.DirectionVector);
            Assert.Equal(7, back.OcclusalPlane.CurrentHeight);
            // The matrix survives the round trip: the origin still maps to its translation (1, 2,
            // 3).
            Assert.Equal(new Vec3(1, 2, 3), back.MatrixToWorld * new Vec3(0, 0, 0));
        }

        [Fact]
        public void CopyGivesOwnPlaneAndAxesAndRejectsReversedLimits()
        {
            var device = Device();
            // The copy gets its own occlusal plane and rotation axes, so changing them leaves the
            // original's 7 and 10 intact. The parts list, however, is the same instance.
            var copy = DefineOcclusalPlaneToolCopyService.DefaultInstance.CopyModel(device);
            copy.OcclusalPlane.CurrentHeight = 1;
            copy.RotationAxisBP.AngleMaxValue = 20;
            Assert.Equal(7, device.OcclusalPlane.CurrentHeight);
            Assert.Equal(10, device.RotationAxisBP.AngleMaxValue);
            Assert.Same(device.ProstheticPlaneRegistrationDeviceModelParts, copy.ProstheticPlaneRegistrationDeviceModelParts);

            // A CE minimum of 6 above its maximum of 5 makes copying throw.
            device.RotationAxisCE.AngleMinValue = 6;
            Assert.Throws<ArgumentException>(() => DefineOcclusalPlaneToolCopyService.DefaultInstance.CopyModel(device));
        }
    }
}

namespace DentalProcessorControls.Tests
{
    using System.IO;
    using DentalConfig.Services.UI;
    using DentalProcessorControls.GothicArchTracer.Models;
    using DentalProcessorControls.GothicArchTracer.Services;
    using DentalProcessorControls.ProstheticPlaneRegistrationDevice;
    using DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;
    using Mode = DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services.IProstheticPlaneRegistrationDeviceService.ProstheticPlaneRegistrationDeviceMode;

    // Both tests read their model files from the library folder of the application settings.
    public class DeviceAndTracerLibraryTests
    {
        class Messages : IUIMessagingService
        {
            public List<PromptImage> Shown { get; } = new();
            public PromptOption ShowMessageBox(string message, string title = null, PromptOption option = PromptOption.OK, PromptImage image = PromptImage.Information) => option;
            public int MultiMessageBoxShow(string title, string message, List<DentalConfig.MultiMessageBoxItemData> items) => -1;
            public int MultiMessageBoxShow(string caption, string description, PromptImage image, IEnumerable<DentalConfig.MultiMessageBoxItemData> multiMessageBoxElements, bool stretchButtons = true) => -1;
            public void SolverenNotificationShow(string title, string message, PromptImage image, bool autoClose) => Shown.Add(image);
            public void TraceAssert(string message) { }
        }

        /// <summary>
        /// Creates a unique temp library root and, below it, a folder made of root followed by the
        /// id split at underscores. For example, prostheticplaneregister with maker_device gives
        /// prostheticplaneregister/maker/device. It points ApplicationSettings.LibDir at the root
        /// and returns the inner folder.
        /// </summary>
        static string LibFolder(string root, string id)
        {
            var lib = Path.Combine(Path.GetTempPath(), "library-" + Guid.NewGuid());
            var folder = Path.Combine(new[] { lib, root }.Concat(id.Split('_')).ToArray());
            Directory.CreateDirectory(folder);
            DentalData.Config.ApplicationSettings.LibDir = lib;
            return folder;
        }

        /// <summary>
        /// Jaw with tooth 11, whose device or tracer id is set by the callback.
        /// </summary>
        static Jaw JawWith(Action<Tooth> setId)
        {
            var tooth = new Tooth(11);
            setId(tooth);
            return new Jaw { Teeth = new List<Tooth> { tooth } };
        }

        [Fact]
        public void DeviceLoadKeepsThePartsOfTheModeAndHidesThemForRegistration()
        {
            var folder = LibFolder("prostheticplaneregister", "maker_device");
            var device = new ProstheticPlaneRegistrationDeviceModel
            {
                Name = "device",
                OcclusalPlane = new() { Normal = new Vec3(0, 0, 1), PivotPoint = new Vec3(1, 1, 1), Position = new Vec3(10, 5, 3), BiteForkZValue = -2 },
                ProstheticPlaneRegistrationDeviceModelParts = new()
                {
                    new() { ModelPartType = ModelPartType.ProstheticPlaneRegister, Visible = true },
                    new() { ModelPartType = ModelPartType.BiteFork, Visible = true },
                    new() { ModelPartType = ModelPartType.Static, Visible = true },
                }
            };
            // model.xml is placed in the folder built from the id that the tooth carries below.
            File.WriteAllText(Path.Combine(folder, "model.xml"), device.SerializeObjectToXml());
            var jaw = JawWith(t => t.OcclusalPlaneRegistrationDeviceID = "maker_device");
            var service = new ProstheticPlaneRegistrationDeviceService();

            // Registration mode keeps the register and static parts, drops the bite fork, and
            // hides every part it keeps.
            var register = service.LoadModel(jaw, Mode.ProstheticPlaneRegisterRegistration);
            Assert.Equal(new[] { ModelPartType.ProstheticPlaneRegister, ModelPartType.Static },
                register.ProstheticPlaneRegistrationDeviceModelParts.Select(p => p.ModelPartType));
            Assert.All(register.ProstheticPlaneRegistrationDeviceModelParts, p => Assert.False(p.Visible));

            // Bite fork mode keeps the fork and static parts and hides only the fork. The plane
            // position takes BiteForkZValue -2 as its z, while x 10 and y 5 stay.
            var fork = service.LoadModel(jaw, Mode.BiteForkOcclusalPlaneCorrection);
            Assert.Equal(new[] { ModelPartType.BiteFork, ModelPartType.Static },
                fork.ProstheticPlaneRegistrationDeviceModelParts.Select(p => p.ModelPartType));
            Assert.Equal(new[] { false, true }, fork.ProstheticPlaneRegistrationDeviceModelParts.Select(p => p.Visible));
            Assert.Equal(new Vec3(10, 5, -2), fork.OcclusalPlane.Position);
        }

        [Fact]
        public void DeviceViewModelLoadsItsModelIntoTheJawAndTurnsTheCEPartsWithTheAngle()
        {
            var folder = LibFolder("prostheticplaneregister", "maker_debug");
            // The mesh files only need to exist in the library folder, so they are written empty.
            foreach (var mesh in new[] { "fork.stl", "ce.stl" })
                File.WriteAllText(Path.Combine(folder, mesh), "");
            var device = new ProstheticPlaneRegistrationDeviceModel
            {
                Name = "device",
                MatrixToWorld = Matrix4.Identity,
                RotationAxisCE = new() { DirectionVector = new Vec3(1, 0, 0), PivotPoint = new Vec3(0, 0, 0) },
                RotationAxisBP = new() { DirectionVector = new Vec3(0, 1, 0), PivotPoint = new Vec3(0, 0, 0) },
                OcclusalPlane = new() { Normal = new Vec3(0, 0, 1) },
                ProstheticPlaneRegistrationDeviceModelParts = new()
                {
                    new() { ModelPartType = ModelPartType.BiteFork, Visible = true, Filename = "fork.stl" },
                    new() { ModelPartType = ModelPartType.DynamicRotationAxisCE, Visible = true, Filename = "ce.stl" },
                }
            };
            File.WriteAllText(Path.Combine(folder, "model.xml"), device.SerializeObjectToXml());
            // The view model gets a new scene and a jaw whose tooth names the maker_debug folder.
            var viewModel = new ProstheticPlaneRegistrationDeviceViewModel(new Scene(), JawWith(t => t.OcclusalPlaneRegistrationDeviceID = "maker_debug"));

            // Load(null) reads model.xml and attaches a tooth part object to each model part.
            viewModel.Load(null);
            var parts = ((ProstheticPlaneRegistrationDeviceModel)viewModel.Model).ProstheticPlaneRegistrationDeviceModelParts;
            // The bite fork part object ends up hidden and the CE part visible. The CE object is
            // named after its file without the extension.
            Assert.Equal(new[] { false, true }, parts.Select(p => p.ToothPartObject.Visible));
            Assert.Equal("ce", parts[1].ToothPartObject.NameShort);

            // An AngleCE of 90 turns the CE part about the x axis through the origin, carrying y
            // onto z. The bite fork keeps its matrix, so y stays y.
            viewModel.AngleCE = 90;
            Assert.Equal(1, (parts[1].ToothPartObject.MatrixToWorld * new Vec3(0, 1, 0)).Z, 9);
            Assert.Equal(new Vec3(0, 1, 0), parts[0].ToothPartObject.MatrixToWorld * new Vec3(0, 1, 0));
        }

        [Fact]
        public void TracerModelLoadThrowsForMissingFileAndReportsUnreadableOne()
        {
            var folder = LibFolder("gothicarchtracer", "maker_tracer");
            var jaw = JawWith(t => t.GothicArchTracerID = "maker_tracer");
            var messages = new Messages();
            // Only the UI service is passed, as a named argument.
            var service = new GothicArchTracerModelLoadingService(uIService: messages);
            // With no model.xml in the folder, loading throws an ArgumentException.
            Assert.Throws<ArgumentException>(() => service.LoadModel(jaw));

            // A file that exists but is not a tracer model makes LoadModel return null. It also
            // shows exactly one warning notification and records a handled error whose message
            // names the file path.
            File.WriteAllText(Path.Combine(folder, "model.xml"), "<not-a-model/>");
            Assert.Null(service.LoadModel(jaw));
            Assert.Equal(PromptImage.Warning, Assert.Single(messages.Shown));
            Assert.Contains(DentalConfig.ErrorReportingService.Handled, e => e.Message.Contains(Path.Combine(folder, "model.xml")));
        }

        [Fact]
        public void TracerPartOfANotAllowedTypeIsReportedAndNotAddedToTheJaw()
        {
            var folder = LibFolder("gothicarchtracer", "maker_parts");
            foreach (var mesh in new[] { "tracer.stl", "crown.stl" })
                File.WriteAllText(Path.Combine(folder, mesh), "");
            var jaw = JawWith(t => t.GothicArchTracerID = "maker_parts");
            var model = new GothicArchTracerModel
            {
                GothicArchTracerModelParts = new()
                {
                    new() { Filename = "tracer.stl", ToothPartTypeInXml = nameof(ToothPartType.ProstheticGothicArchTracerParts), UpperElseLowerJawInXML = "true" },
                    new() { Filename = "crown.stl", ToothPartTypeInXml = nameof(ToothPartType.Crown), UpperElseLowerJawInXML = "true" },
                }
            };
            var messages = new Messages();

            // The crown part's type is not allowed for tracer parts. It produces one warning, and
            // only the tracer part is added to the jaw.
            new GothicArchTracerVisualizationService(uIService: messages).AddModelToViewer(model, new Scene(), jaw);

            Assert.Equal(PromptImage.Warning, Assert.Single(messages.Shown));
            Assert.Equal(ToothPartType.ProstheticGothicArchTracerParts, Assert.Single(jaw.AllParts).PartType);
        }

        [Fact]
        public void TracerMetaDataRoundTripsAndKeepsAnUnsetLimitUnset()
        {
            var service = new GothicArchTracerMetaDataService();
            var part = new ToothPart();
            // The relative translation limit is never set, so its read-back can be checked as null
            // after the round trip.
            service.SaveToMetaData(new GothicArchTracerModel
            {
                OcclusalRimHeightOffset = 1.5,
                MaximalHorizontalOffset = 2,
                GothicArchTracerAbsoluteRotationAngleLimit = 10,
                InitialOcclusalRimMidline = new List<Vec3> { new Vec3(1, 0, 0) },
                ModelFilePath = "model.xml",
                RotationCenter = new Vec3(0, 0, 4)
            }, part);

            Assert.Equal(1.5, service.GetOcclusalRimHeightOffset(part));
            Assert.Equal(10, service.GetGothicArchTracerAbsoluteRotationAngleLimit(part));
            Assert.Null(service.GetGothicArchTracerRelativeTranslationLimit(part));
            // The midline comes back as the single point that was saved.
            Assert.Equal(new[] { new Vec3(1, 0, 0) }, service.GetInitialOcclusalRimMidline(part, true));
            Assert.Equal(new Vec3(0, 0, 4), service.GetRotationCenter(part));
            // A null model is refused with an ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => service.SaveToMetaData(null, part));
        }
    }
}

namespace DentalProcessorControls.Tests
{
    using DentalData.Services;
    using DentalProcessorControls.BiteOpening.Services;

    public class BiteOpeningMetaDataTests
    {
        /// <summary>
        /// Builds bite opening metadata from a selection mode and the lower and upper translation
        /// values. The last vector, (0, 2, 0), is the rotation axis point, and the placement backup
        /// carries the articulator folder name "arti".
        /// </summary>
        static BiteOpeningMetaData Data(JawSelectionMode mode, double lower, double upper) => new(mode, lower, upper, 1, 1,
            new DenturePlacementCoordinatesMetaData(new Vec3(0, 0, 1), new Vec3(0, 0, 1), new Vec3(1, 0, 0), "arti"),
            new Vec3(1, 0, 0), new Vec3(0, 2, 0));

        [Fact]
        public void MetaDataRoundTripsThroughTheDefaultInstance()
        {
            var part = new ToothPart();
            BiteOpeningMetaDataService.DefaultInstance.SaveData(part, Data(JawSelectionMode.Lower, 3, 0));

            var back = BiteOpeningMetaDataService.DefaultInstance.LoadData(part);
            Assert.Equal(JawSelectionMode.Lower, back.SelectionMode);
            Assert.Equal(3, back.CurrentTranslationValueLower);
            Assert.Equal(new Vec3(0, 2, 0), back.RotationAxisPoint);
            Assert.Equal("arti", back.DenturePlacementBackup.ArticulatorFolderName);
            // A part that holds no saved data gives null rather than an exception.
            Assert.Null(BiteOpeningMetaDataService.DefaultInstance.LoadData(new ToothPart()));
        }

        [Fact]
        public void MetaDataRefusesNoJawAndContradictingBothJawValues()
        {
            var part = new ToothPart();
            // Selection mode None is refused.
            Assert.Throws<ArgumentException>(() => BiteOpeningMetaDataService.DefaultInstance.SaveData(part, Data(JawSelectionMode.None, 3, 3)));
            // Both jaws with differing values 3 and 2 are refused.
            Assert.Throws<ArgumentException>(() => BiteOpeningMetaDataService.DefaultInstance.SaveData(part, Data(JawSelectionMode.Both, 3, 2)));
            // The refused saves leave nothing on the part to load.
            Assert.Null(BiteOpeningMetaDataService.DefaultInstance.LoadData(part));
        }
    }
}

namespace DentalProcessorControls.Tests
{
    using DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;

    public class AverageHeightTests
    {
        static readonly DefineOcclusalPlaneToolAverageHeightService Service = DefineOcclusalPlaneToolAverageHeightService.DefaultInstance;
        /// <summary>
        /// The plane z = 0.
        /// </summary>
        static readonly CPlane Plane = new(new Vec3(0, 0, 1), new Vec3(0, 0, 0));

        [Fact]
        public void AverageHeightIsHalfTheUpperMinusTheLowerDistance()
        {
            // Upper point 3 above the plane, lower point 1 below it: (3 - 1) / 2 = 1.
            Assert.Equal(1, Service.ComputeAverageHeightDelta(Plane, new Vec3(0, 0, 3), new Vec3(0, 0, -1)), 9);
            // an upper point below the plane is measured the other way round
            Assert.Equal(0.5, Service.ComputeAverageHeightDelta(Plane, new Vec3(5, 0, -2), new Vec3(0, 0, -1)), 9);
            // A NaN point or a NaN plane throws an ArgumentException.
            Assert.Throws<ArgumentException>(() => Service.ComputeAverageHeightDelta(Plane, Vec3.NaN, new Vec3(0, 0, -1)));
            Assert.Throws<ArgumentException>(() => Service.ComputeAverageHeightDelta(CPlane.NaN, new Vec3(0, 0, 3), new Vec3(0, 0, -1)));
        }

        [Fact]
        public void PositionMetaDataIsSavedLoadedAndRemoved()
        {
            var part = new ToothPart();
            // Before anything is saved, the position reads back as a NaN or infinite vector rather
            // than throwing.
            Assert.True(Service.LoadPositionFromMetaData(part).isNaN_Or_Infinity);
            // A NaN position is refused, so a NaN read-back always means that no position is
            // stored.
            Assert.Throws<ArgumentException>(() => Service.SavePositionToMetaData(part, Vec3.NaN));

            Service.SavePositionToMetaData(part, new Vec3(1, 2, 3));
            Assert.Equal(new Vec3(1, 2, 3), Service.LoadPositionFromMetaData(part));
            Service.RemovePositionFromMetadata(part);
            Assert.True(Service.LoadPositionFromMetaData(part).isNaN_Or_Infinity);
        }

        [Fact]
        public void JawConnectorsPairEachToothWithItsNeighbourAcrossTheMidline()
        {
            // The upper connectors run over the teeth 18..11 and 21..28: 16 teeth give 15
            // neighbour pairs. They start with (18, 17) and cross the midline as (11, 21).
            var upper = ToothSelectionControlExtensionMethods.ToothSelectionControlExtensions.AllConnectorsInJaw(true);
            var lower = ToothSelectionControlExtensionMethods.ToothSelectionControlExtensions.AllConnectorsInJaw(false);

            Assert.Equal(15, upper.Count);
            Assert.Equal(Tuple.Create(18, 17), upper[0]);
            Assert.Contains(Tuple.Create(11, 21), upper);
            Assert.Equal(15, lower.Count);
            Assert.Contains(Tuple.Create(31, 41), lower);
            // Lower pairs use only numbers above 28, which are the 3x and 4x teeth.
            Assert.DoesNotContain(lower, c => c.Item1 <= 28 || c.Item2 <= 28);
        }

        [Fact]
        public void AbutmentFlagParametersReadNaNAsUnsetAndOnlyPositiveAsTrue()
        {
            // NaN and 0 both read as false. Only a positive value reads as true.
            Assert.False(Abutment.AbutmentUtils.ParamValueToBool(double.NaN));
            Assert.False(Abutment.AbutmentUtils.ParamValueToBool(0));
            Assert.True(Abutment.AbutmentUtils.ParamValueToBool(0.5));
            // The nullable form keeps NaN and null as unset, and a negative value reads as false.
            Assert.Null(Abutment.AbutmentUtils.ParamValueToNullableBool(double.NaN));
            Assert.Null(Abutment.AbutmentUtils.ParamValueToNullableBool(null));
            Assert.False(Abutment.AbutmentUtils.ParamValueToNullableBool(-1));
            // Converting back maps unset to NaN, true to 1 and false to 0.
            Assert.True(double.IsNaN(Abutment.AbutmentUtils.NullableBoolParamToDouble(null)));
            Assert.Equal(1, Abutment.AbutmentUtils.NullableBoolParamToDouble(true));
            Assert.Equal(0, Abutment.AbutmentUtils.NullableBoolParamToDouble(false));
        }

        [Fact]
        public void GothicArchTracerManualRegistrationDisableUndoesTheFreeformOfTheParts()
        {
            var service = new GothicArchTracer.Services.GothicArchTracerManualRegistrationService();
            // Scene and part start with freeform enabled and a group id set, so each assertion
            // below shows a change made by disabling.
            var scene = new Scene { FreeformButtons = ViewerMouseButtons.Left };
            var part = new ToothPart { FreeformingAllowed = true, FreeformMovementGroupId = 349 };
            var model = new GothicArchTracer.Models.GothicArchTracerManualRegistrationModel(null, scene, new List<ToothPart> { part });

            service.DisableManualRegistrationMode(model);

            Assert.False(part.FreeformingAllowed);
            Assert.Equal(0, part.FreeformMovementGroupId);
            Assert.Equal(ViewerMouseButtons.None, scene.FreeformButtons);
            // Disabling also resets the scene's freeform settings to plain moving without group
            // ids.
            Assert.Equal(FreeformType.JustMove, scene.FreeformSettings.type);
            Assert.False(scene.FreeformSettings.UseFreeformMovementGroupIds);
        }
    }
}

namespace DentalProcessorControls.Tests
{
    using DentalProcessorControls.GothicArchTracer.Models;
    using DentalProcessorControls.GothicArchTracer.Services;

    public class GothicArchTracerRegistrationTests
    {
        [Fact]
        public void InitialRegistrationMovesTheUserPicksOntoTheTemplatePoints()
        {
            // Turns off the static default for approximating the additional reference point. The
            // setting is global and is not restored afterwards.
            DentalData.Config.ApplicationSettings.GothicArchTracerRegistrationApproximateAdditionalReferencePointByDefault = false;
            var scene = new Scene();
            var shift = new Vec3(2, 3, 5);
            var points = new GothicArchTracerRegistrationModel { Left = new Vec3(-1, 0, 0), Right = new Vec3(1, 0, 0), Additional = new Vec3(0, 1, 0) };
            var tracer = new GothicArchTracerModel { RegistrationPoints = points };
            var service = new IVGothicArchTracerRegistrationService();
            // With nothing picked yet, the left point is requested first.
            Assert.Equal(GothicArchTracer.ViewModels.GothicArchTracerRegistrationSelectionMode.Left, service.GetNextCorrespondenceToSet(tracer));

            // Every pick is its template point shifted by the same (2, 3, 5), so a single
            // translation maps all three picks onto the template.
            points.LeftUserSelected = new PointSelection(scene, points.Left + shift);
            points.RightUserSelected = new PointSelection(scene, points.Right + shift);
            // With left and right picked, the middle point comes next.
            Assert.Equal(GothicArchTracer.ViewModels.GothicArchTracerRegistrationSelectionMode.Middle, service.GetNextCorrespondenceToSet(tracer));
            points.AdditionalUserSelected = new PointSelection(scene, points.Additional + shift);

            // Registration moves the picked points. Afterwards each lies within 1e-9 of its
            // template point.
            service.PerformInitialRegistration(new GothicArchTracerAutoRegistrationModel(new DentalProcessors.GothicArchTracerRegistrationProcessor(), tracer));

            Assert.True(points.LeftUserSelected.Position.distanceTo(points.Left) < 1e-9);
            Assert.True(points.RightUserSelected.Position.distanceTo(points.Right) < 1e-9);
            Assert.True(points.AdditionalUserSelected.Position.distanceTo(points.Additional) < 1e-9);
        }
    }
}

namespace DentalProcessorControls.Tests
{
    using DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice;

    public class OcclusalPlaneVisualizationTests
    {
        [Fact]
        public void OcclusalPlaneObjectsAreHiddenAndRemovedByNameOnly()
        {
            var service = DefineOcclusalPlaneToolVisualizeOcclusalPlaneService.DefaultInstance;
            var viewer = new Viewer();
            var jaw = new ViewerObject(viewer) { NameShort = "jaw" };
            var unnamed = new ViewerObject(viewer);
            // Two objects carry the occlusal plane names and two do not: one named "jaw" and one
            // with no name at all.
            viewer.ViewerObjects.AddRange(new[] { jaw, unnamed,
                new ViewerObject(viewer) { NameShort = "ProstheticPlaneRegistrationDeviceModel-OcclusalPlane" },
                new ViewerObject(viewer) { NameShort = "ProstheticPlaneRegistrationDeviceModel-OcclusalPlaneBorder" } });

            // Only the two plane objects are hidden. The others keep their default visibility of
            // true.
            service.HideOcclusalPlaneViewerObject(viewer);
            Assert.Equal(new[] { true, true, false, false }, viewer.ViewerObjects.Select(o => o.Visible));

            // Removal drops the plane objects and leaves the others in their original order.
            service.RemoveOcclusalPlaneViewerObjectFromViewer(viewer);
            Assert.Equal(new[] { jaw, unnamed }, viewer.ViewerObjects);
        }
    }
}

namespace DentalProcessorControls.Tests
{
    using DentalProcessorControls.MidasProcessorControl.Services;

    public class SanitizationTests
    {
        /// <summary>
        /// Upper-jaw part of the given type, with an oriented bounding box centred at the given
        /// point and axes along x, y and z.
        /// </summary>
        static ToothPart Part(ToothPartType type, Vec3 center) => new(type)
        {
            IsUpper = true,
            BoundingBox = new OBox3(center, new Vec3(1, 0, 0), new Vec3(0, 1, 0), new Vec3(0, 0, 1)),
        };

        [Fact]
        public void SegmentedGingivaIsAddedToTheTeethWhosePartsItTouches()
        {
            var gingiva = Part(ToothPartType.Gingiva, new Vec3(0, 0, 0));
            var segmented = new Tooth(11);
            segmented.AddPart(Part(ToothPartType.Tooth, new Vec3(0, 0, 0)));
            segmented.AddPart(gingiva);
            var near = new Tooth(12);
            // Centre at x = 2.1, close to the gingiva box at the origin. The far part sits at x =
            // 5, and the test expects the gingiva only on the near tooth.
            var nearPart = Part(ToothPartType.Tooth, new Vec3(2.1, 0, 0));
            near.AddPart(nearPart);
            var far = new Tooth(13);
            var farPart = Part(ToothPartType.Tooth, new Vec3(5, 0, 0));
            far.AddPart(farPart);
            var jaw = new Jaw { Teeth = new List<Tooth> { segmented, near, far } };

            // Only the near and far parts are passed as candidates. The gingiva comes from the
            // segmented tooth 11.
            new SanitizationService().EnsureThatAllSegmentedAndOrthoGingivaPartsAreAssignedToAllToothInTheJaw(jaw, new[] { nearPart, farPart });

            Assert.True(near.IsPart(gingiva));
            Assert.False(far.IsPart(gingiva));
        }
    }
}
