using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using System.Collections.Generic;

namespace DentalProcessors.Models.Interface.ToothPlacement;

/// <summary>
/// Initializes an instance of <see cref="InstantAnatomicToothMorphingModel"/>
/// </summary>
/// <param name="AllTPs">All tooth parts to consider in the calculation of an anatomic position.</param>
/// <param name="AsyncAwaitHelper">Centralized progress banner service.</param>
/// <param name="UndoRedo">Undo/redo control service. Can be null.</param>
/// <param name="UsedAutoArticulatorProcessor">Auto-articulator processor, for cases in which the anatomic positioning was triggered by articulator. Can be null.</param>
public record InstantAnatomicToothMorphingModel(IReadOnlyCollection<ToothPart> AllTPs, AsyncAwaitHelperBase AsyncAwaitHelper, IUndoRedoControlInformationDotNet? UndoRedo = null, IAutoArticulatorProcessor? UsedAutoArticulatorProcessor = null);
