/*
 * Event data carrying an enabled flag, which starts as true, and the export targets to update when
 * targets are generated.
 */
using DentalData;
using System;

namespace DentalProcessorControls.Utility.ScreenshotImageEditor
{
    public class UpdateStatusScreenshotImageEditorArgs : EventArgs
    {
        public bool IsEnabled = true;

        public ScreenshotItemInformation.ScreenshotExportTargets ExportTargetsToUpdateAtTargetGeneration;
    }
}
