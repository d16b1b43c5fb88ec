/*
 * Carries three optional numbers for virtual gingiva generation; any may be null.
 */
namespace DentalProcessorControls.SmileDesign.Views;

public class VirtualGingivaGenerationArguments
{
    public double? Thickness { get; set; }
    public double? CervicalThickness { get; set; }
    public double? MorphologicalClosureRadius { get; set; }
}
