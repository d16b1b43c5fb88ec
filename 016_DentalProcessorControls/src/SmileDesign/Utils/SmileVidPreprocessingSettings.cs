/*
 * Copies the optional pre-processing settings onto a video request's PipelineParameters message.
 * Each field is set only when its setting is non-null, passes the trimmed blank check and, for
 * integer fields, parses with int.TryParse. Anything else leaves the message field as it was.
 */
using DentalConfig.Extensions;
using Solveren.Rpc.Smilevid.V1;
using GenerateVideoRequest = Solveren.Rpc.Smilevid.V1.GenerateVideoRequest;

namespace DentalProcessorControls.SmileDesign.Utils;

public class SmileVidPreprocessingSettings
{
    public string? ColorSmoothingKernelSize;
    public string? BlendingWidth;
    public string? MinThreshold;
    public string? DilutionIterations;
    public string? LipLineThickness;
    public string? Postprocess;
    public bool? FitColorArch;
    public bool? DarkenTissue;

    /// <summary>
    /// The helpers are local copies of those in the post-processing settings, so both classes can
    /// fill the same message without overwriting each other's fields.
    /// </summary>
    public void WriteToPipelineParameters(GenerateVideoRequest.Types.PipelineParameters pipelineParameters)
    {
        WriteAsIntIfValid(ColorSmoothingKernelSize, value => pipelineParameters.ColorSmoothingKernelSize = value);
        WriteAsIntIfValid(BlendingWidth, value => pipelineParameters.BlendingWidth = value);
        WriteAsIntIfValid(MinThreshold, value => pipelineParameters.MinThreshold = value);
        WriteAsIntIfValid(DilutionIterations, value => pipelineParameters.DilutionIterations = value);
        WriteAsIntIfValid(LipLineThickness, value => pipelineParameters.LipLineThickness = value);
        WriteIfValid(Postprocess, value => pipelineParameters.Postprocess = value);
        WriteBooleanValue(FitColorArch, value => pipelineParameters.FitColorArch = value);
        WriteBooleanValue(DarkenTissue, value => pipelineParameters.DarkenTissue = value);

        static void WriteBooleanValue(bool? value, Action<bool> write)
        {
            if (value == null)
            {
                return;
            }

            write(value.Value);
        }

        static void WriteIfValid(string? value, Action<string> write)
        {
            if (value == null || !value.Trim().IsNotNullNorEmpty())
            {
                return;
            }

            write(value);
        }

        // Text that fails to parse as an int, such as "3.0", is skipped without an error.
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
    }
}
