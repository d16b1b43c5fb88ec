using DentalBaseDotNet;
using DentalConfig;

namespace DentalProcessorControls
{
    /// <summary>
    /// A feature label with its translated name, as the tooth model editor's label list shows it.
    /// </summary>
    public class TranslatableFeatureLabel
    {
        public TranslatableFeatureLabel(FeatureLabel label)
        {
            Label = label;
        }

        public FeatureLabel Label { get; }

        public string Name => ConfigBase.Translation["FeatureLabel." + Label];

        public override string ToString() => Name;
    }
}
