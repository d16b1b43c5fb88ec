/*
 * Connects the manual registration panel to its service: loading enables manual registration mode
 * for the model and unloading disables it. When the selection mode changes, the new mode is copied
 * onto the model and the mode is re-enabled so the service picks up the change.
 */
using System;
using DentalHelperLib;
using DentalProcessorControls.GothicArchTracer.Models;
using DentalProcessorControls.GothicArchTracer.Services;

namespace DentalProcessorControls.GothicArchTracer.ViewModels
{
    public class GothicArchTracerManualRegistrationViewModel : ViewModel
    {
        internal IGothicArchTracerManualRegistrationService GothicArchTracerManualRegistrationService { get; set; }
            = new GothicArchTracerManualRegistrationService();

        private GothicArchTracerManualRegistrationModel _model;

        /// <summary>
        /// Starts as MoveRotateAny. OnLoad does not copy it to the model, so the model keeps its
        /// own mode until this property is set.
        /// </summary>
        private GothicArchTracerManualRegistrationSelectionMode _registrationSelectionMode =
            GothicArchTracerManualRegistrationSelectionMode.MoveRotateAny;

        protected override void OnLoad(object model)
        {
            _model = model as GothicArchTracerManualRegistrationModel;
            ArgumentNullException.ThrowIfNull(_model);

            GothicArchTracerManualRegistrationService.EnableManualRegistrationMode(_model);
        }
        protected override void OnUnload()
        {
            GothicArchTracerManualRegistrationService.DisableManualRegistrationMode(_model);
        }

        public GothicArchTracerManualRegistrationSelectionMode RegistrationSelectionMode
        {
            get => _registrationSelectionMode;
            // The model is updated and the service re-enabled only when SetProperty reports a
            // changed value.
            set
            {
                if (SetProperty(ref _registrationSelectionMode, value, nameof(RegistrationSelectionMode)))
                {
                    _model.RegistrationSelectionMode = _registrationSelectionMode;
                    GothicArchTracerManualRegistrationService.EnableManualRegistrationMode(_model);
                }
            }
        }
    }
}
