using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface.Services.Favorites;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;

namespace DentalProcessors.Models.Interface
{
    /// <summary>
    /// Contract for one wizard processing step acting on the teeth of a jaw. Members cover
    /// applicable teeth, construction parameters, undo backups and the prepare, update and finalize
    /// run.
    /// </summary>
    public interface IIProcessor
    {
        Jaw GetJaw();
        Scene GetScene();
        void SetScene(Scene scene);

        ToothPartTypeCollection GetModifiedParts();
        ToothPartTypeCollection GetInputParts();
        ToothPart GetPartForInput(Tooth t);

        ImplantTypeCollection GetRequiredImplantTypes();
        ToothPartTypeCollection GetRequiredParts();
        ReconstructionTypeCollection GetRequiredReconstructionType();
        ReconstructionTypeCollection GetRequiredReconstructionType(Tooth t);
        ImplantTypeCollection GetForbiddenImplantTypes();
        ToothPartTypeCollection GetForbiddenParts();

        bool IsCompatibleWithSmileDesignOpen { get; }
        /// <summary>
        /// Nullable bool, so null is a third answer besides true and false, and callers must handle
        /// it.
        /// </summary>
        bool? DicomDataIsInputPart { get; }
        bool IsAvailableInImplantPlanning { get; }
        bool IsAvailableInSurgicalGuideStandaloneMode { get; }

        List<Tooth> ApplicableTeeth { get; }
        List<Tooth> ApplicableTeethLower { get; }
        List<Tooth> ApplicableTeethUpper { get; }
        IEnumerable<Tooth> ApplicableTeethSortedAlongJaw { get; }
        IEnumerable<Tooth> TeethSortedAlongJaw { get; }
        /// <summary>
        /// The member name is kept as it stands. The result is nullable, so callers must handle
        /// null as well as true and false.
        /// </summary>
        bool? ApplicapleTeethAreLowerOrUpper { get; }
        /// <summary>
        /// Readable as a nullable value, but this interface can only force it. The parameterless
        /// setter forces it enabled, the other forces a given value, and neither resets it to null.
        /// </summary>
        bool? CalculateApplicableTeethForWizard { get; }
        void SetCalculateApplicableTeethForWizardForceEnabled();
        void SetCalculateApplicableTeethForWizardForce(bool value);

        /// <summary>
        /// The only writable switch for the applicable-teeth cache. ApplicableTeethFlushCache and
        /// IsToothInApplicableToothCache act on the same cache.
        /// </summary>
        bool DisableApplicableTeethCaching { get; set; }

        int HighPriority { get; }

        /// <summary>
        /// Nullable result per tooth. Callers must decide what a null answer means before comparing
        /// against HighPriority.
        /// </summary>
        bool? UseHighPriorityIfNoModifiedPartIsNotPresent(Tooth t);

        /// <summary>
        /// Teeth is settable as a whole list. PossiblyApplicableToothAdded reports single teeth
        /// added through the AddPossiblyApplicableTooth overloads.
        /// </summary>
        List<Tooth> Teeth { get; set; }
        event EventHandler<Tooth> PossiblyApplicableToothAdded;

