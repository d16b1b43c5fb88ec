/*
 * Declares the single-tooth-placement variant of InstantAnatomicToothMorphingViewModel. It adds no
 * logic and no extra interface, and every constructor argument goes unchanged to the base. Its
 * config parameter is InstantAnatomicToothMorphingViewModelInSingleToothPlacementConfigService.
 */
using DentalData;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.ToothPlacement;
using DentalProcessors.Models.Interface.ToothPlacement.Services;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.ViewModels.Interface.Articulator;
using DentalProcessors.ViewModels.Interface.MinThickness;
using DentalConfig.Services.UI;

namespace DentalProcessors.ViewModels.ToothPlacement
{
	internal class InstantAnatomicToothMorphingSingleToothViewModel :
		InstantAnatomicToothMorphingViewModel
	{
		/// <summary>
		/// The parameter list matches the AI-crown variant except for the config type, so the two
		/// classes differ only in which configuration they are given.
		/// </summary>
		public InstantAnatomicToothMorphingSingleToothViewModel(
			ICrownGenerationToothPartInformationService CrownGenerationToothPartInformation,
			InstantAnatomicToothMorphingViewModelInSingleToothPlacementConfigService ConfigService,
			IIInstantAnatomicToothMorphingHelperFactoryService OnTheFlyHelperFactory,
			IInstantAnatomicToothMorphingService OnTheFlyFreeformingService,
			IUndoRedoSyncedMetadataService UndoRedoSyncService,
			IMinThicknessSpecialHandlingViewModel _minThicknessSpecialViewModel,
			IAutoArticulatorViewModel _autoArticulatorViewModel,
			IUIMessagingService UIMessagingService,
			IJawModelingService JawModelingService) :
			base(CrownGenerationToothPartInformation, ConfigService, OnTheFlyHelperFactory,
				OnTheFlyFreeformingService, UndoRedoSyncService,
				_minThicknessSpecialViewModel, _autoArticulatorViewModel,
				UIMessagingService, JawModelingService)
		{
		}
	}
}
