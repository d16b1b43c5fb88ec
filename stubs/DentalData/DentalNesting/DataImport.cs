// Stand-in for the CAD host's nesting data import (DentalNesting.DataImport): the reconstruction type that marks an additional drill hole.
using DentalData;

namespace DentalNesting
{
    public static class DataImport
    {
        public static ReconstructionType AdditionalDrillHoleReconstructionType => ReconstructionType.AdditionalDrillHole;

        // The files of the names given that exist (the host also expands its container formats).
        public static List<string> FetchFilesToLoad(List<string> fileNames) => fileNames?.FindAll(System.IO.File.Exists) ?? new List<string>();

        // The files dropped (readFiles: the names are taken; drag enter only asks whether there are any).
        public static List<string> FetchFilesToLoad(System.Windows.Forms.DragEventArgs e, bool readFiles)
        {
            var names = e?.Data?.GetData(System.Windows.Forms.DataFormats.FileDrop) as string[];
            return names == null ? new List<string>() : new List<string>(names);
        }

        // The host readies an imported reconstruction's parts for editing (axes, margins); nothing to ready here.
        public static void PrepareEditReconstruction(Reconstruction rec) { }
    }
}
