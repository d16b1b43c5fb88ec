/*
 * Fills a sprue editor model from a production unit and a nesting, and applies user edits of the
 * disconnect-after-milling percentage. UpdateModel must run first: it normalizes the nesting's
 * disconnect parameters, then stores the nesting, production unit, allowed flag and min/max bounds
 * on the model. SetDisconnectAfterMillingPercentage reads those stored values, clamps the edited
 * value, and switches the nesting's user-defined reset override depending on whether the value
 * matches the material default. Each edit is also logged as a usage statistic and a session event.
 */
using System;
using System.Linq;
using DentalNesting;
using welnodor.Maintenance;
using DentalConfig;


namespace DentalProcessorControls.NestingControls.Service
{
    internal class SprueEditorService : ISprueEditorService
    {
        internal ISprueEditorConfigService ConfigService { get; }

        public SprueEditorService(ISprueEditorConfigService configService)
        {
            ConfigService = configService;
        }

        public void SetDisconnectAfterMillingPercentage(ISprueEditorModel sprueEditorModel, double newValue)
        {
            // Returns silently on a null model, or when UpdateModel disabled editing because of a
            // missing nesting or production unit, a configuration switch or nesting limits.
            if (sprueEditorModel == null || !sprueEditorModel.IsDisconnectAfterMillingPercentageAllowed) return;

            var materialDefaultValue = sprueEditorModel.ProductionUnit.SupportDisconnectAfterMillingPercentageFromMaterialDescriptor;
            // NaN asks for a return to the material default; with no material default the call
            // changes nothing.
            if (double.IsNaN(newValue))
            {
                if (materialDefaultValue is null) return;

                sprueEditorModel.DisconnectAfterMillingPercentage = materialDefaultValue.Value;
                // Null, not true or false, is passed here, unlike the custom and default branches
                // below.
                sprueEditorModel.Nesting.DisconnectParamsWhereDefinedByUserResetOverride(null);
                return;
            }
            var disconnectAfterMillingPercentageMin = sprueEditorModel.DisconnectAfterMillingPercentageMin;
            var disconnectAfterMillingPercentageMax = sprueEditorModel.DisconnectAfterMillingPercentageMax;
            // Math.Round uses banker's rounding by default, so 42.5 becomes 42; with min 10 and
            // max 40, an input of 42.6 rounds to 43 and is clamped to 40.
            newValue = Math.Clamp(Math.Round(newValue), disconnectAfterMillingPercentageMin, disconnectAfterMillingPercentageMax);
            sprueEditorModel.DisconnectAfterMillingPercentage = newValue;

            // With no material default every value is custom; with a default of 30.4 and an
            // entered 30, both round to 30, so the default branch runs.
            var isCustomValue = materialDefaultValue is not null ? Math.Round(materialDefaultValue.Value).Equals(Math.Round(newValue)) is false : true;

            if (isCustomValue)
            {
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"ProductionBlankSprueEditorService.DisconnectParamSetToCustomValue");
                DentalConfig.ErrorReporting.AddSessionEvent($"ProductionBlankSprueEditorService.DisconnectParamSetToValue(Value= {newValue})");
                // The override is only called when the nesting does not already report the reset
                // as active.
                if (sprueEditorModel.Nesting.DisconnectParamsWhereDefinedByUserResetIsActive() != true)
                {
                    sprueEditorModel.Nesting.DisconnectParamsWhereDefinedByUserResetOverride(true);
                }
                return;
            }

            SolverenAppInfo.StatisticsLogUsage($"ProductionBlankSprueEditorService.DisconnectParamSetToDefault");
            DentalConfig.ErrorReporting.AddSessionEvent($"ProductionBlankSprueEditorService.DisconnectParamSetToDefault(Value= {newValue})");
            if (sprueEditorModel.Nesting.DisconnectParamsWhereDefinedByUserResetIsActive() != false)
            {
                sprueEditorModel.Nesting.DisconnectParamsWhereDefinedByUserResetOverride(false);
            }
            return;

        }

        public ISprueEditorModel CreateModel()
        {
            return new SprueEditorModel();
        }

        public void UpdateModel(ISprueEditorModel model, IProductionUnit productionUnit, INesting nesting)
        {
            // A null model throws, while a null nesting or production unit only disables editing
            // and leaves the model's other values as they were.
            if (model is null) throw new ArgumentNullException(nameof(model));

            if (nesting is null || productionUnit is null)
            {
                model.IsDisconnectAfterMillingPercentageAllowed = false;
                return;
            }

            // Runs before the nesting values are read, so the fallback on the percentage line
            // below sees the normalized nesting percentage.
            AdjustNestingParametersForSprueEditor(nesting);

            model.Nesting = nesting;
            model.ProductionUnit = productionUnit;
            model.IsDisconnectAfterMillingPercentageAllowed = GetIsEditingDisconnectPercentagAllowed(nesting);
            model.DisconnectAfterMillingPercentageMin = GetMinimumForDisconnectPercentage(nesting);
            model.DisconnectAfterMillingPercentageMax = GetMaximumForDisconnectPercentage(nesting);


            // Guards the range later passed to Math.Clamp; NaN bounds pass this check because
            // comparisons with NaN are false.
            if (model.DisconnectAfterMillingPercentageMax < model.DisconnectAfterMillingPercentageMin)
            {
                throw new ArgumentException($"DisconnectAfterMillingPercentageMax < DisconnectAfterMillingPercentageMin");
            }

            var supportDisconnectAfterMillingPercentage = productionUnit.SupportDisconnectAfterMillingPercentage;
            // Priority: production unit value, then the material descriptor value, then the
            // nesting's own percentage.
            supportDisconnectAfterMillingPercentage ??= productionUnit.SupportDisconnectAfterMillingPercentageFromMaterialDescriptor;

            model.DisconnectAfterMillingPercentage = supportDisconnectAfterMillingPercentage ?? nesting.DisconnectAfterMillingPercentage;
            return;
        }

