// Stand-in for the CAD host's DentalConfig.ArticulatorSettingsXML: the articulator models of the installation's articulator settings.
namespace DentalConfig
{
    public class ArticulatorSettingsXML
    {
        public class Articulator
        {
            public string Key { get; set; }
            public string FolderName { get; set; }
            public string DisplayInformation { get; set; }
        }

        // The articulators the host read from its settings file; empty until it did.
        public List<Articulator> Articulators { get; } = new List<Articulator>();

        public Articulator GetArticulatorByKey(string key) =>
            Articulators.FirstOrDefault(a => string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase));
    }
}
