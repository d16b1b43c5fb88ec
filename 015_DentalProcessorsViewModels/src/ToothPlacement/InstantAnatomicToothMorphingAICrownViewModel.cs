/*
 * Declares the AI-crown variant of InstantAnatomicToothMorphingViewModel. It adds no logic: every
 * constructor argument is passed unchanged to the base. The only constructor parameter whose type
 * differs from the single-tooth variant is the config service,
 * InstantAnatomicToothMorphingViewModelInAICrownConfigService.
 */
using DentalData;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.ToothPlacement;
using DentalProcessors.Models.Interface.ToothPlacement.Services;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.ViewModels.Interface.MinThickness;
using DentalConfig.Services.UI;
using DentalProcessors.ViewModels.Interface.Articulator;

namespace DentalProcessors.ViewModels.ToothPlacement
{
	/// <summary>
	/// No members are declared here, so whatever IInstantAnatomicToothMorphingViewModelInAICrown
	/// requires must already be provided by the base class.
	/// </summary>
	internal class InstantAnatomicToothMorphingAICrownViewModel :
		InstantAnatomicToothMorphingViewModel, IInstantAnatomicToothMorphingViewModelInAICrown
	{
		/// <summary>
		/// Requiring the AI-crown config type means this class can only be built with that
		/// configuration.
		/// </summary>
		public InstantAnatomicToothMorphingAICrownViewModel(
			ICrownGenerationToothPartInformationService CrownGenerationToothPartInformation,
			InstantAnatomicToothMorphingViewModelInAICrownConfigService ConfigService,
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
