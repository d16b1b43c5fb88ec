/*
 * Holds four optional colours under the names ColorMin, ColorMax, ColorExtra and ColorFix, each of
 * which may be null. The constructors set only the properties they take, and every property stays
 * writable afterwards.
 */
namespace DentalProcessorControls
{
    public class BrushingMeshColors
    {
        #region Constructors
        public BrushingMeshColors()
        {
        }
        /// <summary>
        /// ColorExtra and ColorFix stay null with this overload.
        /// </summary>
        public BrushingMeshColors(System.Drawing.Color? colorMin, System.Drawing.Color? colorMax)
        {
            ColorMin = colorMin;
            ColorMax = colorMax;
        }
        public BrushingMeshColors(System.Drawing.Color? colorMin, System.Drawing.Color? colorMax, System.Drawing.Color? colorExtra, System.Drawing.Color? colorFix)
        {
            ColorMin = colorMin;
            ColorMax = colorMax;
            ColorExtra = colorExtra;
            ColorFix = colorFix;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Null here means no colour was given, which is distinct from any actual colour value.
        /// </summary>
        public System.Drawing.Color? ColorMin { get; set; }
        public System.Drawing.Color? ColorMax { get; set; }
        public System.Drawing.Color? ColorExtra { get; set; }
        public System.Drawing.Color? ColorFix { get; set; }
        #endregion Properties
    }
}
