// Stand-in for the CAD host's nesting queue (the nesting module). The queue is a licensed module; with the licence
// stand-in refusing every module it is not used.
using DentalBaseDotNet;
using DentalConfig.Ioc;
using DentalData;
using DentalProcessors.Models.Interface.Nesting.Services;
using DentalProcessors.Models.Interface.Services;

namespace DentalHelperLib;

public class NestingEnqueueService : INestingEnqueueService
{
    public List<(ToothPart Part, string MaterialRegex)> Queue { get; } = new();

    public bool UseNestingQueue() => DependencyLocator.GetDependency<ICheckLicenseService>()?.IsModuleActive(LicensableFeature.NestingQueue) == true;

    public void Enqueue(IEnumerable<ToothPart> modifiedSavedParts, string materialRegex)
        => Queue.AddRange(modifiedSavedParts.Select(p => (p, materialRegex)));

    public List<ToothPart> CheckMergedPartsProcessorUsedForAllIfNotAskUser(List<ToothPart> parts) => parts;

    public List<ToothPart> FindPossiblePartsForNesting(List<Tooth> applicableTeeth, List<ToothPartType> restrictToThesePartTypes = null, ObjectPartInfo startLocationInfo = null)
        => applicableTeeth.SelectMany(t => t.Parts).Where(p => restrictToThesePartTypes == null || restrictToThesePartTypes.Contains(p.PartType)).Distinct().ToList();
}