        /// <summary>
        /// Add/Remove a tooth from Teeth list, keeping count to avoid stopping teeth population too early
        /// </summary>
        /// <param name="forTheseParts">A collection of the tooth parts that are applicable with this <see cref="IIProcessor"/></param>
        /// <returns>All added tooth (may be null or empty)</returns>
        List<Tooth> AddPossiblyApplicableTooth(List<ToothPart> forTheseParts);
        /// <summary>
        /// Add/Remove a tooth from Teeth list, keeping count to avoid stopping teeth population too early
        /// </summary>
        /// <param name="t">The tooth to be added</param>
        /// <returns>Whether the tooth was added (true) or removed (false) from the Teeth list</returns>
        bool AddPossiblyApplicableTooth(Tooth t);
        /// <summary>
        /// Like the documented list overload, these return the added teeth. The result may be null
        /// or empty, so check before iterating.
        /// </summary>
        List<Tooth> AddPossiblyApplicableTooth(ToothPart forAllTeethOfThisPart);
        List<Tooth> AddPossiblyApplicableToothForInputParts(bool onlyFirstPartForEachTooth);
        List<Tooth> AddPossiblyApplicableToothForModifiedParts(bool onlyFirstPartForEachTooth);
        void ApplicableTeethFlushCache();
        bool IsToothInApplicableToothCache(Tooth t);
        /// <summary>
        /// Takes a nullable flag, so null is a valid third argument besides true and false.
        /// </summary>
        List<Tooth> ApplicableTeethLowerOrUpper(bool? getLowerOnly);
        /// <summary>
        /// Priority is passed by ref. The caller's variable goes in and may hold a changed value
        /// when the call returns.
        /// </summary>
        List<Tooth> GetApplicableTeeth(List<Tooth> tryTeeth, ref int priority);
        /// <summary>
        /// Returns a nullable answer and also writes the tooth's priority back through the ref
        /// parameter.
        /// </summary>
        bool? IsApplicableTooth(Tooth t, List<Tooth> tryTeeth, ref int toothPriority);

        ReconstructionTypeCollection GetForbiddenReconstructionType();

        ToothPartTypeCollection GetModifiedPartsIndirectly();
        ToothPart GetPartToModify(Tooth t);
        bool? TreatmentPlanOptionInteractiveSessionShallFilterOnToothPart(Tooth t, ToothPart tp, bool isInputPart);


        List<ToothPart> GetAllPartsToModify(bool getOnlyFirstPartOfTooth = false);
        List<ToothPart> GetAllPartsForInput(bool getOnlyFirstPartOfTooth);
        List<ToothPart> GetAllPartsForInput(Tooth t, bool getOnlyFirstPartOfTooth);
        List<ToothPart> GetAllPartsToModify(Tooth t, bool getOnlyFirstPartOfTooth);
        List<ToothPart> GetAllPartsToModifyIncludingGetModifiedPartsIndirectly();
        List<Tooth> GetApplicableTeeth(List<Tooth> tryTeeth);
        List<Tooth> GetApplicableTeeth(List<Tooth> tryTeeth, ObjectPartInfo startLocationInfo);
        /// <summary>
        /// The ref overload combines a start location with the priority read and written back. The
        /// two shorter overloads leave priority out.
        /// </summary>
        List<Tooth> GetApplicableTeeth(List<Tooth> tryTeeth, ObjectPartInfo startLocationInfo, ref int priority);
        bool? IsAdvancedApplicableForCurrentStartLocationInfo(List<Tooth> tryTeeth);

#nullable enable
        /// <summary>
        /// Inside this nullable-enabled block, double? results can be null. The plain double
        /// getters, such as GetConstructionParam, always return a number.
        /// </summary>
        double? GetCommonParameterForApplicableTeeth(ConstructionParam param);
        double? GetCombinedParameterForApplicableTeeth(ConstructionParam param);
        double? GetCombinedParameterForApplicableTeeth(ConstructionParam param, bool assumeDefaultValueForEachToothWhereParamIsNotDefinedInDentalProject);
        double GetCombinedParameterForTeethOrDefaultValue(ConstructionParam param);
        double GetConstructionParam(Tooth t, ConstructionParam param);
        double? GetConstructionParamIfSet(Tooth t, ConstructionParam param);
        double GetConstructionParamMaximum(Tooth t, ConstructionParam param);
        double GetConstructionParamMinimum(Tooth t, ConstructionParam param);
        /// <summary>
        /// Paired overloads. The double? form accepts null, and the plain double form cannot pass
        /// one.
        /// </summary>
        void SetCommonParameterForApplicableTeeth(ConstructionParam param, double value);
        void SetCommonParameterForApplicableTeeth(ConstructionParam param, double? value);
        void SetCommonParameterForTeeth(List<Tooth> applicableTeeth, ConstructionParam param, double value);
        void SetCommonParameterForTeeth(List<Tooth> applicableTeeth, ConstructionParam param, double? value);
        void SetCommonParameterMaximumForTeeth(List<Tooth> applicableTeeth, ConstructionParam param, double value);
        void SetCommonParameterMinimumForTeeth(List<Tooth> applicableTeeth, ConstructionParam param, double value);
        /// <summary>
        /// Takes double?, so null is a legal value here.
        /// </summary>
        void SetConstructionParam(Tooth t, ConstructionParam param, double? v);
        void SetConstructionParamFromFirstToothToOtherTeethAccordingToGetPartForInput(ConstructionParamCollection paramOrParams);
#nullable disable


#nullable enable
        void SetParameterForTooth(Tooth t, ConstructionParam param, double value);
        void SetParameterForTooth(Tooth t, ConstructionParam param, double? value);
        ConstructionParamCollection GetModifiedConstructionParameters();
        double? GetParameterForTooth(Tooth t, ConstructionParam param);
        ConstructionParam DerivedProcessorConstructionParamName(ConstructionParam param);
        /// <summary>Call in <see cref="PrepareAction"/> before <see cref="PrepareActionForTooth"/> is called</summary>
        void DerivedProcessorGenerateMissingConstructionParams(List<Tooth>? teeth = null);
        /// <summary>
        /// Read-only view mapping one ConstructionParam to another. Callers cannot add entries
        /// through this property.
        /// </summary>
        IReadOnlyDictionary<ConstructionParam, ConstructionParam> DerivedProcessorConstructionParamDictionary { get; }
#nullable disable