        private void AdjustNestingParametersForSprueEditor(INesting nesting)
        {

            // This method is only valid for Nesting in DentalNesting.Nesting implementation
            if (nesting is not DentalNesting.Nesting nesting2) return;

            // This method only works with machine descriptors that have DisconnectAfterMillingPercentageSupported = true
            if (nesting2.DisconnectAfterMillingForbidden) return;
            // Nestings whose machine descriptor does not support a disconnect percentage are left
            // unchanged.
            if (nesting2.CurrentMachineDescriptor is null || !nesting2.CurrentMachineDescriptor.RunCNCSettings.DisconnectAfterMillingPercentageSupported) return;

            // Start from the nesting's current values; the support loop may replace them.
            var disconnectAfterMillingPercentage = nesting2.DisconnectAfterMillingPercentage;
            var disconnectAfterMillingType = nesting2.DisconnectAfterMillingType;

            // removing support with default values changed to original default produces non-default support, therefore disconnect parameters are reset from nesting
            var anySupportDefined = false;

            // The last user-defined support that disconnects wins; its type is taken even when its
            // percentage is NaN, but only a real percentage marks a support as defined.
            foreach (var support in nesting2.Supports)
            {
                if (support.DisconnectParamsWhereDefinedByUser == false) continue;
                if (support.DisconnectAfterMillingType == DisconnectAfterMillingType.NoDisconnect) continue;

                if (!double.IsNaN(support.DisconnectAfterMillingPercentage))
                {
                    anySupportDefined = true;
                    disconnectAfterMillingPercentage = support.DisconnectAfterMillingPercentage;
                }
                disconnectAfterMillingType = support.DisconnectAfterMillingType;
            }

            //reset disconnect parameters based on nesting
            if (anySupportDefined == false)
            {
                // With no user-defined percentage, the value comes from nesting parameters, using
                // the block-specific parameter when a material block support holder area exists.
                disconnectAfterMillingPercentage = nesting2.GetNestingParameterOrDefault(nesting2.MaterialBlockSupportHolderArea != null
                                                ? NestingParam.MaterialBlockDisconnectAfterMillingPercentageBlock
                                                : NestingParam.DisconnectAfterMillingPercentageGlobal);
                var disconnectingType = nesting2.GetNestingParameterOrDefault(nesting2.MaterialBlockSupportHolderArea != null
                                                ? NestingParam.MaterialBlockDisconnectAfterMillingType
                                                : NestingParam.DisconnectAfterMillingType);
                // A type parameter of 0.0 or NaN keeps the current type; any other value is cast
                // through int, so 2.0 becomes enum value 2.
                if (disconnectingType is not (0.0 or double.NaN))
                {
                    disconnectAfterMillingType = (DisconnectAfterMillingType)(int)disconnectingType;
                    nesting2.DisconnectAfterMillingType = (DisconnectAfterMillingType)(int)disconnectingType;
                }
                // The flag records which source was used: true for the nesting parameters, false
                // for the supports.
                nesting2.DisconnectParamsWhereDefinedByUserReset = true;
            }
            else
            {
                nesting2.DisconnectParamsWhereDefinedByUserReset = false;
            }

            // Written in both branches, so with user-defined supports the nesting takes the last
            // such support's percentage.
            nesting2.DisconnectAfterMillingPercentage = disconnectAfterMillingPercentage;
        }

        /// <summary>
        /// UpdateModel never passes null here, so in practice these return the nesting's own bound.
        /// </summary>
        private double GetMinimumForDisconnectPercentage(INesting nesting)
        {
            if (nesting is null) return double.NaN;
            return nesting.DisconnectAfterMillingPercentageMin;
        }

        private double GetMaximumForDisconnectPercentage(INesting nesting)
        {
            if (nesting is null) return double.NaN;
            return nesting.DisconnectAfterMillingPercentageMax;
        }

        private bool GetIsEditingDisconnectPercentagAllowed(INesting nesting)
        {
            // The configuration switch disables editing regardless of the nesting; otherwise
            // disconnecting must be both not forbidden and supported.
            if (ConfigService.IsSprueEditorDisconnectAfterMillingPercentageAllowed is false) return false;
            return !nesting.DisconnectAfterMillingForbidden && nesting.DisconnectAfterMillingPercentageSupported;
        }
    }
}
