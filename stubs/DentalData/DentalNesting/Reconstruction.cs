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
        }

        public double MaterialEmptySpace { get; private set; } = double.NaN;

        public double MaterialEmptySpaceBottom { get; private set; }

        // The distance the block keeps around the reconstruction, and at its bottom.
        public void SetMaterialEmptySpace(double distance, double bottomDistance)
        {
            MaterialEmptySpace = distance;
            MaterialEmptySpaceBottom = bottomDistance;
        }
    }
}
