using System.Linq;
using System.Xml.Serialization;
using DentalData;

namespace DentalProcessorControls.SmileDesign.VisualSetups
{
    /// <summary>
    /// How a preset shows the parts it targets; null settings leave the part as it is.
    /// </summary>
    public class PartSetup : IMergeable<PartSetup>
    {
        public bool? IsVisible { get; set; }

        public double? Opacity { get; set; }

        /// <summary>
        /// Draws the parts in the teeth outline colour.
        /// </summary>
        public bool? Outline { get; set; }

        [XmlElement]
        public SmileDesignObjectIdentifier[] Targets { get; set; }

        /// <summary>
        /// With no targets the setup matches no part.
        /// </summary>
        public bool IsTarget(ToothPart part) => Targets != null && Targets.Any(t => t.IsTarget(part));

        public void Apply(ToothPart part)
        {
            // Each setting is applied only when set, so a null leaves what the part already has,
            // for example the opacity another setup gave it.
            if (IsVisible.HasValue)
                part.Visible = IsVisible.Value;
            if (Opacity.HasValue)
                part.Opacity = Opacity.Value;
            // Only true recolours the part; false and null leave the colour as it is, and nothing
            // here puts back an earlier colour.
            if (Outline == true)
                part.ColorDiffuse = DentalData.Config.ColorParams.GetColor("SmileDesign.TeethOutline");
        }

        public PartSetup Merge(PartSetup parent)
        {
            // With no parent, this same instance is returned rather than a copy, so later changes
            // to the result also change this setup.
            if (parent == null)
                return this;
            return new PartSetup
            {
                IsVisible = DefaultMerge.Merge(IsVisible, parent.IsVisible),
                Opacity = DefaultMerge.Merge(Opacity, parent.Opacity),
                Outline = DefaultMerge.Merge(Outline, parent.Outline),
                Targets = Targets == null || parent.Targets == null ? Targets ?? parent.Targets : Targets.Concat(parent.Targets).ToArray(),
            };
        }

        public PartSetup Clone() => new PartSetup
        {
            IsVisible = IsVisible,
            Opacity = Opacity,
            Outline = Outline,
            Targets = Targets?.Select(t => t.Clone()).ToArray(),
        };
    }
}
