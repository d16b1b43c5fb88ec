using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using System.Collections.Generic;

namespace DentalProcessors.Models.Interface.MinThickness;

/// <summary>
/// Initializes an instance of the <see cref="MinThicknessSpecialHandlingModel"/> record.
/// </summary>
/// <param name="Teeth">List of teeth to change.</param>
/// <param name="AwaitHelper">
/// Centralized banner service.
/// </param>
/// <param name="ProcessorException">The occurred exception of the actual run.</param>
/// <param name="SliderAvailable">
/// Indicates whether the dialog does not apply the selection to the individual as soon as the selection changes, but only when <see langword="OK"/> is clicked.
/// </param>
/// <param name="UndoRedo">Optional undo/redo service instance.</param>
public record MinThicknessSpecialHandlingModel(List<Tooth> Teeth, ToothProcessorException ProcessorException, AsyncAwaitHelperBase AwaitHelper, bool SliderAvailable, IUndoRedoControlInformationDotNet? UndoRedo = null);