        void UndoActionStoreExtraProcessorsAppliedOfPartsInTeethThatAreNotModifiedParts();
        void UndoAction();
        void UndoAction(Tooth t);
        void UndoAction(Tooth t, ToothPart part);
        void UndoAction(Tooth t, ToothPartTypeCollection partTypes);
        void UndoAction(ToothPart part);
        void UndoAction(ToothPartTypeCollection partTypes);
        /// <summary>
        /// With overWriteExistingBackup false, an existing backup is meant to be kept. The per-part
        /// variant reports this case by returning false.
        /// </summary>
        void UndoActionStoreBackup(bool overWriteExistingBackup);
        void UndoActionStoreBackup(Tooth tooth, bool overWriteExistingBackup);
        /// <summary>
        /// Assumes the tooth is already part of the backup when this method is called. Adds the <paramref name="tp"/> to the backup, optionally
        /// overwrites the existing backup of the <paramref name="tp"/> (if it exists in the tooth backup at all).
        /// </summary>
        /// <param name="tooth">The tooth into whose backup we want to add the <paramref name="tp"/></param>
        /// <param name="tp">The tooth part which the tooth backup does not yet contain</param>
        /// <param name="overWriteExistingBackupOfrPart">Whether an existing backup of <paramref name="tp"/> may be overwritten</param>
        /// <returns>True if the backup did not already exist, false if the backup already existed and was not forcefully overwritten.</returns>
        bool UndoActionStoreBackupForAdditionalPartInExistingToothBackup(Tooth tooth, ToothPart tp, bool overWriteExistingBackupOfrPart);

        /// <summary>
        /// Finds the parts that were added or changed since the current processor was created.
        /// </summary>
        /// <param name="parts">optional a list of parts to check for whether they have been added recently</param>
        /// <returns>The list of new or changed parts. This returned list should not be modified.</returns>
        List<ToothPart> BackupFindNewOrChangedPartsSinceProcessor(List<ToothPart> parts);

        /// <summary>
        /// The selected printer preset can depend on the scene orientation setting. Make sure to call this in PrepareActionForTooth
        /// if your processor changes this setting.
        /// </summary>
        void BackupSelectedPrinterPreset();
        /// <summary>
        /// The selected printer preset can depend on the scene orientation setting. Make sure to call this in FinalizeActionForTooth
        /// if your processor changed this setting.
        /// </summary>
        void RestoreSelectedPrinterPreset();


        void Backup_TrimAllAfterUndoAction(ToothPart part);

        bool? WouldReattachExistingProcessorCallUndoAction();

