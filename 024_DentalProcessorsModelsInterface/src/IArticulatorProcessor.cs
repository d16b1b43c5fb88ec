/*
 * Declares the articulator processor contract beyond IIProcessor: read-write mode flags, read-only
 * jaw gap and loaded state, an optional pending tilt matrix, a part-to-part dictionary, and
 * methods that apply copies back to original meshes, build an articulator result for one jaw, and
 * answer questions about jaw and mounting setup.
 */
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors.Models.Interface
{
    public interface IArticulatorProcessor : IIProcessor
    {
        bool InvisibleMode { get; set; }
        /// <summary>
        /// Dictionary keys are unique, so each key part maps to a single counterpart.
        /// </summary>
        Dictionary<ToothPart, ToothPart> PartCopiesForAutoArticulator { get; set; }
        bool? AssumeRestorationsOnUpperJawOnInitialization { get; set; }
        bool AutoArticulatorMode { get; set; }
        double JawGap { get; }
        Matrix4? UnappliedTiltProjectMatrix { get; set; }
        bool IsArticulatorLoaded { get; }
        
        void ApplyPartCopyToOriginalMeshs();
        ArticulatorResult GenerateArticulatorCombindedResultFromTempResult(bool forUpperJawOrLowerJaw, bool cacheInJawArticulatorResults, bool? generateImprintMeshFlagWhereNullMeansSameStatusAsInput, bool showMeshIfGenerated, AsyncOperationWatchDog watchDogForCancel, bool forceUpdate);
        bool isAdaptRestorationsOnUpper();
        Matrix4? GetInitialMatrix();
        bool IsCurrentlyCompletlyIgnoredPartsInArticulatorSinceLastStart(ToothPart part);
        bool IsMoveLowerJawByDefault();
        bool IsFrontPlateMountedOnArticulatorUpperPart();
        
        /// <summary>
        /// Directs kind of what mode in matching.
        /// </summary>
        bool IsReAutoarticulatorMode { get; set; }
    }
}
