/*
 * Keeps the tooth alignment engine chosen for a jaw in step between a UI selection and the jaw's
 * data. The constructor picks the starting engine, and if the Rx form holds DEFAULT it replaces it
 * with an engine derived from tooth parameters. Setting SelectedFiposEngine writes the value to
 * every tooth and to the Rx form, then raises the property change and OnFiposEngineChanged.
 * Dispose drops the event handlers.
 */
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalData.SolverenOrtho;
using DentalProcessors;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace DentalProcessorControls.Ortho
{
    public class FiposEngineSelectionViewModel
        : NotifyProperty
        , IDisposable
    {
        public delegate void FiposEngineChanged(ToothAlignmentEngine engine);
        
        public event FiposEngineChanged OnFiposEngineChanged;
        
        private readonly IJaw _jaw;

        private ToothAlignmentEngine _selectedFiposEngine;

        public FiposEngineSelectionViewModel(IJaw jaw)
        {
            // jaw may be null for the SplintSegment case.

            _jaw = jaw;

            // Null if the jaw or any link in the Rx form chain is missing; null never equals
            // DEFAULT, so the write-back below runs only when the whole chain exists.
            var engine = _jaw?.RxFormDataModel?.RxForm?.SolverenArtRx?.General?.AlignmentEngine;

            if (engine == ToothAlignmentEngine.DEFAULT)
            {
                _jaw.RxFormDataModel.RxForm.SolverenArtRx.General.AlignmentEngine =
                    DentalData.SolverenOrtho.RxFormDataModel.GetSelectedFiposEngineFromToothParameters(jaw);
            }

            // Reads back the value that may have just been replaced; when the chain is missing,
            // the engine is derived from tooth parameters instead.
            _selectedFiposEngine =
                _jaw?.RxFormDataModel?.RxForm?.SolverenArtRx?.General?.AlignmentEngine ??
                DentalData.SolverenOrtho.RxFormDataModel.GetSelectedFiposEngineFromToothParameters(jaw);
            IsFiposEngineSelectionVisible = ApplicationSettings.SolverenOrthoModeAdvancedFunctionsAllowed;
        }

        public bool IsFiposEngineSelectionVisible { get; set; }

        /// <summary>
        /// Maps each engine to its translated combo box label, built once per instance.
        /// </summary>
        public IReadOnlyDictionary<ToothAlignmentEngine, string> AvailableFiposEngines { get; } = new Dictionary<ToothAlignmentEngine, string>
        {
            { ToothAlignmentEngine.DEFAULT, ConfigBase.Translation["Ortho.FiposEngineSelection.Default.ComboBoxItem"] },
            { ToothAlignmentEngine.GO, ConfigBase.Translation["Ortho.FiposEngineSelection.Go.ComboBoxItem"] },
            { ToothAlignmentEngine.GO_PLUS, ConfigBase.Translation["Ortho.FiposEngineSelection.GoPlus.ComboBoxItem"] },
            { ToothAlignmentEngine.COMPREHENSIVE, ConfigBase.Translation["Ortho.FiposEngineSelection.Comprehensive.ComboBoxItem"] },
        };
        
        public ToothAlignmentEngine SelectedFiposEngine
        {
            get => _selectedFiposEngine;
            set
            {
                // A repeated selection returns here, so no tooth writes or notifications happen.
                if (_selectedFiposEngine == value)
                    return;
                _selectedFiposEngine = value;

                // With no jaw, only the field changes, but both notifications still fire.
                if (_jaw != null)
                {
                    foreach (var tooth in _jaw.Teeth)
                    {
                        tooth.SetConstructionParamAsEnum(ConstructionParam.PathPlanningEngine, value);
                    }

                    // This step expects the Rx form chain to be present whenever a jaw is set.
                    _jaw.RxFormDataModel.RxForm.SolverenArtRx.General.AlignmentEngine = value;
                }
                NotifyPropertyChanged(nameof(SelectedFiposEngine));
                
                OnFiposEngineChanged?.Invoke(value);
            }
        }

        public void Dispose()
        {
            // Setting the event to null removes every subscriber at once.
            OnFiposEngineChanged = null;
        }
    }
}