        /// <summary>
        /// Run order per the notes in this file: PrepareAction runs before PrepareActionForTooth.
        /// BackupSelectedPrinterPreset belongs in PrepareActionForTooth and
        /// RestoreSelectedPrinterPreset in FinalizeActionForTooth.
        /// </summary>
        void PrepareAction();
        void FinalizeAction();
        void UpdateAction();
        void UpdateActionForTeeth(List<Tooth> teeth);
#nullable enable
        /// <summary>
        /// Declared in a nullable-enabled block with a non-nullable Tooth. Passing a possibly-null
        /// tooth triggers a compiler warning.
        /// </summary>
        void UpdateActionForTooth(Tooth t);
#nullable disable

        /// <summary>
        /// These take object, so the compiler does not check what is passed in.
        /// </summary>
        void LaunchFinalizeActionForTooth(object o);
        void LaunchPrepareActionForTooth(object o);
        void LaunchUpdateActionForTooth(object o);
        void MarkProcessorUsed();

        void PrepareActionForTeeth();
        void PrepareActionForTooth();
#nullable enable
        /// <summary>
        /// Non-nullable Tooth inside a nullable-enabled block, so callers get a warning for
        /// possibly-null arguments. The parameterless overload exists separately.
        /// </summary>
        void PrepareActionForTooth(Tooth t);
#nullable disable

        void FinalizeActionForTeeth(List<Tooth> teeth);
        void FinalizeActionForTooth(Tooth t);

        bool TryRunFinalizeActionAvoidWindowsHangDetection();
        bool TryRunPrepareActionAvoidWindowsHangDetection();
        bool TryRunUpdateActionAvoidWindowsHangDetection();

        void RestoreAsyncSettingsNow();
        void AsyncAwaitDestroyRenderCopyAndDisappearLockForPart(ToothPart part);
        void AsyncAwaitUpdateExistingRenderCopies();
        void AsyncAwaitUpdateExistingRenderCopy(ToothPart part);

        AsyncOperationWatchDog WatchDogOfAsyncAwaitHelperThatIsResponsibleForCurrentProcessorRun { get; }
        string FinalizingText { get; }
        /// <summary>
        /// Holds the processor's exception until ProcessorExceptionReset is called.
        /// </summary>
        ToothProcessorException ProcessorException { get; }
        void ProcessorExceptionReset();

        bool SetJawNeedSaveSceneFlagAfterAccept { get; set; }
        bool InteractivityRequired { get; set; }
        string ControlTypeName { get; set; }
        /// <summary>
        /// DongleModuleID is a short, while DongleModuleCheckDirect takes a set of ints. A short
        /// widens to int implicitly, so the ID can be looked up in that set directly.
        /// </summary>
        short DongleModuleID { get; }
        bool JawMovementAllowed { get; set; }
        bool AddingPartsByOtherBackgroundComponentsIsAllowed { get; set; }
        bool ModifiesOnlyOnePart { get; set; }
        int NumberOfMaximumThreadsIgnoringCPUCount { get; set; }
        bool MultithreadAction { get; set; }
        /// <summary>
        /// Determines if this processors <see cref="IIProcessor.GetNextProcessors"/> might also work correctly if this processor is secretly inserted into the wizard history
        /// with prior call to its <see cref="IIProcessor.PrepareAction"/> (the next processor's prepare action might require results calculated by this secretly added prior processor!).
        /// </summary>
        bool NeedsToBeSecretlyAddedToWizard { get; set; }
        /// <summary>
        /// Whether the jaw's NeedSaveScene flag is set after the processor was rejected.
        /// </summary>
        bool SetJawNeedSaveSceneFlagAfterReject { get; }

        /// <summary>
        /// A processor flag that allows skipping the <see cref="IIProcessor.BackupSelectedPrinterPreset"/> and <see cref="IIProcessor.RestoreSelectedPrinterPreset"/>
        /// for processors that are constructed as "temporary processors", i.e. not to be used on the main wizard steps.
        /// </summary>
        bool IsTemporaryProcessorSoDontStoreBackupsAtAll { get; set; }


        /// <summary>
        /// A WPF dispatcher from System.Windows.Threading, bound to the thread that owns it.
        /// </summary>
        Dispatcher Dispatcher { get; }

