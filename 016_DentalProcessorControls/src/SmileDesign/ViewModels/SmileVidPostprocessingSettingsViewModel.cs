/*
 * Wraps one SmileVidPostprocessingSettings object so a bound view can edit it. Each property reads
 * and writes the matching member of the shared Settings instance, so the object always holds
 * whatever the view last entered. Change notification is raised only when the new value differs
 * from the stored one. Values stay as strings or nullable booleans, with no parsing, range checks
 * or validation here. Callers that build the processing request read Settings directly, not the
 * wrapper properties.
 */
using DentalConfig.Utils;
using DentalData;
using DentalProcessorControls.SmileDesign.Utils;
using System.Collections.Generic;

namespace DentalProcessorControls.SmileDesign.ViewModels
{
    public class SmileVidPostprocessingSettingsViewModel:NotifyProperty
    {
        /// <summary>
        /// Created once and never replaced, so every property below writes into this same object.
        /// Other code can hold this reference and still see later edits made through the view.
        /// </summary>
        public readonly SmileVidPostprocessingSettings Settings = new SmileVidPostprocessingSettings(); 

        /// <summary>
        /// Shared list of choices for the nullable boolean settings, presumably true, false and
        /// unset. It is read from the static member on every get, so the list is not copied per
        /// view model.
        /// </summary>
        public List<NullableBooleanWithDisplayName> BooleanValues => NullableBooleanWithDisplayName.AllBooleanValues;
        /// <summary>
        /// A null value is kept as its own state, separate from false. The view can therefore leave
        /// this option unset.
        /// </summary>
        public bool? SkipVideoGeneration
        {
            get => Settings.SkipVideoGeneration;
            set
            {
                // The equality check skips redundant notifications. It also stops a binding loop
                // when the view writes back the value it just read.
                if ( Settings.SkipVideoGeneration == value) return;
                Settings.SkipVideoGeneration = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// String settings are passed through unchanged. An empty or non-numeric entry is stored as
        /// typed and is only checked, if at all, by whatever later consumes Settings.
        /// </summary>
        public string ModelTypePix2Pix
        {
            get => Settings.ModelTypePix2Pix;
            set
            {
                if ( Settings.ModelTypePix2Pix ==  value) return;
                Settings.ModelTypePix2Pix = value;
                NotifyPropertyChanged();
            }
        }

        public string Vid2VidDatasetMode
        {
            get => Settings.Vid2VidDatasetMode;
            set
            {
                if ( Settings.Vid2VidDatasetMode ==  value) return;
                Settings.Vid2VidDatasetMode = value;
                NotifyPropertyChanged();
            }
        }

        public string Vid2VidHowMany
        {
            get => Settings.Vid2VidHowMany;
            set
            {
                if ( Settings.Vid2VidHowMany ==  value) return;
                Settings.Vid2VidHowMany = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Kept as text like the other numeric-looking settings, so the view model never fails on
        /// input that cannot be parsed.
        /// </summary>
        public string NDownsampleG
        {
            get => Settings.NDownsampleG;
            set
            {
                if ( Settings.NDownsampleG ==  value) return;
                Settings.NDownsampleG = value;
                NotifyPropertyChanged();
            }
        }

        public bool? UseRealImg
        {
            get => Settings.UseRealImg;
            set
            {
                if ( Settings.UseRealImg == value) return;
                Settings.UseRealImg = value;
                NotifyPropertyChanged();
            }
        }

        public string ModelTypeVid2Vid
        {
            get => Settings.ModelTypeVid2Vid;
            set
            {
                if ( Settings.ModelTypeVid2Vid ==  value) return;
                Settings.ModelTypeVid2Vid = value;
                NotifyPropertyChanged();
            }
        }

        public string Onestyle
        {
            get => Settings.Onestyle;
            set
            {
                if ( Settings.Onestyle ==  value) return;
                Settings.Onestyle = value;
                NotifyPropertyChanged();
            }
        }

        public bool? UseAlphablend
        {
            get => Settings.UseAlphablend;
            set
            {
                if ( Settings.UseAlphablend == value) return;
                Settings.UseAlphablend = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The upper and lower bound are independent strings. Nothing here checks that the lower
        /// bound is below the upper bound.
        /// </summary>
        public string AlphaBlendingRatioRampUpperBound
        {
            get => Settings.AlphaBlendingRatioRampUpperBound;
            set
            {
                if ( Settings.AlphaBlendingRatioRampUpperBound ==  value) return;
                Settings.AlphaBlendingRatioRampUpperBound = value;
                NotifyPropertyChanged();
            }
        }

        public string AlphaBlendingRatioRampLowerBound
        {
            get => Settings.AlphaBlendingRatioRampLowerBound;
            set
            {
                if ( Settings.AlphaBlendingRatioRampLowerBound ==  value) return;
                Settings.AlphaBlendingRatioRampLowerBound = value;
                NotifyPropertyChanged();
            }
        }

        public string EncodingPreset
        {
            get => Settings.EncodingPreset;
            set
            {
                if ( Settings.EncodingPreset ==  value) return;
                Settings.EncodingPreset = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Free text is stored as entered, and null and empty are treated as different values by
        /// the equality check.
        /// </summary>
        public string CustomText
        {
            get => Settings.CustomText;
            set
            {
                if ( Settings.CustomText ==  value) return;
                Settings.CustomText = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Like the other offsets this is a string. An entry such as "abc" is accepted and stored.
        /// </summary>
        public string CustomTextOffsetFromTop
        {
            get => Settings.CustomTextOffsetFromTop;
            set
            {
                if ( Settings.CustomTextOffsetFromTop ==  value) return;
                Settings.CustomTextOffsetFromTop = value;
                NotifyPropertyChanged();
            }
        }
        
    }
}
