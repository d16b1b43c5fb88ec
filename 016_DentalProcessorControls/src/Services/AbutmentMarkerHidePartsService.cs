/*
 * Hides a scan tooth part when the given abutment marker processor's jaw yields no applicable
 * teeth or no abutments. A null scan is ignored, and this code only ever hides the scan, never
 * shows it.
 */
using DentalProcessors;
using DentalProcessors.Models;
using DentalProcessors.Models.Interface.Services;
using DentalHelperLib;
using DentalBaseDotNet;
using DentalData;
using DentalConfig;
using System.Linq;
using System;

namespace DentalProcessorControls.Services
{
    class AbutmentMarkerHidePartsService : IAbutmentMarkerHidePartsService
    {
        public void HideScanMarkerIfNotNeededAnymore(ToothPart scan, AbutmentMarkerProcessor processor)
        {
            if(scan == null)
            {
                return;
            }

            // The query runs on a fresh instance of the processor's runtime type rather than on
            // the passed processor; that type needs a parameterless constructor, and the instance
            // is disposed afterwards.
            using(var processorClone = Activator.CreateInstance(processor.GetType()) as AbutmentMarkerProcessor)
            {
                processorClone.Teeth = processor.GetJaw().Teeth;
                var numAbutments = 0;

                var teeth = processorClone.GetApplicableTeeth(processor.GetJaw().Teeth, ref numAbutments);
                if (teeth == null || teeth.Count() == 0 || numAbutments == 0)
                {
                    scan.Visible = false;
                }
            }
        }
    }
}