        /// <summary>
        /// Normally set to true exactly once, when this processor is started from the wizard. False otherwise.
        /// </summary>
        bool IsActiveProcessor { get; set; }

        bool IsLastSceneOpenedWizardProcessor { get; }
        bool ProcessorMustRunInWizard { get; }

        ToothPartType? StartInfoLocationPartType { get; }
        ToothPart StartInfoLocationToothPart { get; }
        ObjectPartInfo StartLocationInfo { get; set; }
        string ProcessorName { get; }
        string ProcessorNameWithoutNamespace { get; }
        bool WasDisposed { get; }

        /// <summary>
        /// Whether this processor <see cref="IIProcessor.NeedsToBeSecretlyAddedToWizard"/> and the <see cref="IIProcessor.GetNextProcessors"/>
        /// might work just as well if we skip the call of this processor via wizard back button (processors that set this flag return
        /// this flag from their implementation of <see cref="IIProcessor.NeedsToBeSecretlyAddedToWizard"/>).
        /// </summary>
        bool MaySkipOnWizardBackDueToSecretlyAddedWizardStep { get; }

        /// <summary>
        /// Whether this processor was secretly added to the wizard history.
        /// </summary>
        bool WasSecretlyAddedToWizardHistory { get; }

        /// <summary>
        /// Whether this processor was repeated in the wizard anytime prior. Useful for more complex processor, that do not wish to
        /// be repeated ever again.
        /// </summary>
        bool WasRepeatedInWizard { get; }

        /// <summary>
        /// Whether the back buttons of the wizard should be enabled if this IIProcessor is current and has no applicable teeth.
        /// </summary>
        bool WizardBackAllowedEvenWithoutApplicableTeeth { get; }

        void DiscardInvalidTrianglesAndVerticesFromMeshStructureAndAddErrorLog();

        void EnqueueToothPartMeshModifiedEvent(ToothPart tp, OnToothPartChangedEventArgs args);
        void ToothPartMeshModifiedEventsCleanup(bool raiseEvents);
        void InitMeshAcceleratorsForModifiedParts();
        void InitMeshAcceleratorsForModifiedParts(bool includePartsInGetModifiedPartsIndirectly);

        /// <summary>
        /// Dispose is declared here, but the interface does not extend IDisposable. A using
        /// statement therefore cannot take an IIProcessor-typed variable directly.
        /// </summary>
        void Dispose();
        void DisposeOfProcessorShallDisposeThisPartWhenItsNotAddedToViewerOrToothAndNotInAnyBackup(ToothPart tp);

        bool? DongleModuleCheckDirect(HashSet<int> activatedModules);
        bool? GetAutoAcceptOnWizardClose();
        /// <summary>
        /// Both out parameters must be assigned by every implementation before it returns. The list
        /// passes in the previously run processors.
        /// </summary>
        void GetFavoredDisfavoredNextProcessors(out Type favoredProcessor, out Type disfavoredProcessor, List<IIProcessor> lastProcessors);
        /// <summary>
        /// These compare by reference identity, so an equal but distinct ToothPart does not match.
        /// </summary>
        bool ReferenceEqualsPartToModifyAny(ToothPart tp);
        bool ReferenceEqualsPartToModifyFirstOfTooth(ToothPart tp);
    }

    /// <summary>
    /// Adds scan rotation to the processor contract. The angle is given in degrees, as the
    /// parameter name says.
    /// </summary>
    public interface IMVVMProcessor : IIProcessor
    {
        void RotateScandata(double degree);
    }

    /// <summary>
    /// Filter toggle over favoritable library items. INotifyPropertyChanged lets bound views react
    /// when ShowOnlyFavorites changes.
    /// </summary>
    public interface ILibraryFavoriteSelectionModel<TLibraryFavorite>
        : INotifyPropertyChanged
        where TLibraryFavorite : ILibraryFavorite
    {
        bool ShowOnlyFavorites { get; set; }

        IEnumerable<TLibraryFavorite> FavoritableItems { get; }
    }
}
