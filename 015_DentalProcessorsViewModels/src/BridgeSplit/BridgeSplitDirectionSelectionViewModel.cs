/*
 * Lets the user re-aim the bridge splitter's insertion axis from the model's stored default, from
 * the current camera, or from a chosen tooth, each exposed as a command. Every command ends in the
 * same call, FreeformingService.UpdateSplitterOrientation with the bound BridgeSplitModel and a
 * direction. Each command first checks its inputs and silently does nothing if one is missing. Two
 * settings from the config service decide which parameterless options are offered, and the legend
 * service supplies the name used for teeth that cannot be picked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.BridgeSplit.Service;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using DentalProcessors.Models.Interface.BridgeSplit.Models;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors.ViewModels.Interface.BridgeSplit;
using DentalProcessors.ViewModels.Service;
using DentalGUIHelper;

namespace DentalProcessors.ViewModels.BridgeSplit
{
  internal class BridgeSplitDirectionSelectionViewModel : ViewModelWithModel<BridgeSplitModel>, IBridgeSplitDirectionSelectionViewModel
  {
    private readonly IBridgeSplitterFreeformingService FreeformingService;
    private readonly IBridgeSplitAxisService AxisService;
    private readonly IToothLegendService ToothLegendService;
    private readonly IViewModelWithModelFactoryService ViewModelWithModelFactory;
    private readonly IBridgeSplitDirectionSelectionViewModelConfigService ConfigService;

    /// <summary>
    /// Commands are created on first read and then cached, so every binding gets the same instance.
    /// </summary>
    private ICommand _setDefaultAxisCommand;
    private ICommand _setAxisFromViewCommand;
    private ICommand _setAxisFromToothCommand;
    /// <summary>
    /// Candidates for SetAxisFromTooth; it starts empty, and while empty that command finds no
    /// match and does nothing.
    /// </summary>
    private readonly List<Tooth> _teeth;
    private string _notSelectableColorKey;

    public BridgeSplitDirectionSelectionViewModel
    (
      IBridgeSplitterFreeformingService FreeformingService,
      IBridgeSplitAxisService AxisService,
      IToothLegendService ToothLegendService,
      IViewModelWithModelFactoryService ViewModelWithModelFactory,
      IBridgeSplitDirectionSelectionViewModelConfigService ConfigService
    )
    {
      this.FreeformingService = FreeformingService;
      this.AxisService = AxisService;
      this.ToothLegendService = ToothLegendService;
      this.ViewModelWithModelFactory = ViewModelWithModelFactory;
      this.ConfigService = ConfigService;
      _teeth = new List<Tooth>();
    }

    public bool IsSetFromViewEnabled => ConfigService.IsSetFromViewEnabled;
    public bool CanSetInsertionDirectionToDefault => ConfigService.CanSetInsertionDirectionToDefault;

    /// <summary>
    /// Gives 2 only when both settings are on and 1 otherwise, e.g. view enabled with default
    /// disabled gives 1.
    /// </summary>
    public int NumberOfParameterlessSetInsertionMethods => IsSetFromViewEnabled && CanSetInsertionDirectionToDefault ? 2 : 1;

    public ICommand SetDefaultAxisCommand => _setDefaultAxisCommand ?? (_setDefaultAxisCommand = new RelayCommand(o => SetAxisToDefault()));
    public ICommand SetAxisFromViewCommand => _setAxisFromViewCommand ?? (_setAxisFromViewCommand = new RelayCommand(o => SetAxisToViewDirection()));
    /// <summary>
    /// The command parameter must be a boxed int tooth number; the cast throws for anything else,
    /// including null.
    /// </summary>
    public ICommand SetAxisFromToothCommand => _setAxisFromToothCommand ?? (_setAxisFromToothCommand = new RelayCommand(o => SetAxisFromTooth((int)o)));

    public IEnumerable<IToothWithLegendViewModel> StumpTeeth { get; private set; }
    /// <summary>
    /// Computed once from the legend service's name for NoToothPart, then cached for later reads.
    /// </summary>
    public string NotSelectableColorKey => _notSelectableColorKey ?? (_notSelectableColorKey = ToothLegendService.GetReconstructionDisplayName(ReconstructionType.NoToothPart));

    public bool HasLowerJawTeeth { get; private set; }
    public bool HasUpperJawTeeth { get; private set; }

    #region set splitter orientation
    private void SetAxisToDefault()
    {
      // The pattern fails when the model or its default axis is null, which turns the call into a
      // no-op.
      if (ModelInternal?.BridgeAxisInsertionDefault is not Vec3 insertionDefault)
      {
        return;
      }

      FreeformingService.UpdateSplitterOrientation(ModelInternal, insertionDefault);
    }

    private void SetAxisToViewDirection()
    {
      if (ModelInternal?.BridgeSplitter?.Scene is not Scene scene)
      {
        return;
      }
      // The new axis is the opposite of the scene's view direction.
      FreeformingService.UpdateSplitterOrientation(ModelInternal, -scene.ViewDirection);
    }

    private void SetAxisFromTooth(int toothNumber)
    {
      // Takes the first tooth with a matching number; an unknown number or a missing model leaves
      // the splitter unchanged.
      if (ModelInternal is null || _teeth.FirstOrDefault(t => t.ToothNumber == toothNumber) is not Tooth tooth)
      {
        return;
      }
      // The tooth's primary insertion direction becomes the axis; the ToothPart it also reports is
      // discarded.
      FreeformingService.UpdateSplitterOrientation(ModelInternal, tooth.GetPrimaryInsertionDirection(out ToothPart _));
    }
    #endregion
  }
}
