// Stand-in for the CAD host's DentalNesting.Reconstruction: one restoration placed in a nesting.
using System.Collections.Generic;
using DentalBaseDotNet;

namespace DentalNesting
{
    public class Reconstruction : ViewerObject
    {
        public Nesting Nesting { get; set; }

        public DentalData.Scene Scene { get; set; }


        public string FileNamesForDisplayInReports { get; set; }

        public string MergedAttachmentsGlobalAdditionalText { get; set; }

        public List<string> SaveFileNamesInProjectDir { get; set; } = new List<string>();

        public List<Part> PartsInGlobalCS { get; set; } = new List<Part>();

        public List<string> SaveFileNames { get; set; } = new List<string>();

        // One part of a reconstruction with its tooth and save file.
        public class Part
        {
            public Vec3 centerOfGravity;

            public Vec3 centerOfBottom;

            public int ToothNumber;

            public string saveFileName;

            public string NestingQueueFileName;

            public Vec3 axisInsertion;

            public Vec3 axisInsertionForBridge;

            public Vec3 axisSecondary;

            public SurfaceType surfaceType;

            public DentalData.ReconstructionType recoType;

            public string recoTypeString;

            public DentalData.ToothPartType ToothPartType;

            public int ElementIndexInBridge;
        }

        public double MaterialEmptySpace { get; private set; } = double.NaN;

        public double MaterialEmptySpaceBottom { get; private set; }

        // The distance the block keeps around the reconstruction, and at its bottom.
        public void SetMaterialEmptySpace(double distance, double bottomDistance)
        {
            MaterialEmptySpace = distance;
            MaterialEmptySpaceBottom = bottomDistance;
        }

        public bool IsAddedToNesting { get; set; }

        public bool AllowSupportToPreparationArea { get; set; }

        public double BlockMinmumDistance { get; set; }

        public bool CreateSupportsRequired { get; set; }

        public bool HasExternalNestingInformation { get; set; }

        public bool IsConnectable { get; set; }

        public bool IsInCNCFile { get; set; }

        public bool IsPartOfLastWrittenNestingFile { get; set; }

        public bool IsPositionFixed { get; set; }

        public bool IsPreformBlankDenturePart { get; set; }

        public string MaterialType { get; set; }

        public double Height { get; set; } = double.NaN;

        public string NestingConstructionGUID { get; set; }

        public bool NestingDataImportIsFromWelnodor { get; set; }

        public string NestingDataImportType { get; set; }

        public Matrix4 NestingMatrix { get; set; }

        public string NestingQueueFileNameFromMeshData { get; set; }

        public int _UpdateMetaDataBeforeWriting_CurrentReconstructionIDInWrittenFile { get; set; }

        public List<Support> Supports { get; set; } = new List<Support>();

        public void DeleteSupports() => Supports.Clear();

        // The host's support geometry is absent: nothing is moved or reset here.
        public void UpdateSupportMovement() { }

        public void ForceMaterialEmptySpaceToDefaultsButOnlyIfBlankSettingsParameterChanged(bool force) { }
    }
}
