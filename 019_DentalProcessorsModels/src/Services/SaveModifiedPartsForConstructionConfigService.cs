/*
 * Supplies settings to the save service: output writing is on unless the viewer's customer flag
 * disables it, and the nesting enqueue switch and material regex come from application settings.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalProcessors.Models.Interface.Services;

namespace DentalProcessors.Models.Services
{
  internal class SaveModifiedPartsForConstructionConfigService : ISaveModifiedPartsForConstructionConfigService
  {
    public bool OutputWritingEnabled => !Viewer.CustomerDisableOutputWriting;

    public bool EnqueueToNesting => ApplicationSettings.NestingAlwaysEnqueueOnMergeParts;

    public string EnqueueToNestingMaterialRegex => ApplicationSettings.NestingAlwaysEnqueueOnMergePartsMaterialRegex;
  }
}
