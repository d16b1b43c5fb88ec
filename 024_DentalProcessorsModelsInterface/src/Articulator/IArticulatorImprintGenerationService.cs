using DentalBaseDotNet;
using DentalData;
using System.Linq;

namespace DentalProcessors.Models.Interface.Articulator
{
    public interface IArticulatorImprintGenerationService
    {
        /// <summary>
        /// Computes an articulator result from the existing articulator image pathes
        /// </summary>
        /// <param name="generateImprintMeshFlagWhereNullMeansSameStatusAsInput">
        /// if true, computes an ImprintMesh, if false, ImprintMesh of the articulator result is null, if null, behaves same as input jaw.
        /// </param>
        /// <param name="showMeshIfGenerated">
        /// Adds the imprint mesh to the viewer right away.
        /// </param>
        /// <param name="cacheInJawArticulatorResults">
        /// If to store this within the jaw.
        /// </param>
        ArticulatorResult GenerateArticulatorCombinedResultsFromExistingArticulatorPathes(
            Jaw jaw,
            bool forUpperJawOrLowerJaw,
            bool cacheInJawArticulatorResults,
            bool? generateImprintMeshFlagWhereNullMeansSameStatusAsInput,
            bool showMeshIfGenerated,
            AsyncOperationWatchDog watchDogForCancel,
            bool forceUpdate
            );
    }
}
