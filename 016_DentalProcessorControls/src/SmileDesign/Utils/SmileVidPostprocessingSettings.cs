/*
 * Copies the optional post-processing settings onto a video request's PipelineParameters message,
 * one field per setting. A field is written only when its setting holds a value. Text settings
 * must also pass the blank check, and numeric text must also parse, so any unset or unusable
 * setting leaves that message field as it was. Each write is independent of the others, so their
 * order has no effect.
 */
using DentalConfig.Extensions;
using Solveren.Rpc.Smilevid.V1;
using GenerateVideoRequest = Solveren.Rpc.Smilevid.V1.GenerateVideoRequest;

namespace DentalProcessorControls.SmileDesign.Utils;

public class SmileVidPostprocessingSettings
{
    public bool? SkipVideoGeneration;
    public string? ModelTypePix2Pix;
    public string? Vid2VidDatasetMode;
    public string? Vid2VidHowMany;
    public string? NDownsampleG;
    public bool? UseRealImg;
    public string? ModelTypeVid2Vid;
    public string? Onestyle;
    public bool? UseAlphablend;
    public string? AlphaBlendingRatioRampUpperBound;
    public string? AlphaBlendingRatioRampLowerBound;
    public string? EncodingPreset;
    public string? CustomText;
    public string? CustomTextOffsetFromTop;

    /// <summary>
    /// Each call passes a lambda that assigns one message property, so the local helpers decide
    /// whether the assignment runs at all.
    /// </summary>
    public void WriteToPipelineParameters(GenerateVideoRequest.Types.PipelineParameters pipelineParameters)
    {
        WriteBooleanValue(SkipVideoGeneration, value => pipelineParameters.SkipVideoGeneration = value);
        WriteIfValid(ModelTypePix2Pix, value => pipelineParameters.ModelTypePix2Pix = value);
        WriteIfValid(Vid2VidDatasetMode, value => pipelineParameters.Vid2VidDatasetMode = value);
        WriteAsIntIfValid(Vid2VidHowMany, value => pipelineParameters.Vid2VidHowMany = value);
        WriteAsIntIfValid(NDownsampleG, value => pipelineParameters.NDownsampleG = value);
        WriteBooleanValue(UseRealImg, value => pipelineParameters.UseRealImg = value);
        WriteIfValid(ModelTypeVid2Vid, value => pipelineParameters.ModelTypeVid2Vid = value);
        WriteIfValid(Onestyle, value => pipelineParameters.Onestyle = value);
        WriteBooleanValue(UseAlphablend, value => pipelineParameters.UseAlphablend = value);
        WriteAsFloatIfValid(AlphaBlendingRatioRampUpperBound
            , value => pipelineParameters.AlphaBlendingRatioRampUpperBound = value);
        WriteAsFloatIfValid(AlphaBlendingRatioRampLowerBound
            , value => pipelineParameters.AlphaBlendingRatioRampLowerBound = value);
        WriteIfValid(EncodingPreset, value => pipelineParameters.EncodingPreset = value);
        WriteIfValid(CustomText, value => pipelineParameters.CustomText = value);
        WriteAsIntIfValid(CustomTextOffsetFromTop, value => pipelineParameters.CustomTextOffsetFromTop = value);

        // A null means "not configured"; an explicit false is still written.
        static void WriteBooleanValue(bool? value, Action<bool> write)
        {
            if (value == null)
            {
                return;
            }

            write(value.Value);
        }

        // The value is trimmed only for the check; the untrimmed original is what gets written.
        static void WriteIfValid(string? value, Action<string> write)
        {
            if (value == null || !value.Trim().IsNotNullNorEmpty())
            {
                return;
            }

            write(value);
        }

        // For example "4" writes 4, while "4.5" or "abc" fails TryParse and nothing is written,
        // without any error.
        static void WriteAsIntIfValid(string? value, Action<int> write)
        {
            if (value == null || !value.Trim().IsNotNullNorEmpty())
            {
                return;
            }

            if (int.TryParse(value, out var result))
            {
                write(result);
            }
        }

        // float.TryParse uses the current culture's number format here, so whether "0.5" or "0,5"
        // parses depends on the machine's culture.
        static void WriteAsFloatIfValid(string? value, Action<float> write)
        {
            if (value == null || !value.Trim().IsNotNullNorEmpty())
            {
                return;
            }

            if (float.TryParse(value, out var result))
            {
                write(result);
            }
        }
    }
}
