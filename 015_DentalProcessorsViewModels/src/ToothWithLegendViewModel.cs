/*
 * Presents a Tooth for a legend. The number strings come from the model, while the
 * reconstruction's display name and colour are looked up through the injected IToothLegendService.
 */
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors.ViewModels.Service;
using System.Drawing;

namespace DentalProcessors.ViewModels
{
	internal class ToothWithLegendViewModel : ViewModelWithModel<Tooth>, IToothWithLegendViewModel
	{
		IToothLegendService _toothLegendService;
		
		public ToothWithLegendViewModel(IToothLegendService ToothLegendService)
		{
			this._toothLegendService = ToothLegendService;
		}

		public string ToothNumberForDisplay
		{
			get => ModelInternal.ToothNumberForDisplay;
		}

		public string ToothNumberAsString
		{
			// This is a plain ToString of ToothNumber, unlike ToothNumberForDisplay, which comes
			// ready from the model.
			get => ModelInternal.ToothNumber.ToString();
		}

		public string ReconstructionTypeString
		{
			get => _toothLegendService.GetReconstructionDisplayName(ModelInternal.ReconstructionType);
		}

		public Color ReconstructionColor
		{
			get => _toothLegendService.GetReconstructionColor(ModelInternal.ReconstructionType);
		}
	}
}
