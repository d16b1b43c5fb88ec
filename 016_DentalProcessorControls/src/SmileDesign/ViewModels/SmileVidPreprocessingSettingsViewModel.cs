/*
 * Exposes one SmileVidPreprocessingSettings object to a bound view, following the same pattern as
 * the postprocessing wrapper. Each property forwards to the matching member of the readonly
 * Settings instance. Notification is raised only when a value really changes. Numeric-looking
 * settings are plain strings that are never validated here, and the boolean options are nullable
 * so they can stay unset.
 */
using DentalConfig.Utils;
using DentalData;
using DentalProcessorControls.SmileDesign.Utils;
using System.Collections.Generic;

namespace DentalProcessorControls.SmileDesign.ViewModels
{
    public class SmileVidPreprocessingSettingsViewModel:NotifyProperty
    {
        /// <summary>
        /// The single settings object that all properties write through to. Readers of Settings see
        /// each edit immediately, because no copy is made.
        /// </summary>
        public readonly SmileVidPreprocessingSettings Settings = new SmileVidPreprocessingSettings(); 

        /// <summary>
        /// Choice list for the nullable boolean properties below, taken from the shared static
        /// list.
        /// </summary>
        public List<NullableBooleanWithDisplayName> BooleanValues => NullableBooleanWithDisplayName.AllBooleanValues;
        /// <summary>
        /// Text values are stored exactly as the user typed them. For example "5", "" and "abc" are
        /// all accepted.
        /// </summary>
        public string ColorSmoothingKernelSize
        {
            get => Settings.ColorSmoothingKernelSize;
            set
            {
                // Comparing first avoids raising PropertyChanged for a value that did not change.
                if ( Settings.ColorSmoothingKernelSize ==  value) return;
                Settings.ColorSmoothingKernelSize = value;
                NotifyPropertyChanged();
            }
        }

        public string BlendingWidth
        {
            get => Settings.BlendingWidth;
            set
            {
                if ( Settings.BlendingWidth ==  value) return;
                Settings.BlendingWidth = value;
                NotifyPropertyChanged();
            }
        }
        
        public string MinThreshold
        {
            get => Settings.MinThreshold;
            set
            {
                if ( Settings.MinThreshold ==  value) return;
                Settings.MinThreshold = value;
                NotifyPropertyChanged();
            }
        }

        public string DilutionIterations
        {
            get => Settings.DilutionIterations;
            set
            {
                if ( Settings.DilutionIterations ==  value) return;
                Settings.DilutionIterations = value;
                NotifyPropertyChanged();
            }
        }

        public string LipLineThickness
        {
            get => Settings.LipLineThickness;
            set
            {
                if ( Settings.LipLineThickness ==  value) return;
                Settings.LipLineThickness = value;
                NotifyPropertyChanged();
            }
        }

        public string Postprocess
        {
            get => Settings.Postprocess;
            set
            {
                if ( Settings.Postprocess ==  value) return;
                Settings.Postprocess = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Null means the option is unset, which is distinct from false.
        /// </summary>
        public bool? FitColorArch
        {
            get => Settings.FitColorArch;
            set
            {
                if ( Settings.FitColorArch == value) return;
                Settings.FitColorArch = value;
                NotifyPropertyChanged();
            }
        }
        
        /// <summary>
        /// Same nullable pattern as FitColorArch, so the view can show three states.
        /// </summary>
        public bool? DarkenTissue
        {
            get => Settings.DarkenTissue;
            set
            {
                if ( Settings.DarkenTissue == value) return;
                Settings.DarkenTissue = value;
                NotifyPropertyChanged();
            }
        }
    }
}
